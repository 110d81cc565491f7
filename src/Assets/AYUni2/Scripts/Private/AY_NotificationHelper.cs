/*
 * Provides a persistent object that receives the iOS notification-permission result and passes it
 * once to a registered listener. The static constructor creates the object named unityReceiver,
 * SetListener stores a callback, and OnRegisterUserNotificationSettings parses the incoming
 * string, calls the callback and then clears it.
 */
using UnityEngine;

using RalbeVex.Public;
using System;

namespace RalbeVex.Private
{
    /// <summary>
    /// Only handle cross communication with iOS.
    /// </summary>
    public class AY_NotificationHelper : MonoBehaviour
    {
        private static AY_NotificationHelper instance;
        public static string unityReceiver = "AY_NotificationHelper";
        private static Action<int> notificationListener = null;

        #region Unity Core
        /// <summary>
        ///       ====  IMPORTANT!!!!! ====
        /// Create AY_NotificationHelper object
        /// </summary>
        static AY_NotificationHelper()
        {
            if (instance == null)
            {
                // The object's name must match unityReceiver so that messages sent to it by name
                // arrive.
                instance = new GameObject(unityReceiver, typeof(AY_NotificationHelper)).GetComponent<AY_NotificationHelper>();
                DontDestroyOnLoad(instance.gameObject);
            }
        }
        #endregion




        #region API
        public static void SetListener(Action<int> listener)
        {
            // Replaces any earlier listener, so only the latest one is called.
            notificationListener = listener;
        }
        #endregion




        #region Private
        /// <summary>
        /// Receiver. Only setters
        /// </summary>
        /// <param name="notificationSetting">
        /// Currently only return integer
        /// </param>
        private void OnRegisterUserNotificationSettings(string notificationSetting)
        {
            AY_DebugForAY.Log(AY_CONST.NOTIFY_DEBUG_TAG, "AY_NotificationHelper OnRegisterUserNotificationSettings: settings: " + notificationSetting);

            if (notificationListener != null)
            {
                int intNotificationSetting = 0;
                // Text that is not an integer gives 0, because the result of TryParse is ignored.
                int.TryParse(notificationSetting, out intNotificationSetting);

                notificationListener(intNotificationSetting);
                // Cleared after one call, so each new result needs another SetListener.
                notificationListener = null;
            }
        }
        #endregion
    }
}
