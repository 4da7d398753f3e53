/// <summary>
/// How an input must be pressed for InputHandler.IsInputConditionRespected.
/// </summary>
public enum InputBehaviorType
{
    Down,
    Hold,
    Release,
    LongPress,
    ShortPress,
}
