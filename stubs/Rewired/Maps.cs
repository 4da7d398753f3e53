// Stand-in for Rewired's controller maps: ControllerMap, ActionElementMap, ElementAssignment and the default maps (input library; the real one can't be had here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>One binding: an element of a controller (a key, a button, an axis) drives an action.</summary>
    public partial class ActionElementMap
    {
        static int nextId = 1;

        public ActionElementMap(int actionId, ControllerElementType elementType, int elementIdentifierId, Pole axisContribution,
            AxisRange axisRange = AxisRange.Full)
        {
            id = nextId++;
            this.actionId = actionId;
            this.elementType = elementType;
            this.elementIdentifierId = elementIdentifierId;
            this.axisContribution = axisContribution;
            this.axisRange = axisRange;
            enabled = true;
        }

        public int id { get; private set; }
        public int actionId { get; set; }
        public ControllerElementType elementType { get; set; }
        public int elementIdentifierId { get; set; }
        public Pole axisContribution { get; set; }
        public AxisRange axisRange { get; set; }
        public bool invert { get; set; }
        public ModifierKeyFlags modifierKeyFlags { get; set; }
        public bool enabled { get; set; }
        public ControllerMap controllerMap { get; internal set; }

        /// <summary>The key of a keyboard binding (None for other controllers).</summary>
        public KeyCode keyCode
        {
            get
            {
                return controllerMap != null && controllerMap.controllerType == ControllerType.Keyboard
                    ? (KeyCode)elementIdentifierId : KeyCode.None;
            }
        }

        public KeyCode keyboardKeyCode
        {
            get { return keyCode; }
        }

        public string elementIdentifierName
        {
            get
            {
                Controller c = controllerMap != null ? controllerMap.controller : null;
                return c != null ? c.GetElementName(elementIdentifierId) : elementIdentifierId.ToString();
            }
        }

        public string actionDescriptiveName
        {
            get
            {
                InputAction a = RewiredActionTable.Get(actionId);
                return a != null ? a.descriptiveName : string.Empty;
            }
        }

        /// <summary>This binding's contribution to its action with the controller's current element value.</summary>
        internal float Evaluate(Controller controller)
        {
            float v = controller.GetElementValue(elementIdentifierId);
            if (v == 0f)
                return 0f;
            if (elementType == ControllerElementType.Axis)
            {
                if (axisRange == AxisRange.Positive)
                    v = Math.Max(0f, v);
                else if (axisRange == AxisRange.Negative)
                    v = -Math.Min(0f, v);
                if (invert)
                    v = -v;
                if (axisRange == AxisRange.Full)
                    return v;
            }
            else
            {
                v = Math.Abs(v) > RewiredActionTable.buttonDeadZone ? 1f : 0f;
            }
            return axisContribution == Pole.Negative ? -v : v;
        }

        public override string ToString()
        {
            return actionDescriptiveName + " <- " + elementIdentifierName;
        }
    }

    /// <summary>The bindings of one controller for one player in one map category.</summary>
    public partial class ControllerMap
    {
        static int nextId = 1;
        readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        public ControllerMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId = 0)
        {
            id = nextId++;
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.categoryId = categoryId;
            this.layoutId = layoutId;
            enabled = true;
        }

        public int id { get; private set; }
        public ControllerType controllerType { get; private set; }
        public int controllerId { get; internal set; }
        public int categoryId { get; private set; }
        public int layoutId { get; private set; }
        public bool enabled { get; set; }
        public Player player { get; internal set; }

        public Controller controller
        {
            get { return ReInput.controllers.GetController(controllerType, controllerId); }
        }

        public IList<ActionElementMap> AllMaps
        {
            get { return elementMaps.AsReadOnly(); }
        }

        public ActionElementMap AddElementMap(ActionElementMap map)
        {
            map.controllerMap = this;
            elementMaps.Add(map);
            return map;
        }

        public bool DeleteElementMap(int elementMapId)
        {
            int index = elementMaps.FindIndex(m => m.id == elementMapId);
            if (index < 0)
                return false;
            elementMaps[index].controllerMap = null;
            elementMaps.RemoveAt(index);
            return true;
        }

        public void ClearElementMaps()
        {
            foreach (ActionElementMap m in elementMaps)
                m.controllerMap = null;
            elementMaps.Clear();
        }

        public ActionElementMap GetElementMap(int elementMapId)
        {
            return elementMaps.Find(m => m.id == elementMapId);
        }

        public ActionElementMap[] ElementMapsWithAction(int actionId)
        {
            return elementMaps.FindAll(m => m.actionId == actionId).ToArray();
        }

        /// <summary>
        /// Writes an assignment: the element map it names (elementMapId) is changed in place, else a new one is
        /// made. Answers the element map.
        /// </summary>
        public ActionElementMap ReplaceOrCreateElementMap(ElementAssignment assignment)
        {
            ActionElementMap map = assignment.elementMapId >= 0 ? GetElementMap(assignment.elementMapId) : null;
            if (map == null)
            {
                map = AddElementMap(new ActionElementMap(assignment.actionId, assignment.elementType,
                    assignment.elementIdentifierId, assignment.axisContribution, assignment.axisRange));
            }
            else
            {
                map.actionId = assignment.actionId;
                map.elementType = assignment.elementType;
                map.elementIdentifierId = assignment.elementIdentifierId;
                map.axisContribution = assignment.axisContribution;
                map.axisRange = assignment.axisRange;
            }
            map.modifierKeyFlags = assignment.modifierKeyFlags;
            map.invert = assignment.invert;
            return map;
        }
    }

    /// <summary>A binding to write into a controller map (from the InputMapper).</summary>
    public partial struct ElementAssignment
    {
        public ControllerType controllerType;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public ModifierKeyFlags modifierKeyFlags;
        public int actionId;
        public Pole axisContribution;
        public bool invert;
        public int elementMapId;

        public KeyCode keyCode { get { return keyboardKey; } }
    }

    /// <summary>One binding that an assignment would clash with.</summary>
    public partial class ElementAssignmentConflictInfo
    {
        public ElementAssignmentConflictInfo(int playerId, ControllerMap controllerMap, ActionElementMap elementMap)
        {
            this.playerId = playerId;
            this.controllerMap = controllerMap;
            this.elementMap = elementMap;
        }

        public int playerId { get; private set; }
        public ControllerMap controllerMap { get; private set; }
        public ActionElementMap elementMap { get; private set; }
    }

    /// <summary>
    /// The default bindings, built fresh for each player and controller (what LoadDefaultMaps restores): one map
    /// per controller, in the Default category, holding gameplay and menu actions (the game's remap screen and
    /// glyph code take the first map of each controller type).
    /// </summary>
    public static partial class DefaultMaps
    {
        /// <summary>
        /// In Rewired, the default maps come from the data set up on its Input Manager, and a
        /// joystick's map is chosen by its recognised hardware. This stub builds them in code
        /// instead: the same joystick map for any gamepad, and a mouse map with buttons but no
        /// axes.
        /// </summary>
        public static List<ControllerMap> Build(ControllerType type, int controllerId)
        {
            List<ControllerMap> maps = new List<ControllerMap>();
            ControllerMap game = new ControllerMap(type, controllerId, RewiredActionTable.CategoryDefault);
            ControllerMap menu = game;
            maps.Add(game);
            switch (type)
            {
                case ControllerType.Keyboard:
                    KeyAxis(game, RewiredActionTable.MoveHorizontal, KeyCode.D, KeyCode.A);
                    KeyAxis(game, RewiredActionTable.MoveHorizontal, KeyCode.RightArrow, KeyCode.LeftArrow);
                    KeyAxis(game, RewiredActionTable.MoveVertical, KeyCode.W, KeyCode.S);
                    KeyAxis(game, RewiredActionTable.MoveVertical, KeyCode.UpArrow, KeyCode.DownArrow);
                    KeyAxis(game, RewiredActionTable.Dash, KeyCode.E, KeyCode.Q);
                    KeyAxis(game, RewiredActionTable.VerticalDash, KeyCode.R, KeyCode.F);
                    Key(game, RewiredActionTable.Jump, KeyCode.Space);
                    Key(game, RewiredActionTable.Attack, KeyCode.J);
                    Key(game, RewiredActionTable.HeavyAttack, KeyCode.K);
                    Key(game, RewiredActionTable.Grab, KeyCode.L);
                    Key(game, RewiredActionTable.SpecialAttack, KeyCode.I);
                    Key(game, RewiredActionTable.PowerUp, KeyCode.U);
                    Key(game, RewiredActionTable.PowerUpDoubleInput1, KeyCode.Y);
                    Key(game, RewiredActionTable.PowerUpDoubleInput2, KeyCode.O);
                    Key(game, RewiredActionTable.DashButton, KeyCode.LeftShift);
                    Key(game, RewiredActionTable.ControlledAction, KeyCode.H);
                    Key(game, RewiredActionTable.ChangePlayer, KeyCode.Tab);
                    Key(game, RewiredActionTable.ChangePlayerLeft, KeyCode.G);
                    Key(menu, RewiredActionTable.MenuValidate, KeyCode.Return);
                    Key(menu, RewiredActionTable.MenuCancel, KeyCode.Escape);
                    Key(menu, RewiredActionTable.Start, KeyCode.P);
                    Key(menu, RewiredActionTable.Select, KeyCode.Backspace);
                    Key(menu, RewiredActionTable.MenuLeft, KeyCode.LeftArrow);
                    Key(menu, RewiredActionTable.MenuRight, KeyCode.RightArrow);
                    KeyAxis(menu, RewiredActionTable.MenuVertical, KeyCode.UpArrow, KeyCode.DownArrow);
                    KeyAxis(menu, RewiredActionTable.MenuAxis, KeyCode.RightArrow, KeyCode.LeftArrow);
                    break;
                case ControllerType.Mouse:
                    game.AddElementMap(new ActionElementMap(RewiredActionTable.Attack, ControllerElementType.Button, Mouse.LeftButton, Pole.Positive));
                    game.AddElementMap(new ActionElementMap(RewiredActionTable.HeavyAttack, ControllerElementType.Button, Mouse.RightButton, Pole.Positive));
                    break;
                case ControllerType.Joystick:
                    Axis(game, RewiredActionTable.MoveHorizontal, Joystick.LeftStickX);
                    Axis(game, RewiredActionTable.MoveVertical, Joystick.LeftStickY);
                    Axis(game, RewiredActionTable.Dash, Joystick.RightStickX);
                    Axis(game, RewiredActionTable.VerticalDash, Joystick.RightStickY);
                    Button(game, RewiredActionTable.Jump, Joystick.ButtonA);
                    Button(game, RewiredActionTable.Attack, Joystick.ButtonX);
                    Button(game, RewiredActionTable.HeavyAttack, Joystick.ButtonY);
                    Button(game, RewiredActionTable.Grab, Joystick.ButtonB);
                    Button(game, RewiredActionTable.Circle, Joystick.ButtonB);
                    Button(game, RewiredActionTable.SpecialAttack, Joystick.RightTrigger);
                    Button(game, RewiredActionTable.PowerUp, Joystick.LeftTrigger);
                    Button(game, RewiredActionTable.PowerUpDoubleInput1, Joystick.LeftTrigger);
                    Button(game, RewiredActionTable.PowerUpDoubleInput2, Joystick.RightTrigger);
                    Button(game, RewiredActionTable.ChangePlayer, Joystick.RightShoulder);
                    Button(game, RewiredActionTable.ChangePlayerLeft, Joystick.LeftShoulder);
                    Button(game, RewiredActionTable.L1, Joystick.LeftShoulder);
                    Button(game, RewiredActionTable.DashButton, Joystick.LeftStickClick);
                    Button(game, RewiredActionTable.RightStickClick, Joystick.RightStickClickButton);
                    Button(game, RewiredActionTable.DashRight, Joystick.DPadRight);
                    Button(menu, RewiredActionTable.MenuValidate, Joystick.ButtonA);
                    Button(menu, RewiredActionTable.MenuCancel, Joystick.ButtonB);
                    Button(menu, RewiredActionTable.Start, Joystick.StartButton);
                    Button(menu, RewiredActionTable.Select, Joystick.Back);
                    Button(menu, RewiredActionTable.MenuLeft, Joystick.DPadLeft);
                    Button(menu, RewiredActionTable.MenuRight, Joystick.DPadRight);
                    Button(menu, RewiredActionTable.CrossUp, Joystick.DPadUp);
                    Button(menu, RewiredActionTable.CrossDown, Joystick.DPadDown);
                    Axis(menu, RewiredActionTable.MenuVertical, Joystick.LeftStickY);
                    Axis(menu, RewiredActionTable.MenuAxis, Joystick.LeftStickX);
                    break;
            }
            return maps;
        }

        static void Key(ControllerMap map, int actionId, KeyCode key)
        {
            map.AddElementMap(new ActionElementMap(actionId, ControllerElementType.Button, (int)key, Pole.Positive));
        }

        static void KeyAxis(ControllerMap map, int actionId, KeyCode positive, KeyCode negative)
        {
            map.AddElementMap(new ActionElementMap(actionId, ControllerElementType.Button, (int)positive, Pole.Positive));
            map.AddElementMap(new ActionElementMap(actionId, ControllerElementType.Button, (int)negative, Pole.Negative));
        }

        static void Button(ControllerMap map, int actionId, int element)
        {
            map.AddElementMap(new ActionElementMap(actionId, ControllerElementType.Button, element, Pole.Positive));
        }

        static void Axis(ControllerMap map, int actionId, int element)
        {
            map.AddElementMap(new ActionElementMap(actionId, ControllerElementType.Axis, element, Pole.Positive, AxisRange.Full));
        }
    }
}
