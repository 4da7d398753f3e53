// Stand-in for Rewired's Unity UI input module (Rewired.Integration.UnityUI), its ControlMapper screen (Rewired.UI.ControlMapper), its hardware joystick map data (Rewired.Data.Mapping) and the Xbox One gamepad extension (Rewired.Platforms.XboxOne) (input library; the real one can't be had here).
using System.Collections.Generic;
using UnityEngine;

namespace Rewired.Integration.UnityUI
{
    /// <summary>
    /// The UI input module: the Rewired players' navigation reaches the selected UI object. A new push of the
    /// horizontal/vertical actions sends OnMove (repeating after repeatDelay at inputActionsPerSecond), the
    /// submit and cancel actions send OnSubmit and OnCancel. No pointer events (there is no pointer over the UI).
    /// </summary>
    public partial class RewiredStandaloneInputModule : UnityEngine.EventSystems.BaseInputModule
    {
        public string horizontalAxis = "Move Horizontal";
        public string verticalAxis = "Move Vertical";
        public string submitButton = "MenuValidate";
        public string cancelButton = "MenuCancel";
        public float inputActionsPerSecond = 10f;
        public float repeatDelay = 0.5f;
        public bool useAllRewiredGamePlayers = true;
        public bool useRewiredSystemPlayer;
        public int[] rewiredPlayerIds = { 0 };

        [System.NonSerialized]
        int consecutiveMoveCount;
        [System.NonSerialized]
        Vector2 lastMoveVector;
        [System.NonSerialized]
        float prevActionTime;

        IEnumerable<Player> Players()
        {
            List<Player> list = new List<Player>();
            if (useAllRewiredGamePlayers)
                list.AddRange(ReInput.players.Players);
            else if (rewiredPlayerIds != null)
            {
                foreach (int id in rewiredPlayerIds)
                {
                    Player p = ReInput.players.GetPlayer(id);
                    if (p != null && !list.Contains(p))
                        list.Add(p);
                }
            }
            if (useRewiredSystemPlayer)
                list.Add(ReInput.players.SystemPlayer);
            return list;
        }

        public override void ActivateModule()
        {
            base.ActivateModule();
            UnityEngine.EventSystems.EventSystem es = eventSystem;
            if (es == null)
                return;
            GameObject toSelect = es.currentSelectedGameObject;
            if (toSelect == null)
                toSelect = es.firstSelectedGameObject;
            es.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void Process()
        {
            UnityEngine.EventSystems.EventSystem es = eventSystem;
            if (es == null || !es.sendNavigationEvents || es.currentSelectedGameObject == null)
                return;
            // Unlike Unity's StandaloneInputModule, which Rewired's module follows, this stub
            // sends no UpdateSelected event to the selected object before navigation is handled.
            if (!SendMoveEventToSelectedObject())
                SendSubmitEventToSelectedObject();
        }

        bool AnyButtonDown(string action)
        {
            if (string.IsNullOrEmpty(action) || RewiredActionTable.Get(action) == null)
                return false;
            foreach (Player p in Players())
            {
                if (p.GetButtonDown(action))
                    return true;
            }
            return false;
        }

        float AxisOf(string action)
        {
            if (string.IsNullOrEmpty(action) || RewiredActionTable.Get(action) == null)
                return 0f;
            float best = 0f;
            foreach (Player p in Players())
            {
                float v = p.GetAxis(action);
                if (System.Math.Abs(v) > System.Math.Abs(best))
                    best = v;
            }
            return best;
        }

        protected bool SendSubmitEventToSelectedObject()
        {
            UnityEngine.EventSystems.EventSystem es = eventSystem;
            UnityEngine.EventSystems.BaseEventData data = GetBaseEventData();
            if (AnyButtonDown(submitButton))
                UnityEngine.EventSystems.ExecuteEvents.Execute(es.currentSelectedGameObject, data, UnityEngine.EventSystems.ExecuteEvents.submitHandler);
            if (AnyButtonDown(cancelButton))
                UnityEngine.EventSystems.ExecuteEvents.Execute(es.currentSelectedGameObject, data, UnityEngine.EventSystems.ExecuteEvents.cancelHandler);
            return data.used;
        }

        protected bool SendMoveEventToSelectedObject()
        {
            float time = Time.unscaledTime;
            Vector2 movement = new Vector2(AxisOf(horizontalAxis), AxisOf(verticalAxis));
            if (System.Math.Abs(movement.x) < 0.5f && System.Math.Abs(movement.y) < 0.5f)
            {
                consecutiveMoveCount = 0;
                return false;
            }
            bool similarDir = Vector2.Dot(movement, lastMoveVector) > 0f;
            bool allow = consecutiveMoveCount == 0 || !similarDir;
            if (!allow)
            {
                float wait = consecutiveMoveCount == 1 ? repeatDelay : 1f / inputActionsPerSecond;
                allow = time > prevActionTime + wait;
            }
            if (!allow)
                return false;
            UnityEngine.EventSystems.AxisEventData axisEventData = GetAxisEventData(movement.x, movement.y, 0.5f);
            if (axisEventData.moveDir != UnityEngine.EventSystems.MoveDirection.None)
            {
                UnityEngine.EventSystems.ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, UnityEngine.EventSystems.ExecuteEvents.moveHandler);
                if (!similarDir)
                    consecutiveMoveCount = 0;
                consecutiveMoveCount++;
                prevActionTime = time;
                lastMoveVector = movement;
            }
            else
            {
                consecutiveMoveCount = 0;
            }
            return axisEventData.used;
        }
    }
}

