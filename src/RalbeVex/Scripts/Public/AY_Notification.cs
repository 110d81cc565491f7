/*
 * Schedules local notifications through the Android Java class
 * com.unity.notification.UnityNotification and keeps every added notification in a static
 * dictionary keyed by id. The add methods store the data first and schedule it only while the
 * enable flag is on. SetEnableInternal saves the flag in the "sys" AY_Data record and then either
 * reschedules every stored entry or cancels them all, so stored entries survive the flag being
 * turned off and on. Init must run first: it loads the flag, clears delivered notifications and
 * hooks pause and resume. Scheduling, cancelling and clearing go through
 * NotificationClassCallStatic, which creates the Java class on first use and skips the call in the
 * Windows and macOS editors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using RalbeVex.Private;



namespace RalbeVex.Public
{
    public class AY_Notification
    {
        /// <summary>
        /// Also used as the busy tag and as the tag passed to AY_AdsUtils.ResumeGame in
        /// RegisterLocal.
        /// </summary>
        public const string logTag = "notify";

        private const string NOTIFICATION_SOURCE = "notification_source";
        private const string KEY_NOTIFICATION_ENABLE = "notification_enable";
        /// <summary>
        /// Greater than 0 means on. Starts at 1 until Init replaces it with the saved value, whose
        /// default comes from AY_BaseGameApp.GetNotificationEnabled().
        /// </summary>
        private static int notificationEnable = 1;
        /// <summary>
        /// Everything added and not removed, keyed by id; adding an existing id replaces the
        /// earlier entry, and SetEnableInternal reschedules from these entries.
        /// </summary>
        private static Dictionary<int, AY_NotificationData> notificationDatas = new Dictionary<int, AY_NotificationData>();

        /// <summary>
        /// Read-only snapshot of one notification. The first constructor turns null Android and iOS
        /// strings into empty strings. The second does this only for the Android strings and keeps
        /// the iOS title, subtitle, message and attachment path as given. generateDate records the
        /// local creation time.
        /// </summary>
        private class AY_NotificationData
        {
            public AY_NotificationData(string mAndroidTitle, string mAndroidMessage, string mAndroidTicker, string miOSMessage,
                int mId, int mAfterDays, int mHour, int mMinute, bool mIsRepeat, string mNotificationSource)
            {
                notificationId = mId;
                androidTitle = mAndroidTitle == null ? string.Empty : mAndroidTitle;
                androidMessage = mAndroidMessage == null ? string.Empty : mAndroidMessage;
                androidTicker = mAndroidTicker == null ? string.Empty : mAndroidTicker;
                iosMessage = miOSMessage == null ? string.Empty : miOSMessage;
                afterDays = mAfterDays;
                hour = mHour;
                minute = mMinute;
                isRepeat = mIsRepeat;
                notificationSource = mNotificationSource;
                generateDate = DateTime.Now;
            }
            public AY_NotificationData(string mAndroidTitle, string mAndroidMessage, string mAndroidTicker, 
                string miOSTitle, string miOSSubTitle, string miOSMessage, string mAttachmentPath,
                int mId, int mAfterDays, int mHour, int mMinute, bool mIsRepeat, string mNotificationSource)
            {
                notificationId = mId;
                androidTitle = mAndroidTitle == null ? string.Empty : mAndroidTitle;
                androidMessage = mAndroidMessage == null ? string.Empty : mAndroidMessage;
                androidTicker = mAndroidTicker == null ? string.Empty : mAndroidTicker;
                iosTitle = miOSTitle;
                iosSubTitle = miOSSubTitle;
                iosMessage = miOSMessage;
                attachmentPath = mAttachmentPath;
                afterDays = mAfterDays;
                hour = mHour;
                minute = mMinute;
                isRepeat = mIsRepeat;
                notificationSource = mNotificationSource;
                generateDate = DateTime.Now;
            }
            public int notificationId {get; private set; }
            public string androidTitle {get; private set; }
            public string androidMessage {get; private set; }
            public string androidTicker {get; private set; }
            public string iosTitle {get; private set; }
            public string iosSubTitle {get; private set; }
            public string iosMessage {get; private set; }
            public string attachmentPath {get; private set; }
            public int afterDays {get; private set; }
            public int hour {get; private set; }
            public int minute {get; private set; }
            public bool isRepeat {get; private set; }
            public string notificationSource {get; private set; }
            public DateTime generateDate {get; private set; }
        }

        #region public api

        public static void Init()
        {
            // The saved value wins; the game default applies only when "sys" has no
            // notification_enable entry yet.
            notificationEnable = AY_Data.GetInt("sys", KEY_NOTIFICATION_ENABLE,
                AY_BaseGameApp.GetNotificationEnabled() ? 1 : 0);

            // On pause, the current activity clears its stored notification source; on resume,
            // delivered notifications are cleared again.
            Action<bool> OnAppPause = (bool isPause) =>
            {
                if (isPause)
                {
                    AY_Android.GetCurrentActivity().CallStatic("ClearNotificationSource");
                }
                else
                {
                    CleanAllNotifications();
                }
            };

            // Clears notifications delivered before launch, before the pause handler is
            // registered.
            CleanAllNotifications();
            AY_Helper.AddOnSystem(OnAppPause);
        }

        public static int GetEnable()
        {
            return notificationEnable;
        }

        /// <summary>
        /// IsRegisterLocalRequestShown always returns 1, so the enable branch depends on
        /// IsLocalRegistered alone. When system notifications are off, a dialog appears: OK opens
        /// the settings and turns the flag on whatever the user then chooses, and Cancel reports
        /// the unchanged flag. When disabling, the callback receives isEnable as passed rather than
        /// the stored flag.
        /// </summary>
        public static void SetEnable(int isEnable, Action<int> callback = null)
        {
            if (isEnable > 0)
            {
                if (IsRegisterLocalRequestShown() > 0 && IsLocalRegistered() <= 0)
                {
                    AY_Utils.OpenAlertDialogNoBold(AY_LocalizationForAY.GetText("notify_open_settings_title", string.Empty),
                        AY_LocalizationForAY.GetText("notify_open_settings_msg", string.Empty),
                        AY_LocalizationForAY.GetText("notify_open_settings_ok", string.Empty),
                        AY_LocalizationForAY.GetText("notify_open_settings_cancel", string.Empty),
                        () =>
                        {
                            OpenNotificationSettings();
                            SetEnableInternal(isEnable);
                            if (callback != null)
                            {
                                callback(notificationEnable);
                            }
                            AY_GTA.TrackeventSetNotificationsOn();
                        },
                        () =>
                        {
                            if (callback != null)
                            {
                                callback(notificationEnable);
                            }
                        }
                    );
                }
                else
                {
                    SetEnableInternal(isEnable);
                    if (callback != null)
                    {
                        callback(notificationEnable);
                    }

                    AY_GTA.TrackeventSetNotificationsOn();
                }
            }
            else
            {
                SetEnableInternal(isEnable);
                if (callback != null)
                {
                    callback(isEnable);
                }

                AY_GTA.TrackeventSetNotificationsOff();
            }
        }

        public static void SetEnableInternal(int isEnable)
        {
            // Returns early when the old and new values agree on on or off, that is both above 0
            // or both 0 or less. Example: with the flag at 1, passing 2 returns early and the
            // stored value stays 1.
            if (notificationEnable > 0 && isEnable > 0 || notificationEnable <= 0 && isEnable <= 0)
            {
                return;
            }

            notificationEnable = isEnable;
            AY_Data.SetInt("sys", KEY_NOTIFICATION_ENABLE, notificationEnable);

            // Turning on reschedules every stored entry from its Android fields and timing.
            // Turning off cancels each pending entry and then clears delivered ones, but keeps the
            // dictionary so a later enable can restore them.
            if (notificationEnable > 0)
            {
                foreach (int id in notificationDatas.Keys)
                {
                    AY_NotificationData adn = notificationDatas[id];
                    SendNotification(adn.androidTitle, adn.androidMessage, adn.androidTicker, id, adn.afterDays, adn.hour, adn.minute, adn.isRepeat,
                        adn.notificationSource);
                }
            }
            else
            {
                foreach (int id in notificationDatas.Keys)
                {
                    CancelNotification(id);
                }

                CleanAllNotifications();
            }
        }

        /// <summary>
        /// The data is stored even while the flag is off, so SetEnableInternal(1) schedules it
        /// later.
        /// </summary>
        public static void AddNotification(string androidTitle, string androidMessage, string androidTicker, string iosMessage,
            int id, int afterDays, int hour, int minute, bool isRepeat, string notificationSource = "")
        {
            AY_DebugForAY.LogFormat(AY_Notification.logTag, "AddNotification: id:{0} afterDays:{1} hour:{2} minute:{3} isRepeat:{4}",
                    id, afterDays, hour, minute, isRepeat.ToString());
            AY_NotificationData data = new AY_NotificationData(androidTitle, androidMessage, androidTicker,
                        iosMessage, id, afterDays, hour, minute, isRepeat, notificationSource);
            notificationDatas[id] = data;
            if (notificationEnable > 0)
            {
                SendNotification(androidTitle, androidMessage, androidTicker, id, afterDays, hour, minute, isRepeat, notificationSource);
            }
        }

        /// <summary>
        /// The PNG file name depends only on id, so adding the same id again overwrites the earlier
        /// image.
        /// </summary>
        public static void AddNotificationWithTexture(string androidTitle, string androidMessage, string androidTicker,
            string iosTitle, string iosSubTitle, string iosMessage, Texture2D texture,
            int id, int afterDays, int hour, int minute, bool isRepeat, string notificationSource = "")
        {
            string imagePath = SaveImage(texture, id);
            AddNotificationWithImage(androidTitle, androidMessage, androidTicker, iosTitle, iosSubTitle, iosMessage,
                imagePath, id, afterDays, hour, minute, isRepeat, notificationSource);
        }

        public static void AddNotificationWithImageName(string androidTitle, string androidMessage, string androidTicker,
            string iosTitle, string iosSubTitle, string iosMessage, string imageName,
            int id, int afterDays, int hour, int minute, bool isRepeat, string notificationSource = "")
        {
            // Builds a path under streamingAssets RalbeVex/UnityNotification without checking that
            // the file exists.
            string imagePath = Path.Combine(Application.streamingAssetsPath, string.Format("RalbeVex/UnityNotification/{0}", imageName));
            AddNotificationWithImage(androidTitle, androidMessage, androidTicker, iosTitle, iosSubTitle, iosMessage, 
                imagePath, id, afterDays, hour, minute, isRepeat, notificationSource);
        }

        /// <summary>
        /// Stores the iOS fields and image path with the entry, but only the Android strings and
        /// timing are passed to SendNotification.
        /// </summary>
        static private void AddNotificationWithImage(string androidTitle, string androidMessage, string androidTicker,
            string iosTitle, string iosSubTitle, string iosMessage, string imagePath,
            int id, int afterDays, int hour, int minute, bool isRepeat, string notificationSource = "")
        {
            AY_DebugForAY.LogFormat(AY_Notification.logTag, "AddNotificationWithImage: id:{0} afterDays:{1} hour:{2} minute:{3} isRepeat:{4}",
                    id, afterDays, hour, minute, isRepeat.ToString());
            AY_NotificationData data = new AY_NotificationData(androidTitle, androidMessage, androidTicker,
                iosTitle, iosSubTitle, iosMessage, imagePath, id, afterDays, hour, minute, isRepeat, notificationSource);
            notificationDatas[id] = data;
            if (notificationEnable > 0)
            {
                SendNotification(androidTitle, androidMessage, androidTicker, id, afterDays, hour, minute, isRepeat, notificationSource);
            }
        }

        /// <summary>
        /// For each stored id, cancels the pending notification and clears the delivered one; the
        /// dictionary is emptied after the loop because removing entries during the foreach would
        /// throw.
        /// </summary>
        public static void RemoveAllNotifications()
        {
            foreach (int id in notificationDatas.Keys)
            {
                CancelNotification(id);
                CleanNotification(id);
            }
            notificationDatas.Clear();
        }

        /// <summary>
        /// An id that was never added, or was already removed, makes no native call at all.
        /// </summary>
        public static void RemoveNotification(int id)
        {
            if (notificationDatas.ContainsKey(id))
            {
                notificationDatas.Remove(id);
                CancelNotification(id);
                CleanNotification(id);
            }
        }

        public static void MarkRegisterLocalRequestShown()
        {
        }

        public static int IsRegisterLocalRequestShown()
        {
            return 1;
        }

        /// <summary>
        /// return 1: local registered, others: not registered
        /// </summary>
        public static int IsLocalRegistered()
        {
            return AreNotificationsEnabled() ? 1 : 0;
        }

        /// <summary>
        /// Maps a tag to whether it is busy; IsBusying is true while any tag is marked true, and
        /// SetBusyingTag ignores null or empty tags.
        /// </summary>
        private static Dictionary<string, bool> notifyBusyingTags = new Dictionary<string, bool>();

        static void SetBusyingTag(string tag, bool isBusying){
            if(!String.IsNullOrEmpty(tag)){
                notifyBusyingTags[tag] = isBusying;
            }
        }

        public static bool IsBusying(){
            return notifyBusyingTags.ContainsValue(true);
        }

        public static void RegisterLocal(Action<int> callback = null)
        {
            Action<int> registerComplete = (int currentUserNotificationSettings) =>
            {
                AY_AdsUtils.ResumeGame(logTag);
                SetBusyingTag(logTag, false);
                //refresh local notification data if isEnable.
                if (currentUserNotificationSettings > 0)
                {
                    SetEnableInternal(1);
                }

                if (callback != null)
                {
                    callback(currentUserNotificationSettings);
                }
            };

            // The callback receives 1 straight away, without any native call.
            if (callback != null)
            {
                callback(1);
            }
        }

        public static void OpenNotificationSettings()
        {
            _OpenNotificationSettings();
        }

        public static string GetOpenSource()
        {
            // Reads the source stored on the current activity; Init's pause handler clears it
            // through ClearNotificationSource.
            return AY_Android.GetCurrentActivity().CallStatic<string>("GetNotificationSource");
        }
        #endregion

        private static string unityNotificationClassName = "com.unity.notification.UnityNotification";
        /// <summary>
        /// Created on first use by AreNotificationsEnabled or NotificationClassCallStatic and
        /// shared by both afterwards; it stays null in the editors.
        /// </summary>
        private static AndroidJavaClass unityNotificationClass = null;

        private static string SaveImage(Texture2D texture, int notificationId)
        {
            // Creates the notification directory under internal storage when needed, then writes
            // or overwrites the PNG named by the notification id.
            string imagePath = Path.Combine(AY_File.GetInternalStoragePath(), string.Format("notification/notification_image_{0}.png", notificationId));
            string outputDir = Path.GetDirectoryName(imagePath);
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }

            byte[] imageBytes = texture.EncodeToPNG();
            File.WriteAllBytes(imagePath, imageBytes);
            return imagePath;
        }

        private static void SendNotification(string title, string message, string ticker, int id,
            int afterDays, int hour, int minute, bool isRepeat, string notificationSource = "")
        {
            // A repeating notification sends a repeat time of -1 and a one-shot sends 0; both
            // values reach the Java SetNotification unchanged.
            if (isRepeat)
            {
                SetNotification(id, afterDays, hour, minute, -1, title, message, ticker, notificationSource);
            }
            else
            {
                SetNotification(id, afterDays, hour, minute, 0, title, message, ticker, notificationSource);
            }
        }

        private static void SetNotification(int id, int afterDays, int hour, int minute, long repeateTime,
            string title, string message, string ticker, string notificationSource)
        {
            AY_DebugForAY.LogFormat(logTag, "SetNotificationAndorid: id:{0} afterDays:{1} hour:{2} minute:{3} repeateTime:{4}",
                id, afterDays, hour, minute, repeateTime);
            // The Java side receives the arguments positionally: id, afterDays, hour, minute,
            // repeateTime as a long, title, message, ticker, source.
            NotificationClassCallStatic("SetNotification", id, afterDays, hour, minute, repeateTime, title, message, ticker, notificationSource);
        }

        private static void CancelNotification(int id)
        {
            AY_DebugForAY.LogFormat(logTag, "CancelNotificationAndorid: id:{0}", id);
            NotificationClassCallStatic("CancelNotification", id);
        }

        private static void CleanNotification(int id)
        {
            AY_DebugForAY.LogFormat(logTag, "CleanNotificationAndorid: id:{0}", id);
            NotificationClassCallStatic("CleanNotification", id);
        }

        private static void CleanAllNotifications()
        {
            AY_DebugForAY.LogFormat(logTag, "CleanAllNotificationsAndorid");
            NotificationClassCallStatic("CleanAllNotifications");
        }

        private static bool AreNotificationsEnabled()
        {
            // Starts as true, so the editors, where the class is never created, always report
            // notifications as enabled.
            bool areEnabled = true;
            if (unityNotificationClass == null)
            {
                if (Application.platform != RuntimePlatform.WindowsEditor &&
                    Application.platform != RuntimePlatform.OSXEditor)
                {
                    unityNotificationClass = new AndroidJavaClass(unityNotificationClassName);
                }
            }

            if (unityNotificationClass != null)
            {
                areEnabled = unityNotificationClass.CallStatic<bool>("AreNotificationsEnabled");
            }
            return areEnabled;
        }

        private static void _OpenSettings()
        {
            NotificationClassCallStatic("OpenSettings");
        }

        private static void _OpenNotificationSettings()
        {
            NotificationClassCallStatic("OpenNotificationSettings");
        }

        private static void NotificationClassCallStatic(string methodName, params object[] args)
        {
            // In the editors the class stays null, so every call logs the message again and makes
            // no native call.
            if (unityNotificationClass == null)
            {
                if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
                {
                    unityNotificationClass = new AndroidJavaClass(unityNotificationClassName);
                }
                else
                {
                    Debug.Log("SetNotification would not show a notification in editor");
                }
            }
            if (unityNotificationClass != null)
            {
                unityNotificationClass.CallStatic(methodName, args);
            }
        }
    }
}
