// Stand-in for the action table of Rewired's input configuration (the game's Rewired Input Manager data, which can't be had here).
using System.Collections.Generic;

namespace Rewired
{
    /// <summary>
    /// The one table of input actions: ids and names. Where the ids come from:
    /// - "Move Horizontal" = 0 and "Move Vertical" = 1: InputHandler.UpdateInputs reads GetAxis(0) / GetAxis(1)
    ///   (its comment names them), and PlayerNetSpawner reads GetAxis(0) > 0.9 as "right".
    /// - "Change Player" = 15 and "Change Player Left" = 21: PlayerNetSpawner uses GetButtonShortPressUp(15) / (21)
    ///   where PlayerState_ChoosePlayer uses (int)InputType.changePlayer / changePlayerLeft; InputNeeded's default
    ///   mask 32768 (bit 15) is InputType 15 = changePlayer.
    /// - "Jump" = 12: PlayerNetSpawner joins a player on GetButtonDown(12) or (32), where PlayerState_ChoosePlayer
    ///   uses (int)InputType.jump.
    /// - "MenuValidate" = 32, "MenuCancel" = 33: PlayerNetSpawner (confirm with 32, "/*Cancel*/" on 33).
    /// - "MenuLeft" = 34, "MenuRight" = 35: AdventureMapSelection's MENU_LEFT_ACTION_ID / MENU_RIGHT_ACTION_ID.
    /// - 20 ("L1") and 14 ("Circle"): EnemyGroundControlledBaseState's godModeButtonL1 / godModeButtonCircle;
    ///   29 held with 4 (Attack) or 22 toggles the film mode in PlayerState_GodMode.
    /// The other ids fill the free numbers. InputType (src) uses the same number for each action it names
    /// (horizontal 0, vertical 1, dash 2, verticalDash 3, attack 4, heavyAttack 5, grab 6, specialAttack 7,
    /// powerUp 8, powerUpDoubleInput1 9, powerUpDoubleInput2 10, dashButton 11, jump 12, controlledAction 13,
    /// changePlayer 15, select 16, start 17, changePlayerLeft 21, prototypeActionA 23, prototypeActionB 24),
    /// and RewiredActionMaps / RewiredActions (src) name these ids.
    /// </summary>
    public static partial class RewiredActionTable
    {
        public const int MoveHorizontal = 0;
        public const int MoveVertical = 1;
        public const int Dash = 2;
        public const int VerticalDash = 3;
        public const int Attack = 4;
        public const int HeavyAttack = 5;
        public const int Grab = 6;
        public const int SpecialAttack = 7;
        public const int PowerUp = 8;
        public const int PowerUpDoubleInput1 = 9;
        public const int PowerUpDoubleInput2 = 10;
        public const int DashButton = 11;
        public const int Jump = 12;
        public const int ControlledAction = 13;
        public const int Circle = 14;
        public const int ChangePlayer = 15;
        public const int Select = 16;
        public const int Start = 17;
        public const int MenuVertical = 18;
        public const int MenuAxis = 19;
        public const int L1 = 20;
        public const int ChangePlayerLeft = 21;
        public const int DashRight = 22;
        public const int PrototypeActionA = 23;
        public const int PrototypeActionB = 24;
        public const int Zoom = 25;
        public const int ShowFPS = 26;
        public const int CrossUp = 27;
        public const int CrossDown = 28;
        public const int RightStickClick = 29;
        public const int MenuValidate = 32;
        public const int MenuCancel = 33;
        public const int MenuLeft = 34;
        public const int MenuRight = 35;

        public const int CategoryDefault = 0;
        public const int CategoryMenu = 1;

        /// <summary>Seconds a button must be held for GetButtonLongPress (Rewired's input behaviour default).</summary>
        public static float buttonLongPressTime = 1f;
        /// <summary>A release after a press shorter than this counts for GetButtonShortPressUp.</summary>
        public static float buttonShortPressExpiresIn = 1f;
        /// <summary>An axis beyond this value counts as its button pressed.</summary>
        public static float buttonDeadZone = 0.5f;

        static readonly List<InputAction> actions = new List<InputAction>();
        static readonly Dictionary<string, string> aliases = new Dictionary<string, string>();

