// Stand-in for the engine's Input and KeyCode (UnityEngine): a small keyboard/mouse state that a test or the start presses; down/up last one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only a subset of Unity's KeyCode members is declared here, with the same numbers as in
    /// Unity; keys such as the keypad digits are absent.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        AltGr = 313,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        JoystickButton0 = 330,
        JoystickButton1 = 331,
        JoystickButton2 = 332,
        JoystickButton3 = 333,
        JoystickButton4 = 334,
        JoystickButton5 = 335,
        JoystickButton6 = 336,
        JoystickButton7 = 337
    }

    public static partial class Input
    {
        private static readonly object gate = new object();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pendingUp = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> upThisFrame = new HashSet<KeyCode>();
        private static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>();
        private static readonly Dictionary<string, KeyCode[][]> axes = new Dictionary<string, KeyCode[][]>();
        private static Vector3 mousePositionField;
        private static Vector3 lastMousePosition;
        private static Vector3 mouseDelta;

        static Input()
        {
            // The engine's default input-manager entries, and the names the game's code asks for (their bindings
            // lived in the missing project settings, so they start unbound; a host may bind them).
            HostDefineButton("Submit", KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space, KeyCode.JoystickButton0);
            HostDefineButton("Cancel", KeyCode.Escape, KeyCode.JoystickButton1);
            HostDefineButton("Fire1", KeyCode.LeftControl, KeyCode.Mouse0);
            HostDefineButton("Fire2", KeyCode.LeftAlt, KeyCode.Mouse1);
            HostDefineButton("Jump", KeyCode.Space);
            HostDefineButton("ShowFPS");
            HostDefineAxis("Horizontal", new[] { KeyCode.LeftArrow, KeyCode.A }, new[] { KeyCode.RightArrow, KeyCode.D });
            HostDefineAxis("Vertical", new[] { KeyCode.DownArrow, KeyCode.S }, new[] { KeyCode.UpArrow, KeyCode.W });
            HostDefineAxis("MenuAxis", new KeyCode[0], new KeyCode[0]);
            HostDefineAxis("Mouse X", new KeyCode[0], new KeyCode[0]);
            HostDefineAxis("Mouse Y", new KeyCode[0], new KeyCode[0]);
            HostDefineAxis("Mouse ScrollWheel", new KeyCode[0], new KeyCode[0]);
            EngineHost.FrameUpdate += BeginFrame;
            EngineHost.ResetHooks += OnEngineReset;
        }

        // EngineHost.Reset drops the frame subscribers: release every key and listen again.
        private static void OnEngineReset()
        {
            HostReset();
            mousePositionField = Vector3.zero;
            lastMousePosition = Vector3.zero;
            mouseDelta = Vector3.zero;
            EngineHost.FrameUpdate -= BeginFrame;
            EngineHost.FrameUpdate += BeginFrame;
        }

        /// <summary>Called at the start of each frame: presses and releases made since the last frame become this frame's down/up.</summary>
        private static void BeginFrame()
        {
            lock (gate)
            {
                downThisFrame.Clear();
                upThisFrame.Clear();
                downThisFrame.UnionWith(pendingDown);
                upThisFrame.UnionWith(pendingUp);
                pendingDown.Clear();
                pendingUp.Clear();
                mouseDelta = mousePositionField - lastMousePosition;
                lastMousePosition = mousePositionField;
            }
        }

        /// <summary>Host/test API: presses a key (or a mouse button as Mouse0..2); GetKeyDown is true during the next frame.</summary>
        public static void HostPress(KeyCode key)
        {
            lock (gate)
            {
                if (held.Add(key))
                {
                    pendingDown.Add(key);
                }
            }
        }

        /// <summary>Host/test API: releases a key; GetKeyUp is true during the next frame.</summary>
        public static void HostRelease(KeyCode key)
        {
            lock (gate)
            {
                if (held.Remove(key))
                {
                    pendingUp.Add(key);
                }
            }
        }

        /// <summary>Host/test API: releases everything and forgets pending presses.</summary>
        public static void HostReset()
        {
            lock (gate)
            {
                held.Clear();
                pendingDown.Clear();
                pendingUp.Clear();
                downThisFrame.Clear();
                upThisFrame.Clear();
            }
        }

        /// <summary>Host/test API: names a virtual button (as the project's input settings do) and the keys that press it.</summary>
        public static void HostDefineButton(string name, params KeyCode[] keys)
        {
            buttons[name] = keys;
        }

        /// <summary>Host/test API: names a virtual axis with the keys that push it to -1 and +1.</summary>
        public static void HostDefineAxis(string name, KeyCode[] negative, KeyCode[] positive)
        {
            axes[name] = new[] { negative, positive };
        }

        public static bool GetKey(KeyCode key)
        {
            lock (gate) return held.Contains(key) || upThisFrame.Contains(key) && downThisFrame.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (gate) return downThisFrame.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            lock (gate) return upThisFrame.Contains(key);
        }

        private static KeyCode MouseKey(int button)
        {
            return (KeyCode)((int)KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(MouseKey(button));
        }

        private static KeyCode[] Button(string name)
        {
            KeyCode[] keys;
            if (name == null || !buttons.TryGetValue(name, out keys))
            {
                throw new ArgumentException("Input Button " + name + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
            }
            return keys;
        }

        public static bool GetButtonDown(string buttonName)
        {
            foreach (var k in Button(buttonName)) if (GetKeyDown(k)) return true;
            return false;
        }

        /// <summary>Keys give -1, 0 or 1 at once (no smoothing is kept).</summary>
        public static float GetAxisRaw(string axisName)
        {
            KeyCode[][] pair;
            if (axisName == null || !axes.TryGetValue(axisName, out pair))
            {
                throw new ArgumentException("Input Axis " + axisName + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
            }
            if (axisName == "Mouse X") return mouseDelta.x;
            if (axisName == "Mouse Y") return mouseDelta.y;
            // Axes defined with no keys, such as Mouse ScrollWheel, always give 0 here; in Unity,
            // Mouse ScrollWheel reports the wheel's movement.
            float v = 0f;
            foreach (var k in pair[0]) if (GetKey(k)) { v -= 1f; break; }
            foreach (var k in pair[1]) if (GetKey(k)) { v += 1f; break; }
            return v;
        }

        public static Vector3 mousePosition
        {
            get { return mousePositionField; }
        }
    }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;

    }
}
