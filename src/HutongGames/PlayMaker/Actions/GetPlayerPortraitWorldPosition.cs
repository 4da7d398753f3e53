/*
 * Looks up the UI element tied to a player, either its portrait or its score icon, and stores that
 * element's GameObject in storePosition, a GameObject variable rather than a position. The
 * player's Custom2DController supplies the UI slot id. With uiPos set, the object comes straight
 * from PlayerUI's per-player UI data; otherwise PlayerUI supplies a world-position transform for
 * that id. The action finishes on entry whether or not anything was stored.
 */
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/UI")]
    public class GetPlayerPortraitWorldPosition : FsmStateAction
    {
        public enum UIObjectType
        {
            portrait,
            scoreIcon
        }
        
        public bool uiPos;
        public FsmGameObject playerToCheck;
        public FsmGameObject storePosition;
        public UIObjectType uiObjectType;
        
        public override void OnEnter()
        {
            if (!playerToCheck.IsNone && !storePosition.IsNone)
            {
                UnityEngine.GameObject player = playerToCheck.Value;
                if (player)
                {
                    Custom2DController ply = player.GetComponent<Custom2DController>();
                    if (ply)
                    {
                        if (uiPos)
                        {
                            // A negative id leaves storePosition unchanged; the same id is the
                            // index into playerUIData.
                            if (ply.GetIdPlayerUI_ID() >= 0)
                            {
                                switch (uiObjectType)
                                {
                                    case UIObjectType.portrait:
                                        storePosition.Value = PlayerUI.GetPlayerUI()
                                            .playerUIData[ply.GetIdPlayerUI_ID()].portrait.gameObject;
                                        break;
                                    case UIObjectType.scoreIcon:
                                        storePosition.Value = PlayerUI.GetPlayerUI()
                                            .playerUIData[ply.GetIdPlayerUI_ID()].scoreCountHandler
                                            .gameObject;
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // If PlayerUI returns no transform, the stored value is left as it
                            // was.
                            UnityEngine.Transform trans = null;
                            switch (uiObjectType)
                            {
                                case UIObjectType.portrait:
                                    trans = PlayerUI.GetPlayerUI().GetPlayerPortraitWorldPos(ply.GetIdPlayerUI_ID());
                                    break;
                                case UIObjectType.scoreIcon:
                                    trans = PlayerUI.GetPlayerUI().GetScoreIconWorldPos(ply.GetIdPlayerUI_ID());

                                    break;
                            }

                            if (trans)
                            {
                                storePosition.Value = trans.gameObject;
                            }
                        }
                    }
                }
            }

            Finish();
        }
    }
}
