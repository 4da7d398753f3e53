using System;
using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>
    /// The project's logging wrapper: every call goes on to UnityEngine.Debug, so one place decides
    /// how the game logs.
    /// </summary>
    public static class MagicDebug
    {
        public static void DebugLog(object message, UnityEngine.Object context = null)
        {
            Debug.Log(message, context);
        }

        public static void DebugLogWarning(object message, UnityEngine.Object context = null)
        {
            Debug.LogWarning(message, context);
        }

        public static void DebugLogError(object message, UnityEngine.Object context = null)
        {
            Debug.LogError(message, context);
        }

        public static void DebugLogFormat(string format, params object[] args)
        {
            Debug.LogFormat(format, args);
        }

        public static void DebugLogException(Exception exception)
        {
            Debug.LogException(exception);
        }

        public static void DebugLogAssertion(object message)
        {
            Debug.LogAssertion(message);
        }

        /// <summary>
        /// Unlike Debug.Assert, the condition names the fault: the message is logged when it is
        /// true (callers pass e.g. "handler == null").
        /// </summary>
        public static void Assert(bool condition, object message)
        {
            if (condition)
            {
                Debug.LogAssertion(message);
            }
        }

        public static void QuitGame()
        {
            Debug.Log("Quit game");
            Application.Quit();
        }
    }
}
