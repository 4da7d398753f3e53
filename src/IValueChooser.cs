/// <summary>
/// A UI selector stepped through its values (by ModifyValueChooserWithStick).
/// </summary>
public interface IValueChooser
{
    void SetNextValue();
    void SetPreviousValue();
}
