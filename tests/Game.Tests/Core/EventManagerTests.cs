/*
 * Checks EventManager's delayed send: a message queued with a 0.1 s delay reaches a registered
 * listener, with the sender as payload, only after that time.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using Xunit;

public class EventManagerTests
{
    [Fact]
    public void DelayedMessageReachesItsListenerAfterItsTime()
    {
        TestWorld.Reset();
        new GameObject("events").AddComponent<EventManager>();
        var received = new List<object>();
        System.Action<object> listener = p => received.Add(p);
        EventManager.AddListener(CustomMessage.EndOfLoading, listener);
        try
        {
            EventManager.SendDelayedMessage("sender", CustomMessage.EndOfLoading, 0.1f);
            // One frame is shorter than the delay; 0.2 s more passes it, and the sender arrives
            // exactly once.
            EngineHost.Step();
            Assert.Empty(received);
            EngineHost.StepSeconds(0.2f);
            Assert.Equal(new object[] { "sender" }, received);
        }
        finally
        {
            EventManager.RemoveListener(CustomMessage.EndOfLoading, listener);
        }
    }
}
