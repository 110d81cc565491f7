/*
 * Keeps one callback per action id in a static table until the matching result arrives. AddAction
 * creates the receiver object on first use. Awake keeps only the first instance, across scene
 * loads. OnDialogAction runs the callback for the id named in the result and removes it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace RalbeVex.Private
{
    /// <summary>
    /// Receives the results of native alert dialogs: the device calls OnDialogAction("actionId,status")
    /// on the object named unityReceiver (status 0 cancel, 1 ok, 2 neutral).
    /// </summary>
    public class AY_DialogHelper : MonoBehaviour
    {
        public static string unityReceiver = "AY_DialogHelper";
        private static AY_DialogHelper instance;
        /// <summary>
        /// Static, so callbacks outlive the receiver object; a second AddAction with the same id
        /// replaces the earlier callback.
        /// </summary>
        private static Dictionary<string, Action<int>> actionsDic = new Dictionary<string, Action<int>>();

        public static void AddAction(string actionId, Action<int> action)
        {
            if (instance == null)
            {
                // Awake runs while the component is added, so instance is set before AddAction
                // goes on.
                new GameObject(unityReceiver, typeof(AY_DialogHelper));
            }
            actionsDic[actionId] = action;
        }

        private void Awake()
        {
            if (instance != null)
            {
                // Destroys only the duplicate component; its GameObject stays.
                Destroy(this);
            }
            else
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        private void OnDialogAction(string result)
        {
            AY_DebugForAY.Log("dialog", "AY_DialogHelper OnDialogAction: " + result);
            string[] parts = result.Split(',');
            int status;
            Action<int> action;
            // A result like "rate,1" runs the callback registered as "rate" with status 1;
            // malformed results and unknown ids are ignored. The entry is removed before the call,
            // so each callback fires at most once and may register a new one for the same id.
            if (parts.Length == 2 && int.TryParse(parts[1], out status) && actionsDic.TryGetValue(parts[0], out action))
            {
                actionsDic.Remove(parts[0]);
                if (action != null)
                {
                    action(status);
                }
            }
        }
    }
}
