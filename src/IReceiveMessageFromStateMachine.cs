using System;

/// <summary>
/// A component that is handed the messages of a state machine, as its states are.
/// </summary>
public interface IReceiveMessageFromStateMachine
{
    void ReceiveMessage(Enum enumValue, object value = null);
}
