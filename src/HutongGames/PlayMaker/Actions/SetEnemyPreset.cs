/*
 * Clears the enemy preset of the AI2DController on the target; for set, it then applies the
 * enemyModifiers of the chosen preset. Finish is always called, including when no controller is
 * found.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Controller")]
    [Tooltip("Change or reset Enemy preset")]
    [HelpUrl("http://help.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SetEnemyPreset : FsmStateAction
    {
        public enum ActionType { set, reset }


        public FsmOwnerDefault target;
        public ActionType actionType;

        public EnemiesPropertiesPreset preset;

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(target);
            if (go != null)
            {
                AI2DController controller = go.GetComponent<AI2DController>();
                if (controller)
                {
                    switch (actionType)
                    {
                        case ActionType.set:
                            // ResetPreset runs first in both cases, so set applies the new
                            // modifiers only after the previous preset has been cleared.
                            controller.ResetPreset();
                            controller.ProcessPreset(preset.enemyModifiers, true);
                            break;
                        case ActionType.reset:
                            controller.ResetPreset();
                            break;
                    }
                }
            }
            Finish();
        }
    }
}
