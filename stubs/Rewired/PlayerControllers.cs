// Stand-in for Rewired's Player.ControllerHelper and its MapHelper (input library; the real one can't be had here): the controllers a player holds and the player's maps.
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public partial class Player
    {
        public partial class ControllerHelper
        {
            readonly Player player;
            readonly List<Joystick> joysticks = new List<Joystick>();
            readonly List<Controller> customControllers = new List<Controller>();
            bool _hasKeyboard;
            bool _hasMouse;

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(player);
            }

            public MapHelper maps { get; private set; }

            public bool excludeFromControllerAutoAssignment { get; set; }

            public bool hasKeyboard
            {
                get { return _hasKeyboard; }
                set { _hasKeyboard = value; }
            }

            public bool hasMouse
            {
                get { return _hasMouse; }
                set { _hasMouse = value; }
            }

            public Keyboard Keyboard
            {
                get { return ReInput.controllers.Keyboard; }
            }

            public IList<Joystick> Joysticks
            {
                get { return joysticks.AsReadOnly(); }
            }

            public int joystickCount
            {
                get { return joysticks.Count; }
            }

            /// <summary>Every controller the player holds: keyboard, mouse, joysticks, custom controllers.</summary>
            public IEnumerable<Controller> Controllers
            {
                get
                {
                    List<Controller> all = new List<Controller>();
                    if (_hasKeyboard)
                        all.Add(ReInput.controllers.Keyboard);
                    if (_hasMouse)
                        all.Add(ReInput.controllers.Mouse);
                    all.AddRange(joysticks.Cast<Controller>());
                    all.AddRange(customControllers);
                    return all;
                }
            }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null)
                    return;
                switch (controller.type)
                {
                    case ControllerType.Keyboard:
                        if (removeFromOtherPlayers)
                        {
                            foreach (Player p in ReInput.players.AllPlayers)
                            {
                                if (p != player)
                                    p.controllers._hasKeyboard = false;
                            }
                        }
                        _hasKeyboard = true;
                        break;
                    case ControllerType.Mouse:
                        if (removeFromOtherPlayers)
                        {
                            foreach (Player p in ReInput.players.AllPlayers)
                            {
                                if (p != player)
                                    p.controllers._hasMouse = false;
                            }
                        }
                        _hasMouse = true;
                        break;
                    case ControllerType.Joystick:
                        Joystick joystick = (Joystick)controller;
                        if (removeFromOtherPlayers)
                        {
                            foreach (Player p in ReInput.players.AllPlayers)
                            {
                                if (p != player)
                                    p.controllers.RemoveController(joystick);
                            }
                        }
                        if (!joysticks.Contains(joystick))
                        {
                            joysticks.Add(joystick);
                            // Here a joystick's maps come from DefaultMaps.Build for its id,
                            // unlike Rewired, which loads the joystick maps set up for the player
                            // in its Input Manager.
                            maps.LoadMapsFor(ControllerType.Joystick, joystick.id);
                        }
                        break;
                    default:
                        if (!customControllers.Contains(controller))
                            customControllers.Add(controller);
                        break;
                }
            }

            public bool RemoveController(Controller controller)
            {
                if (controller == null)
                    return false;
                switch (controller.type)
                {
                    case ControllerType.Keyboard:
                        bool hadKeyboard = _hasKeyboard;
                        _hasKeyboard = false;
                        return hadKeyboard;
                    case ControllerType.Mouse:
                        bool hadMouse = _hasMouse;
                        _hasMouse = false;
                        return hadMouse;
                    case ControllerType.Joystick:
                        Joystick joystick = (Joystick)controller;
                        if (!joysticks.Remove(joystick))
                            return false;
                        maps.RemoveMapsFor(ControllerType.Joystick, joystick.id);
                        return true;
                    default:
                        return customControllers.Remove(controller);
                }
            }

            public void ClearAllControllers()
            {
                _hasKeyboard = false;
                _hasMouse = false;
                foreach (Joystick j in joysticks.ToArray())
                    RemoveController(j);
                customControllers.Clear();
            }

            public bool ContainsController(Controller controller)
            {
                if (controller == null)
                    return false;
                switch (controller.type)
                {
                    case ControllerType.Keyboard: return _hasKeyboard;
                    case ControllerType.Mouse: return _hasMouse;
                    case ControllerType.Joystick: return joysticks.Contains((Joystick)controller);
                    default: return customControllers.Contains(controller);
                }
            }

            public bool ContainsController(ControllerType controllerType, int controllerId)
            {
                return ContainsController(ReInput.controllers.GetController(controllerType, controllerId));
            }

            /// <summary>The held controller that was used last (null until one is used).</summary>
            public Controller GetLastActiveController()
            {
                Controller best = null;
                foreach (Controller c in Controllers)
                {
                    if (c.lastActiveTime >= 0 && (best == null || c.lastActiveTime > best.lastActiveTime))
                        best = c;
                }
                return best;
            }

            internal bool Holds(ControllerType type, int controllerId)
            {
                switch (type)
                {
                    case ControllerType.Keyboard: return _hasKeyboard;
                    case ControllerType.Mouse: return _hasMouse;
                    case ControllerType.Joystick: return joysticks.Exists(j => j.id == controllerId);
                    default: return customControllers.Exists(c => c.id == controllerId);
                }
            }

            /// <summary>The maps of one player: keyboard and mouse maps from the start, joystick maps while a joystick is held.</summary>
            public partial class MapHelper
            {
                readonly Player player;
                readonly List<ControllerMap> allMaps = new List<ControllerMap>();

                internal MapHelper(Player player)
                {
                    this.player = player;
                    // Keyboard and mouse maps are built from DefaultMaps here, unlike Rewired,
                    // which takes each player's start-up maps from its Input Manager setup.
                    LoadMapsFor(ControllerType.Keyboard, 0);
                    LoadMapsFor(ControllerType.Mouse, 0);
                }

                internal void LoadMapsFor(ControllerType type, int controllerId)
                {
                    RemoveMapsFor(type, controllerId);
                    foreach (ControllerMap m in DefaultMaps.Build(type, controllerId))
                        AddMap(m);
                }

                internal void RemoveMapsFor(ControllerType type, int controllerId)
                {
                    allMaps.RemoveAll(m => m.controllerType == type && m.controllerId == controllerId);
                }

                internal void AddMap(ControllerMap map)
                {
                    map.player = player;
                    allMaps.Add(map);
                }

                internal List<ControllerMap> Raw
                {
                    get { return allMaps; }
                }

                /// <summary>The sum of the bindings of the held controllers' enabled maps for one action.</summary>
                internal float Contribution(int actionId)
                {
                    float sum = 0f;
                    for (int i = 0; i < allMaps.Count; i++)
                    {
                        ControllerMap m = allMaps[i];
                        if (!m.enabled || !player.controllers.Holds(m.controllerType, m.controllerId))
                            continue;
                        Controller c = ReInput.controllers.GetController(m.controllerType, m.controllerId);
                        if (c == null || !c.enabled)
                            continue;
                        IList<ActionElementMap> elementMaps = m.AllMaps;
                        for (int k = 0; k < elementMaps.Count; k++)
                        {
                            if (elementMaps[k].actionId == actionId && elementMaps[k].enabled)
                                sum += elementMaps[k].Evaluate(c);
                        }
                    }
                    return sum;
                }

                IEnumerable<ControllerMap> Maps(bool skipDisabledMaps)
                {
                    return allMaps.Where(m => !skipDisabledMaps || m.enabled);
                }

                public ControllerMap[] GetAllMaps()
                {
                    return allMaps.ToArray();
                }

                /// <summary>Puts back the default maps of every controller of that type (held or, for keyboard and mouse, not).</summary>
                public void LoadDefaultMaps(ControllerType controllerType)
                {
                    List<int> ids = allMaps.Where(m => m.controllerType == controllerType).Select(m => m.controllerId).Distinct().ToList();
                    if (controllerType == ControllerType.Joystick)
                    {
                        foreach (Joystick j in player.controllers.Joysticks)
                        {
                            if (!ids.Contains(j.id))
                                ids.Add(j.id);
                        }
                    }
                    else if (ids.Count == 0)
                    {
                        ids.Add(0);
                    }
                    foreach (int controllerId in ids)
                        LoadMapsFor(controllerType, controllerId);
                }

                IEnumerable<ActionElementMap> ElementMaps(IEnumerable<ControllerMap> maps, int actionId)
                {
                    return maps.SelectMany(m => m.AllMaps).Where(e => e.actionId == actionId);
                }

                public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps)
                {
                    return ElementMaps(Maps(skipDisabledMaps), actionId).FirstOrDefault();
                }

                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps)
                {
                    return ElementMaps(Maps(skipDisabledMaps).Where(m => m.controllerType == controllerType), actionId).FirstOrDefault();
                }

                public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                {
                    if (controller == null)
                        return null;
                    return ElementMaps(Maps(skipDisabledMaps).Where(m => m.controllerType == controller.type && m.controllerId == controller.id), actionId).FirstOrDefault();
                }

                public ActionElementMap GetFirstAxisMapWithAction(int actionId, bool skipDisabledMaps)
                {
                    return ElementMaps(Maps(skipDisabledMaps), actionId).FirstOrDefault(e => e.elementType == ControllerElementType.Axis);
                }

                public ActionElementMap GetFirstAxisMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                {
                    if (controller == null)
                        return null;
                    return ElementMaps(Maps(skipDisabledMaps).Where(m => m.controllerType == controller.type && m.controllerId == controller.id), actionId)
                        .FirstOrDefault(e => e.elementType == ControllerElementType.Axis);
                }

                public ActionElementMap[] ElementMapsWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps)
                {
                    return ElementMaps(Maps(skipDisabledMaps).Where(m => m.controllerType == controllerType), actionId).ToArray();
                }
            }
        }
    }
}
