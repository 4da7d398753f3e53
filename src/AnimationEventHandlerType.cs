/// <summary>
/// Which animation-event receiver component is looked for.
/// </summary>
public enum AnimationEventHandlerType
{
    AnimationEventsHandler,
    AnimationEventsCatcher,
    LightController,
}
