using UnityEngine;
using System.Collections.Generic;

using RalbeVex.Public;

namespace RalbeVex.Private
{
    /// <summary>
    /// Debug script for RalbeVex online. LogHelper is loaded while case Debug mode and store log to memory (Since iOS & Emulator cannot show consoles)
    /// 
    /// Notice: When you want to check ATTENTIONS and check if you have any bug. Be sure SWITCH DEBUGGER BEFORE "GIVE YOUR BUILD TO T.A. / PUBLISH IT". THIS DEBUGGER WILL CAUSE HIGH FRAME LOSE.
    /// </summary>
    public class AY_LogHelper : MonoBehaviour
    {
        private static AY_LogHelper instance;


        #region Debug
        private static bool showDebug = true;
        private static string buttonLabel = "Hide";
        private static string showDebugLabel = "Show";
        private static string hideDebugLabel = "Hide";
        private static List<string> debugLogs = new List<string>();
        /// <summary>
        /// Only the newest 20 logs are kept.
        /// </summary>
        private static int maxLogsCount = 20;

        private Vector2 scrollPosition;
        #endregion

        // Note: Be sure SWITCH DEBUGGER BEFORE "GIVE YOUR BUILD TO T.A. / PUBLISH IT"
        // Warning: Will cause high frame lose when joins your main scene.

        #region Unity Core
        static AY_LogHelper()
        {
            Init();
        }

        #region LogHelper
        public static void AddLog(string debugLog)
        {
            // Remove oldest if count is full
            if (debugLogs.Count >= maxLogsCount)
            {
                // Newest logs are inserted at index 0, so the last index holds the oldest.
                debugLogs.RemoveAt(debugLogs.Count - 1);
            }

            // "hh" is a 12-hour clock with no AM/PM marker.
            debugLog = string.Format("{0}:\n {1}", System.DateTime.Now.ToString("yy-MM-dd hh:mm:ss fff"), debugLog);
            debugLogs.Insert(0, debugLog);

            // Even showDebug false, it will log debug information.
            Debug.Log(debugLog);
        }

        private void OnGUI()
        {
            // Init font size
            GUI.skin.label.fontSize = Screen.width / 50;

            // Each button is 1/5 of the screen wide and 1/15 high. Hide/Show sits at the right
            // edge and Clear sits to its left.
            if (GUI.Button(new Rect(Screen.width - Screen.width / 5 * 1, 0, Screen.width / 5, Screen.height / 15), buttonLabel))
            {
                showDebug = !showDebug;
                // Change name of button
                buttonLabel = showDebug ? hideDebugLabel : showDebugLabel;
            }

            // Clear debug tools
            if (GUI.Button(new Rect(Screen.width - Screen.width / 5 * 2, 0, Screen.width / 5, Screen.height / 15), "Clear"))
            {
                debugLogs.Clear();
            }

            // Details
            if (showDebug)
            {
                // The log panel fills the right half of the screen below the button row.
                GUI.Box(new Rect(Screen.width / 2, Screen.height / 15, Screen.width / 2, Screen.height - Screen.height / 15), string.Empty);

                GUILayout.BeginArea(new Rect(Screen.width / 2, Screen.height / 15, Screen.width / 2, Screen.height - Screen.height / 15));
                scrollPosition = GUILayout.BeginScrollView(scrollPosition);
                for (int i = 0; i < debugLogs.Count; ++i)
                {
                    GUILayout.Label(debugLogs[i]);
                }
                GUILayout.EndScrollView();
                GUILayout.EndArea();
            }
        }

        private void Awake()
        {
            if (instance != null)
            {
                Destroy(this);
                return;
            }

            instance = this;


            DontDestroyOnLoad(this.gameObject);
        }

        private static void Init()
        {
            // Create object to be UnityScript. (MonoBehaviour)
            if (instance == null)
            {
                new GameObject("AY_LogHelper", typeof(AY_LogHelper));
            }
        }
        #endregion
        #endregion
    }
}
