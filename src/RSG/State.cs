namespace RSG
{
    /// <summary>
    /// A state that does not have any Enter, Update, or Exit functionality.
    /// </summary>
    public class State : AbstractState
    {
    }
}
