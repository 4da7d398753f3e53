// Stand-in for Rewired's controllers: Controller, Keyboard, Mouse, Joystick (input library; the real one can't be had here). No device is read: the host presses keys and buttons.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public partial class ControllerElementIdentifier
    {
        public ControllerElementIdentifier(int id, string name, ControllerElementType elementType)
        {
            this.id = id;
            this.name = name;
            this.elementType = elementType;
        }

        public int id { get; private set; }
        public string name { get; private set; }
        public ControllerElementType elementType { get; private set; }
    }

    /// <summary>
    /// A controller holds the values of its elements (keys, buttons, axes) by element identifier id; the values
    /// are set by the host (ReInput.Host...) and latched once a frame, so "down" lasts one frame.
    /// </summary>
    public abstract partial class Controller
    {
        readonly Dictionary<int, float> hostValues = new Dictionary<int, float>();
        // The latched values per update loop (0: Update, 1: FixedUpdate), so that a press is seen once by each loop.
        readonly Dictionary<int, float>[] valuesByLoop = { new Dictionary<int, float>(), new Dictionary<int, float>() };
        readonly Dictionary<int, float>[] prevValuesByLoop = { new Dictionary<int, float>(), new Dictionary<int, float>() };
        internal double lastActiveTime = -1;

        Dictionary<int, float> values { get { return valuesByLoop[ReInput.CurrentLoop]; } }
        Dictionary<int, float> prevValues { get { return prevValuesByLoop[ReInput.CurrentLoop]; } }

        protected Controller(int id, string name, ControllerType type)
        {
            this.id = id;
            this.name = name;
            this.type = type;
            // Both the hardware name and the hardware identifier are copied from the given name in
            // this stub, whereas Rewired takes them from the device and its driver.
            hardwareName = name;
            hardwareIdentifier = name;
            isConnected = true;
            enabled = true;
        }

        public int id { get; internal set; }
        public string name { get; internal set; }
        public string hardwareName { get; internal set; }
        public string hardwareIdentifier { get; internal set; }
        public Guid hardwareTypeGuid { get; internal set; }
        public ControllerType type { get; private set; }
        public bool isConnected { get; internal set; }
        public bool enabled { get; set; }

        /// <summary>Values read from the engine's devices (the engine's Input stand-in) this frame; none by default.</summary>
        protected virtual void ReadDevice(Dictionary<int, float> into)
        {
        }

        readonly Dictionary<int, float> deviceValues = new Dictionary<int, float>();

        internal void Latch(double now, int loop)
        {
            deviceValues.Clear();
            ReadDevice(deviceValues);
            Dictionary<int, float> cur = valuesByLoop[loop];
            Dictionary<int, float> prev = prevValuesByLoop[loop];
            prev.Clear();
            foreach (KeyValuePair<int, float> kv in cur)
                prev[kv.Key] = kv.Value;
            cur.Clear();
            bool active = false;
            foreach (KeyValuePair<int, float> kv in hostValues)
            {
                if (kv.Value != 0f)
                {
                    cur[kv.Key] = kv.Value;
                    active = true;
                }
            }
            foreach (KeyValuePair<int, float> kv in deviceValues)
            {
                if (kv.Value != 0f && !cur.ContainsKey(kv.Key))
                {
                    cur[kv.Key] = kv.Value;
                    active = true;
                }
            }
            if (active)
                lastActiveTime = now;
        }

        /// <summary>The latched value of an element this frame (0 when the controller is disabled).</summary>
        public float GetElementValue(int elementIdentifierId)
        {
            float v;
            return enabled && values.TryGetValue(elementIdentifierId, out v) ? v : 0f;
        }

        public float GetElementValuePrev(int elementIdentifierId)
        {
            float v;
            return enabled && prevValues.TryGetValue(elementIdentifierId, out v) ? v : 0f;
        }

        public bool GetAnyButtonDown()
        {
            if (!enabled)
                return false;
            foreach (KeyValuePair<int, float> kv in values)
            {
                if (IsButtonElement(kv.Key) && Math.Abs(kv.Value) > RewiredActionTable.buttonDeadZone
                    && !(Math.Abs(GetElementValuePrev(kv.Key)) > RewiredActionTable.buttonDeadZone))
                    return true;
            }
            return false;
        }

        /// <summary>The first element pressed this frame, for the InputMapper (-1 when none).</summary>
        internal int GetFirstElementDown(bool ignoreAxes)
        {
            foreach (KeyValuePair<int, float> kv in values)
            {
                if (ignoreAxes && !IsButtonElement(kv.Key))
                    continue;
                if (Math.Abs(kv.Value) > RewiredActionTable.buttonDeadZone
                    && !(Math.Abs(GetElementValuePrev(kv.Key)) > RewiredActionTable.buttonDeadZone))
                    return kv.Key;
            }
            return -1;
        }

        public virtual bool IsButtonElement(int elementIdentifierId)
        {
            return true;
        }

        public virtual string GetElementName(int elementIdentifierId)
        {
            return elementIdentifierId.ToString();
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>The keyboard: its element identifier ids are the UnityEngine.KeyCode values; it reads the keys held in the engine's Input stand-in.</summary>
    public partial class Keyboard : Controller
    {
        static readonly KeyCode[] allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        public Keyboard() : base(0, "Keyboard", ControllerType.Keyboard)
        {
        }

        protected override void ReadDevice(Dictionary<int, float> into)
        {
            for (int i = 0; i < allKeys.Length; i++)
            {
                KeyCode k = allKeys[i];
                if (k == KeyCode.None || (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse2))
                    continue;
                if (Input.GetKey(k))
                    into[(int)k] = 1f;
            }
        }

        public override string GetElementName(int elementIdentifierId)
        {
            return ((KeyCode)elementIdentifierId).ToString();
        }
    }

    /// <summary>The mouse: elements 0 X axis, 1 Y axis, 2 wheel, 3 left button, 4 right button, 5 middle button.</summary>
    public partial class Mouse : Controller
    {
        public const int XAxis = 0;
        public const int YAxis = 1;
        public const int Wheel = 2;
        public const int LeftButton = 3;
        public const int RightButton = 4;
        public const int MiddleButton = 5;

        public Mouse() : base(0, "Mouse", ControllerType.Mouse)
        {
        }

        /// <summary>
        /// Only the three mouse buttons are read from the engine, so the X, Y and wheel axes hold
        /// only what the host sets; Rewired reads mouse motion and the wheel from the device.
        /// </summary>
        protected override void ReadDevice(Dictionary<int, float> into)
        {
            for (int b = 0; b < 3; b++)
            {
                if (Input.GetMouseButton(b))
                    into[LeftButton + b] = 1f;
            }
        }

        public override bool IsButtonElement(int elementIdentifierId)
        {
            return elementIdentifierId >= LeftButton;
        }

        public override string GetElementName(int elementIdentifierId)
        {
            switch (elementIdentifierId)
            {
                case XAxis: return "Mouse Horizontal";
                case YAxis: return "Mouse Vertical";
                case Wheel: return "Mouse Wheel";
                case LeftButton: return "Left Mouse Button";
                case RightButton: return "Right Mouse Button";
                case MiddleButton: return "Mouse Button 3";
                default: return "Mouse Button " + (elementIdentifierId - 2);
            }
        }
    }

    /// <summary>
    /// A gamepad. Elements: 0 left stick X, 1 left stick Y, 2 right stick X, 3 right stick Y, 4 left trigger,
    /// 5 right trigger (axes), 6 A, 7 B, 8 X, 9 Y, 10 left shoulder, 11 right shoulder, 12 back, 13 start,
    /// 14 left stick click, 15 right stick click, 16 d-pad up, 17 d-pad right, 18 d-pad down, 19 d-pad left.
    /// Vibration is kept per motor so that it can be read back.
    /// </summary>
    public partial class Joystick : Controller
    {
        public const int LeftStickX = 0;
        public const int LeftStickY = 1;
        public const int RightStickX = 2;
        public const int RightStickY = 3;
        public const int LeftTrigger = 4;
        public const int RightTrigger = 5;
        public const int ButtonA = 6;
        public const int ButtonB = 7;
        public const int ButtonX = 8;
        public const int ButtonY = 9;
        public const int LeftShoulder = 10;
        public const int RightShoulder = 11;
        public const int Back = 12;
        public const int StartButton = 13;
        public const int LeftStickClick = 14;
        public const int RightStickClickButton = 15;
        public const int DPadUp = 16;
        public const int DPadRight = 17;
        public const int DPadDown = 18;
        public const int DPadLeft = 19;

        static readonly string[] elementNames =
        {
            "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger",
            "A", "B", "X", "Y", "Left Shoulder", "Right Shoulder", "Back", "Start",
            "Left Stick Button", "Right Stick Button", "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left"
        };

        readonly float[] motors = new float[2];
        readonly List<ControllerExtension> extensions = new List<ControllerExtension>();

        /// <summary>
        /// Joystick reads no device, so its sticks, triggers and buttons hold only what the host
        /// sets, unlike Rewired, which polls the hardware.
        /// </summary>
        public Joystick(int id, string name) : base(id, name, ControllerType.Joystick)
        {
            // Every joystick here supports vibration and has an empty hardware type GUID; in
            // Rewired both come from the recognized hardware, and an empty GUID marks a controller
            // it does not recognize.
            supportsVibration = true;
            hardwareTypeGuid = Guid.Empty;
        }

        public bool supportsVibration { get; set; }

        public float vibrationLeftMotor
        {
            get { return motors[0]; }
            set { SetVibration(0, value); }
        }

        public float vibrationRightMotor
        {
            get { return motors[1]; }
            set { SetVibration(1, value); }
        }

        public void SetVibration(float leftMotorValue, float rightMotorValue)
        {
            SetVibration(0, leftMotorValue);
            SetVibration(1, rightMotorValue);
        }

        public void SetVibration(int motorIndex, float motorLevel)
        {
            if (!supportsVibration || motorIndex < 0 || motorIndex >= motors.Length)
                return;
            // The level is only stored so it can be read back and no motor is driven, whereas
            // Rewired sends it to the device.
            motors[motorIndex] = Mathf.Clamp01(motorLevel);
        }

        public float GetVibration(int motorIndex)
        {
            if (motorIndex < 0 || motorIndex >= motors.Length)
                return 0f;
            return motors[motorIndex];
        }

        public void StopVibration()
        {
            for (int i = 0; i < motors.Length; i++)
                motors[i] = 0f;
        }

        /// <summary>
        /// Nothing ever adds to the extension list, so this always returns null in this stub,
        /// unlike Rewired, which returns the extension of hardware that has one.
        /// </summary>
        public T GetExtension<T>() where T : ControllerExtension
        {
            for (int i = 0; i < extensions.Count; i++)
            {
                T ext = extensions[i] as T;
                if (ext != null)
                    return ext;
            }
            return null;
        }

        public override bool IsButtonElement(int elementIdentifierId)
        {
            return elementIdentifierId > RightTrigger;
        }

        public override string GetElementName(int elementIdentifierId)
        {
            if (elementIdentifierId >= 0 && elementIdentifierId < elementNames.Length)
                return elementNames[elementIdentifierId];
            return "Button " + elementIdentifierId;
        }
    }

    public abstract partial class ControllerExtension
    {
    }

    public partial class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
        {
            this.name = name;
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }

        public string name { get; private set; }
        public int controllerId { get; private set; }
        public ControllerType controllerType { get; private set; }
    }
}
