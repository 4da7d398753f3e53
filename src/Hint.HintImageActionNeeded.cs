public partial class Hint
{
    /// <summary>
    /// Action ids of the axis glyphs a hint may show (Hint.actionToShow holds an action id).
    /// </summary>
    public static class HintImageActionNeeded
    {
        public const int Move = RewiredActions.horizontal;
        public const int Aim = RewiredActions.dash;
    }
}
