/*
 * Writes SDK messages to the Unity log with the tag in brackets first, so Log("ads", "shown") logs
 * "[ads] shown". Warnings and errors go to the matching Unity log levels in the same form.
 */
using UnityEngine;

namespace RalbeVex.Private
{
    /// <summary>
    /// Log of the SDK, each line with its tag.
    /// </summary>
    public static class AY_DebugForAY
    {
        public static void Log(string tag, object message)
        {
            Debug.Log(string.Format("[{0}] {1}", tag, message));
        }

        /// <summary>
        /// The message is formatted first and then passed through Log, so it gets the same tag
        /// prefix.
        /// </summary>
        public static void LogFormat(string tag, string format, params object[] args)
        {
            Log(tag, string.Format(format, args));
        }

        public static void LogWarning(string tag, object message)
        {
            Debug.LogWarning(string.Format("[{0}] {1}", tag, message));
        }

        public static void LogError(string tag, object message)
        {
            Debug.LogError(string.Format("[{0}] {1}", tag, message));
        }
    }
}
