// Stand-in for Rewired's Player (input library; the real one can't be had here): actions read by name or id, fed by the host and by the controllers the player holds.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public partial class Player
    {
        /// <summary>The state of one action for one player, latched once a frame.</summary>
        internal sealed class ActionState
        {
            public float hostValue;
            public float value;
            public float prevValue;
            public double pressStart = -1;
            public double releaseTime = -1;
            public double lastPressDuration;
            public double prevPressStart = -1;
        }

        // One set of action states per update loop (0: Update, 1: FixedUpdate), as Rewired keeps them.
        readonly ActionState[][] statesByLoop = new ActionState[2][];
        readonly double[] nowByLoop = { 0, 0 };
        readonly double[] lastLatchTimeByLoop = { -1, -1 };
        readonly bool[] latchedByLoop = { false, false };
        readonly List<InputEventDelegateEntry> inputEventDelegates = new List<InputEventDelegateEntry>();
        ActionState[] states { get { return statesByLoop[ReInput.CurrentLoop]; } }
        double now { get { return nowByLoop[ReInput.CurrentLoop]; } }
        double lastLatchTime { get { return lastLatchTimeByLoop[ReInput.CurrentLoop]; } }

        sealed class InputEventDelegateEntry
        {
            public Action<InputActionEventData> callback;
            public UpdateLoopType updateLoop;
            public InputActionEventType eventType;
            public int actionId = -1;
        }

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            descriptiveName = name;
            isPlaying = true;
            for (int loop = 0; loop < 2; loop++)
            {
                statesByLoop[loop] = new ActionState[RewiredActionTable.MaxId + 1];
                for (int i = 0; i < statesByLoop[loop].Length; i++)
                    statesByLoop[loop][i] = new ActionState();
            }
            controllers = new ControllerHelper(this);
        }

        public int id { get; private set; }
        public string name { get; private set; }
        public string descriptiveName { get; private set; }
        public bool isPlaying { get; set; }
        public ControllerHelper controllers { get; private set; }

        // ---- host side ----

        internal void HostSetValue(int actionId, float value)
        {
            for (int loop = 0; loop < 2; loop++)
                statesByLoop[loop][actionId].hostValue = value;
        }

        /// <summary>Latches this frame's value of every action: the host's value plus the bindings of the held controllers.</summary>
        internal void Latch(double time, int loop)
        {
            lastLatchTimeByLoop[loop] = latchedByLoop[loop] ? nowByLoop[loop] : -1;
            latchedByLoop[loop] = true;
            nowByLoop[loop] = time;
            ActionState[] states = statesByLoop[loop];
            for (int i = 0; i < states.Length; i++)
            {
                ActionState s = states[i];
                bool wasPressed = IsPressed(s.value);
                s.prevValue = s.value;
                s.value = Clamp(s.hostValue + controllers.maps.Contribution(i));
                bool pressed = IsPressed(s.value);
                if (pressed && !wasPressed)
                {
                    s.prevPressStart = s.pressStart;
                    s.pressStart = time;
                }
                else if (!pressed && wasPressed)
                {
                    s.lastPressDuration = time - s.pressStart;
                    s.releaseTime = time;
                }
            }
        }

        internal void RaiseInputEvents(UpdateLoopType loop)
        {
            if (inputEventDelegates.Count == 0)
                return;
            InputEventDelegateEntry[] entries = inputEventDelegates.ToArray();
            foreach (InputAction action in RewiredActionTable.Actions)
            {
                ActionState s = states[action.id];
                foreach (InputEventDelegateEntry e in entries)
                {
                    if (e.updateLoop != loop || (e.actionId >= 0 && e.actionId != action.id))
                        continue;
                    if (Fires(e.eventType, s))
                        e.callback(new InputActionEventData(id, action.id, e.eventType, loop));
                }
            }
        }

        static bool Fires(InputActionEventType type, ActionState s)
        {
            switch (type)
            {
                case InputActionEventType.All:
                case InputActionEventType.Update: return true;
                case InputActionEventType.ButtonJustPressed: return IsPressed(s.value) && !IsPressed(s.prevValue);
                case InputActionEventType.ButtonPressed: return IsPressed(s.value);
                case InputActionEventType.ButtonJustReleased: return !IsPressed(s.value) && IsPressed(s.prevValue);
                case InputActionEventType.AxisActive: return s.value != 0f;
                default: return false;
            }
        }

        static float Clamp(float v)
        {
            return v > 1f ? 1f : (v < -1f ? -1f : v);
        }

        static bool IsPressed(float v)
        {
            return v > RewiredActionTable.buttonDeadZone;
        }

        static bool IsNegativePressed(float v)
        {
            return v < -RewiredActionTable.buttonDeadZone;
        }

        ActionState State(int actionId)
        {
            return actionId >= 0 && actionId < states.Length && RewiredActionTable.Get(actionId) != null ? states[actionId] : null;
        }

        ActionState State(string actionName)
        {
            InputAction a = RewiredActionTable.Get(actionName);
            if (a == null)
            {
                UnityEngine.Debug.LogError("Rewired: no action named \"" + actionName + "\"");
                return null;
            }
            return states[a.id];
        }

        bool Readable(ActionState s)
        {
            return s != null && isPlaying;
        }

        // ---- buttons ----

        bool Button(ActionState s) { return Readable(s) && IsPressed(s.value); }
        bool ButtonDown(ActionState s) { return Readable(s) && IsPressed(s.value) && !IsPressed(s.prevValue); }
        bool ButtonUp(ActionState s) { return Readable(s) && !IsPressed(s.value) && IsPressed(s.prevValue); }

        double TimePressed(ActionState s) { return Button(s) ? now - s.pressStart : 0; }

        bool TimedPress(ActionState s, float duration) { return Button(s) && TimePressed(s) >= duration; }

        bool TimedPressDown(ActionState s, float duration)
        {
            // True the one frame the held time reaches the duration.
            return TimedPress(s, duration) && !(IsPressed(s.prevValue) && PrevTimePressed(s) >= duration);
        }

        double PrevTimePressed(ActionState s)
        {
            return lastLatchTime >= 0 && IsPressed(s.prevValue) ? lastLatchTime - s.pressStart : 0;
        }

        bool ShortPressUp(ActionState s)
        {
            return ButtonUp(s) && s.lastPressDuration < RewiredActionTable.buttonShortPressExpiresIn;
        }

        public bool GetButton(int actionId) { return Button(State(actionId)); }
        public bool GetButton(string actionName) { return Button(State(actionName)); }
        public bool GetButtonDown(int actionId) { return ButtonDown(State(actionId)); }
        public bool GetButtonDown(string actionName) { return ButtonDown(State(actionName)); }
        public bool GetButtonUp(int actionId) { return ButtonUp(State(actionId)); }

        public bool GetButtonTimedPress(int actionId, float time) { return TimedPress(State(actionId), time); }

        public bool GetButtonLongPress(int actionId) { return TimedPress(State(actionId), RewiredActionTable.buttonLongPressTime); }
        public bool GetButtonLongPress(string actionName) { return TimedPress(State(actionName), RewiredActionTable.buttonLongPressTime); }
        public bool GetButtonLongPressDown(int actionId) { return TimedPressDown(State(actionId), RewiredActionTable.buttonLongPressTime); }
        public bool GetButtonLongPressDown(string actionName) { return TimedPressDown(State(actionName), RewiredActionTable.buttonLongPressTime); }

        public bool GetButtonShortPressUp(int actionId) { return ShortPressUp(State(actionId)); }

        public bool GetAnyButton()
        {
            if (!isPlaying)
                return false;
            foreach (InputAction a in RewiredActionTable.Actions)
            {
                if (IsPressed(states[a.id].value) || IsNegativePressed(states[a.id].value))
                    return true;
            }
            return false;
        }

        public bool GetAnyButtonDown()
        {
            if (!isPlaying)
                return false;
            foreach (InputAction a in RewiredActionTable.Actions)
            {
                ActionState s = states[a.id];
                if ((IsPressed(s.value) && !IsPressed(s.prevValue)) || (IsNegativePressed(s.value) && !IsNegativePressed(s.prevValue)))
                    return true;
            }
            return false;
        }

        // ---- axes ----

        float Axis(ActionState s) { return Readable(s) ? s.value : 0f; }

        public float GetAxis(int actionId) { return Axis(State(actionId)); }
        public float GetAxis(string actionName) { return Axis(State(actionName)); }
        /// <summary>
        /// In this stub this gives the same value as GetAxis, unlike Rewired, where the raw value
        /// leaves out axis sensitivity and digital axis simulation.
        /// </summary>
        public float GetAxisRaw(int actionId) { return Axis(State(actionId)); }

        // ---- events ----

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
        {
            inputEventDelegates.Add(new InputEventDelegateEntry { callback = callback, updateLoop = updateLoop, eventType = eventType });
        }

        public override string ToString()
        {
            return name;
        }
    }
}