        static RewiredActionTable()
        {
            Add(MoveHorizontal, "Move Horizontal", InputActionType.Axis, CategoryDefault);
            Add(MoveVertical, "Move Vertical", InputActionType.Axis, CategoryDefault);
            Add(Dash, "Dash", InputActionType.Axis, CategoryDefault);
            Add(VerticalDash, "VerticalDash", InputActionType.Axis, CategoryDefault);
            Add(Attack, "Attack", InputActionType.Button, CategoryDefault);
            Add(HeavyAttack, "Heavy Attack", InputActionType.Button, CategoryDefault);
            Add(Grab, "Grab", InputActionType.Button, CategoryDefault);
            Add(SpecialAttack, "SpecialAttack", InputActionType.Button, CategoryDefault);
            Add(PowerUp, "PowerUp", InputActionType.Button, CategoryDefault);
            Add(PowerUpDoubleInput1, "PowerUp Double Input 1", InputActionType.Button, CategoryDefault);
            Add(PowerUpDoubleInput2, "PowerUp Double Input 2", InputActionType.Button, CategoryDefault);
            Add(DashButton, "DashButton", InputActionType.Button, CategoryDefault);
            Add(Jump, "Jump", InputActionType.Button, CategoryDefault);
            Add(ControlledAction, "Controlled Action", InputActionType.Button, CategoryDefault);
            Add(Circle, "Circle", InputActionType.Button, CategoryDefault);
            Add(ChangePlayer, "Change Player", InputActionType.Button, CategoryDefault);
            Add(Select, "Select", InputActionType.Button, CategoryMenu);
            Add(Start, "Start", InputActionType.Button, CategoryMenu);
            Add(MenuVertical, "Menu Vertical", InputActionType.Axis, CategoryMenu);
            Add(MenuAxis, "MenuAxis", InputActionType.Axis, CategoryMenu);
            Add(L1, "L1", InputActionType.Button, CategoryDefault);
            Add(ChangePlayerLeft, "Change Player Left", InputActionType.Button, CategoryDefault);
            Add(DashRight, "Dash Right", InputActionType.Button, CategoryDefault);
            Add(PrototypeActionA, "Prototype Action A", InputActionType.Button, CategoryDefault);
            Add(PrototypeActionB, "Prototype Action B", InputActionType.Button, CategoryDefault);
            Add(Zoom, "Zoom", InputActionType.Button, CategoryDefault);
            Add(ShowFPS, "ShowFPS", InputActionType.Button, CategoryDefault);
            Add(CrossUp, "CrossUp", InputActionType.Button, CategoryMenu);
            Add(CrossDown, "CrossDown", InputActionType.Button, CategoryMenu);
            Add(RightStickClick, "RightStickClick", InputActionType.Button, CategoryDefault);
            Add(MenuValidate, "MenuValidate", InputActionType.Button, CategoryMenu);
            Add(MenuCancel, "MenuCancel", InputActionType.Button, CategoryMenu);
            Add(MenuLeft, "MenuLeft", InputActionType.Button, CategoryMenu);
            Add(MenuRight, "MenuRight", InputActionType.Button, CategoryMenu);
            // The game spells this action both ways ("SpecialAttack" and "Special Attack").
            aliases["Special Attack"] = "SpecialAttack";
        }

        static void Add(int id, string name, InputActionType type, int categoryId)
        {
            actions.Add(new InputAction(id, name, type, categoryId));
        }

        public static IList<InputAction> Actions
        {
            get { return actions; }
        }

        public static InputAction Get(int id)
        {
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].id == id)
                    return actions[i];
            }
            return null;
        }

        public static InputAction Get(string name)
        {
            if (name == null)
                return null;
            string alias;
            if (aliases.TryGetValue(name, out alias))
                name = alias;
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].name == name)
                    return actions[i];
            }
            return null;
        }

        public static int MaxId
        {
            get
            {
                int max = 0;
                for (int i = 0; i < actions.Count; i++)
                {
                    if (actions[i].id > max)
                        max = actions[i].id;
                }
                return max;
            }
        }
    }
}
