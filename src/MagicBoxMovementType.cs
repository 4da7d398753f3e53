/// <summary>
/// How AnimationEventsHandler moves the magic box.
/// </summary>
public enum MagicBoxMovementType
{
    Translation,
    Forces,
}
