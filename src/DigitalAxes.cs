/// <summary>
/// Stick axes by their action ids (StoryTextUI reads them as buttons): the left stick moves, the
/// right stick aims the dash.
/// </summary>
public enum DigitalAxes
{
    LeftMainHorizontal = RewiredActions.horizontal,
    LeftMainVertical = RewiredActions.vertical,
    RightMainHorizontal = RewiredActions.dash,
}