namespace Rewired.Data.Mapping
{
    /// <summary>The element names of one kind of gamepad (asset data: the controller's name and its elements).</summary>
    public partial class HardwareJoystickMap : ScriptableObject
    {
        [SerializeField]
        string controllerName = string.Empty;

        [SerializeField]
        List<ElementIdentifierEntry> elementIdentifiers = new List<ElementIdentifierEntry>();

        [System.Serializable]
        public partial class ElementIdentifierEntry
        {
            public int id;
            public string name;
            public ControllerElementType elementType;
        }

        public string ControllerName
        {
            get { return controllerName; }
            set { controllerName = value; }
        }

        public ControllerElementIdentifier GetElementIdentifier(int elementIdentifierId)
        {
            foreach (ElementIdentifierEntry e in elementIdentifiers)
            {
                if (e.id == elementIdentifierId)
                    return new ControllerElementIdentifier(e.id, e.name, e.elementType);
            }
            return null;
        }
    }
}

namespace Rewired.Platforms.XboxOne
{
    public enum XboxOneGamepadMotorType
    {
        LeftMotor = 0,
        RightMotor = 1,
        LeftTriggerMotor = 2,
        RightTriggerMotor = 3
    }

    /// <summary>The Xbox One console's gamepad extension: four motors whose levels are kept. A desktop joystick has none.</summary>
    public partial class XboxOneGamepadExtension : ControllerExtension
    {
        readonly float[] motors = new float[4];

        public void SetVibration(XboxOneGamepadMotorType motor, float motorLevel)
        {
            // The level is only stored in the array, which nothing here reads, so no motor
            // vibrates in this stub; the real extension drives the gamepad's motor.
            motors[(int)motor] = Mathf.Clamp01(motorLevel);
        }
    }
}

namespace Rewired.UI.ControlMapper
{
    /// <summary>Rewired's ready-made remapping screen: only whether it is open (the game's own remap screen does the work).</summary>
    public partial class ControlMapper : MonoBehaviour
    {
        /// <summary>
        /// Nothing here sets it, so it stays false in this stub, unlike Rewired's ControlMapper,
        /// which turns it true when the screen is opened.
        /// </summary>
        public bool isOpen { get; private set; }
    }
}
