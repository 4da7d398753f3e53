// Stand-in for Rewired's ReInput (input library; the real one can't be had here): players 0..3 and the System player, the controllers, the action table, the user data store, and the host API that presses actions, keys and buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public static partial class ReInput
    {
        public const int SystemPlayerId = 9999999;
        public const int PlayerCount = 4;

        static PlayerHelper _players;
        static ControllerHelper _controllers;
        static MappingHelper _mapping;
        static UserDataStore _userDataStore;
        static int lastUpdateFrame = -1;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        static ReInput()
        {
            Initialize();
            // The engine's Input turns its presses into this frame's state on FrameUpdate: it must subscribe first.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Input).TypeHandle);
            EngineHost.FrameUpdate += OnFrameUpdate;
            EngineHost.FixedStep += OnFixedStep;
            EngineHost.ResetHooks += HostReset;
        }

        static void Initialize()
        {
            _controllers = new ControllerHelper();
            _players = new PlayerHelper();
            _mapping = new MappingHelper();
            _userDataStore = new UserDataStore_PlayerPrefs();
            // Player 0 starts with the keyboard and the mouse, as the game's input configuration assigns them.
            _players.GetPlayer(0).controllers.hasKeyboard = true;
            _players.GetPlayer(0).controllers.hasMouse = true;
            lastUpdateFrame = -1;
        }

        public static bool isReady { get { return true; } }
        public static PlayerHelper players { get { return _players; } }
        public static ControllerHelper controllers { get { return _controllers; } }
        public static MappingHelper mapping { get { return _mapping; } }
        public static UserDataStore userDataStore { get { return _userDataStore; } }

        static int latchLoop = -1;

        /// <summary>The update loop whose input state is read: 0 Update (and LateUpdate), 1 FixedUpdate.</summary>
        internal static int CurrentLoop
        {
            get { return latchLoop >= 0 ? latchLoop : (Time.inFixedTimeStep ? 1 : 0); }
        }

        static void OnFrameUpdate()
        {
            int frame = Time.frameCount;
            if (frame == lastUpdateFrame)
                return;
            lastUpdateFrame = frame;
            Update(0);
        }

        // Raised after each FixedUpdate pass: the state that the next FixedUpdate pass reads.
        static void OnFixedStep()
        {
            Update(1);
        }

        /// <summary>
        /// One input update of one loop: controllers and players latch their values; in the Update loop the
        /// input mappers listen, and the event delegates of that loop run.
        /// </summary>
        static void Update(int loop)
        {
            double now = Time.unscaledTimeAsDouble;
            int saved = latchLoop;
            latchLoop = loop;
            try
            {
                foreach (Controller c in _controllers.AllControllers())
                    c.Latch(now, loop);
                foreach (Player p in _players.AllPlayers)
                    p.Latch(now, loop);
                if (loop == 0)
                    InputMapper.UpdateAll(now);
                foreach (Player p in _players.AllPlayers)
                    p.RaiseInputEvents(loop == 0 ? UpdateLoopType.Update : UpdateLoopType.FixedUpdate);
            }
            finally
            {
                latchLoop = saved;
            }
        }

        // ---------------- host / test API ----------------

        /// <summary>Host/test API: presses an action (by name) for a player; GetButtonDown is true during the next frame.</summary>
        public static void HostPress(int playerId, string actionName)
        {
            HostSetAxis(playerId, actionName, 1f);
        }

        public static void HostPress(int playerId, int actionId)
        {
            HostSetAxis(playerId, actionId, 1f);
        }

        /// <summary>Host/test API: releases an action; GetButtonUp is true during the next frame.</summary>
        public static void HostRelease(int playerId, string actionName)
        {
            HostSetAxis(playerId, actionName, 0f);
        }

        public static void HostRelease(int playerId, int actionId)
        {
            HostSetAxis(playerId, actionId, 0f);
        }

        /// <summary>Host/test API: holds an axis action at a value in -1..1 (a negative value presses its negative button).</summary>
        public static void HostSetAxis(int playerId, string actionName, float value)
        {
            InputAction a = RewiredActionTable.Get(actionName);
            if (a == null)
                throw new ArgumentException("Rewired: no action named \"" + actionName + "\"");
            HostSetAxis(playerId, a.id, value);
        }

        public static void HostSetAxis(int playerId, int actionId, float value)
        {
            Player p = _players.GetPlayer(playerId);
            if (p == null)
                throw new ArgumentException("Rewired: no player " + playerId);
            if (RewiredActionTable.Get(actionId) == null)
                throw new ArgumentException("Rewired: no action " + actionId);
            p.HostSetValue(actionId, value);
        }

        /// <summary>Host/test API: presses a keyboard key (through the engine's Input stand-in); it reaches the player holding the keyboard through that player's keyboard map.</summary>
        public static void HostPressKey(KeyCode key)
        {
            Input.HostPress(key);
        }

        public static void HostReleaseKey(KeyCode key)
        {
            Input.HostRelease(key);
        }

        /// <summary>Host/test API: plugs in a gamepad; it is given to the first player without one (not excluded from auto-assignment), and ControllerConnectedEvent is raised.</summary>
        public static Joystick HostConnectJoystick(string name = "Xbox One Controller")
        {
            Joystick j = _controllers.AddJoystick(name);
            if (_controllers.autoAssignJoysticks)
                _controllers.AutoAssignJoystick(j);
            if (ControllerConnectedEvent != null)
                ControllerConnectedEvent(new ControllerStatusChangedEventArgs(j.name, j.id, ControllerType.Joystick));
            return j;
        }

        /// <summary>Host/test API: back to the start state (players, controllers, maps); only the static event subscribers are kept.</summary>
        public static void HostReset()
        {
            InputMapper.StopAll();
            ControllerConnectedEvent = EngineHost.KeepStatic(ControllerConnectedEvent);
            ControllerPreDisconnectEvent = EngineHost.KeepStatic(ControllerPreDisconnectEvent);
            ControllerDisconnectedEvent = EngineHost.KeepStatic(ControllerDisconnectedEvent);
            Initialize();
        }

        // ---------------- helpers ----------------

        public sealed partial class PlayerHelper
        {
            readonly List<Player> allPlayers = new List<Player>();
            readonly List<Player> players = new List<Player>();

            internal PlayerHelper()
            {
                SystemPlayer = new Player(SystemPlayerId, "System");
                allPlayers.Add(SystemPlayer);
                for (int i = 0; i < PlayerCount; i++)
                {
                    Player p = new Player(i, "Player" + i);
                    players.Add(p);
                    allPlayers.Add(p);
                }
            }

            public Player SystemPlayer { get; private set; }

            /// <summary>The System player first, then players 0..3.</summary>
            public IList<Player> AllPlayers { get { return allPlayers.AsReadOnly(); } }

            /// <summary>Players 0..3 (without the System player).</summary>
            public IList<Player> Players { get { return players.AsReadOnly(); } }

            public Player GetPlayer(int playerId)
            {
                for (int i = 0; i < allPlayers.Count; i++)
                {
                    if (allPlayers[i].id == playerId)
                        return allPlayers[i];
                }
                return null;
            }
        }

        public sealed partial class ControllerHelper
        {
            readonly Keyboard keyboard = new Keyboard();
            readonly Mouse mouse = new Mouse();
            readonly List<Joystick> joysticks = new List<Joystick>();
            int nextJoystickId;

            internal ControllerHelper()
            {
                autoAssignJoysticks = true;
            }

            /// <summary>Whether a plugged-in gamepad is given to a player at once.</summary>
            public bool autoAssignJoysticks { get; set; }

            public Keyboard Keyboard { get { return keyboard; } }
            public Mouse Mouse { get { return mouse; } }
            public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }
            public int joystickCount { get { return joysticks.Count; } }

            public IEnumerable<Controller> Controllers
            {
                get { return AllControllers(); }
            }

            internal List<Controller> AllControllers()
            {
                List<Controller> all = new List<Controller>();
                all.Add(keyboard);
                all.Add(mouse);
                all.AddRange(joysticks.Cast<Controller>());
                return all;
            }

            internal Joystick AddJoystick(string name)
            {
                Joystick j = new Joystick(nextJoystickId++, name);
                joysticks.Add(j);
                return j;
            }

            public Joystick GetJoystick(int joystickId)
            {
                return joysticks.Find(j => j.id == joystickId);
            }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard: return keyboard;
                    case ControllerType.Mouse: return mouse;
                    case ControllerType.Joystick: return GetJoystick(controllerId);
                    default: return null;
                }
            }

            /// <summary>The controller used last, of all of them (null until one is used).</summary>
            public Controller GetLastActiveController()
            {
                Controller best = null;
                foreach (Controller c in AllControllers())
                {
                    if (c.lastActiveTime >= 0 && (best == null || c.lastActiveTime > best.lastActiveTime))
                        best = c;
                }
                return best;
            }

            public bool GetAnyButtonDown()
            {
                return AllControllers().Any(c => c.GetAnyButtonDown());
            }

            public bool IsControllerAssigned(ControllerType controllerType, Controller controller)
            {
                return controller != null && _players.AllPlayers.Any(p => p.controllers.ContainsController(controller));
            }

            public bool IsJoystickAssigned(Joystick joystick)
            {
                return IsControllerAssigned(ControllerType.Joystick, joystick);
            }

            /// <summary>Gives each unassigned gamepad to the first player (0..3) holding none, skipping excluded players.</summary>
            public void AutoAssignJoysticks()
            {
                foreach (Joystick j in joysticks)
                {
                    if (!IsJoystickAssigned(j))
                        AutoAssignJoystick(j);
                }
            }

            internal void AutoAssignJoystick(Joystick j)
            {
                foreach (Player p in _players.Players)
                {
                    if (!p.controllers.excludeFromControllerAutoAssignment && p.controllers.joystickCount == 0)
                    {
                        p.controllers.AddController(j, true);
                        return;
                    }
                }
            }
        }

        public sealed partial class MappingHelper
        {
            internal MappingHelper()
            {
            }

            public IList<InputAction> Actions { get { return RewiredActionTable.Actions; } }

            public InputAction GetAction(int actionId)
            {
                return RewiredActionTable.Get(actionId);
            }
        }
    }
}
