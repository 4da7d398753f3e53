/// <summary>
/// Pad buttons by their action ids (StoryTextUI advances a dialog on any of them): A validates,
/// B cancels.
/// </summary>
public enum Buttons
{
    A = RewiredActions.menuValidate,
    B = RewiredActions.menuCancel,
    Start = RewiredActions.start,
}
