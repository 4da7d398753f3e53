/// <summary>
/// Action ids of the input configuration, as the input library's editor exports them for
/// [ActionIdProperty(typeof(RewiredActions))]. The ids follow the numbers the code uses bare: axes
/// 0/1 (InputHandler), 12 or 32 joins, 15/21 step to the next/previous character and 33 cancels
/// (PlayerNetSpawner), 20 and 14 held open god mode, where 29 held with 4 or 22 toggles the UI.
/// </summary>
public static class RewiredActions
{
    public const int horizontal = 0;
    public const int vertical = 1;
    public const int dash = 2;
    public const int verticalDash = 3;
    public const int attack = 4;
    public const int heavyAttack = 5;
    public const int grab = 6;
    public const int specialAttack = 7;
    public const int powerUp = 8;
    public const int powerUpDoubleInput1 = 9;
    public const int powerUpDoubleInput2 = 10;
    public const int dashButton = 11;
    public const int jump = 12;
    public const int controlledAction = 13;
    public const int circle = 14;
    public const int changePlayer = 15;
    public const int select = 16;
    public const int start = 17;
    public const int menuVertical = 18;
    public const int menuAxis = 19;
    public const int l1 = 20;
    public const int changePlayerLeft = 21;
    public const int dashRight = 22;
    public const int prototypeActionA = 23;
    public const int prototypeActionB = 24;
    public const int zoom = 25;
    public const int showFPS = 26;
    public const int crossUp = 27;
    public const int crossDown = 28;
    public const int rightStickClick = 29;
    public const int menuValidate = 32;
    public const int menuCancel = 33;
    public const int menuLeft = 34;
    public const int menuRight = 35;
}
