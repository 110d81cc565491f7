/*
 * Small helpers shared by the SDK: platform and store checks, and a per-install id kept in the sys
 * data category. There are also Unix-second time conversions, JSON parsing that turns bad input
 * into null or an empty node, and native dialogs that forward to the Android bridge.
 */
using UnityEngine;
using System;
using SimpleJSON;
using RalbeVex.Private;
using SYVORIX.UIFrame;

namespace RalbeVex.Public
{
    public static class AY_Utils
    {
        private const string KEY_DEVICE_ID = "ay_device_id";
        private static readonly DateTime utcEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #region ============ App & device ============
        public static bool isEditor()
        {
            // Only the macOS and Windows editors count as the editor.
            return Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor;
        }

        /// <summary>
        /// Target market of the build: 1 Apple, 2 Google Play, 3 Amazon.
        /// </summary>
        public static int GetTargetType()
        {
            return RalbeVexSettings.GetTargetType();
        }

        /// <summary>
        /// 1 iOS, 2 Android, 0 others.
        /// </summary>
        public static int GetDeviceType()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return 1;
            }
            return Application.platform == RuntimePlatform.Android ? 2 : 0;
        }

        /// <summary>
        /// Id of this installation, made once and kept.
        /// </summary>
        public static string GetDeviceId()
        {
            string deviceId = AY_Data.GetString("sys", KEY_DEVICE_ID, string.Empty);
            // Made once and saved at once with saveNow, so the id stays the same across runs.
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
                AY_Data.SetString("sys", KEY_DEVICE_ID, deviceId, true);
            }
            return deviceId;
        }

        public static GameObject GetCanvasRoot()
        {
            // The root object of the main view manager's hierarchy.
            return AY_ViewManager.main.transform.root.gameObject;
        }
        #endregion

        #region ============ Time ============
        public static int GetUtcDtSec()
        {
            // Whole seconds since the Unix epoch, truncated toward zero.
            return (int)(DateTime.UtcNow - utcEpoch).TotalSeconds;
        }

        /// <summary>
        /// Utc seconds at the start of today (local day).
        /// </summary>
        public static int GetTodayFirstUtcSec()
        {
            // Local midnight converted to UTC. At UTC+8, today's midnight is 16:00 UTC of the day
            // before, and that instant's seconds are returned.
            return (int)(DateTime.Today.ToUniversalTime() - utcEpoch).TotalSeconds;
        }

        public static DateTime GetReadableTime(int utcSec)
        {
            // Inverse of GetUtcDtSec; the result is a UTC DateTime.
            return utcEpoch.AddSeconds(utcSec);
        }
        #endregion

        #region ============ Json ============
        public static JSONNode GetJsonArray(string text, bool createIfInvalid)
        {
            // Valid JSON of the wrong kind, such as an object here, also counts as invalid.
            JSONArray array = ParseJson(text) as JSONArray;
            if (array == null && createIfInvalid)
            {
                array = new JSONArray();
            }
            return array;
        }

        public static JSONNode GetJsonMap(string text, bool createIfInvalid)
        {
            // Example: "[1,2]" parses to an array, so this returns null, or an empty map when
            // createIfInvalid is set.
            JSONClass map = ParseJson(text) as JSONClass;
            if (map == null && createIfInvalid)
            {
                map = new JSONClass();
            }
            return map;
        }

        private static JSONNode ParseJson(string text)
        {
            try
            {
                return JSONNode.Parse(text);
            }
            catch (FormatException)
            {
                return null;
            }
        }
        #endregion

        #region ============ Native dialog ============
        public static void OpenAlertDialog(string title, string message, string okLabel, Action actionOK = null)
        {
            // Each overload forwards its arguments unchanged to the Android bridge.
            AY_Android.OpenAlertDialog(title, message, okLabel, actionOK);
        }

        public static void OpenAlertDialog(string title, string message, string okLabel, string cancelLabel, Action actionOK, Action actionCancel = null)
        {
            AY_Android.OpenAlertDialog(title, message, okLabel, cancelLabel, actionOK, actionCancel);
        }

        public static void OpenAlertDialog(string title, string message, string positiveLabel, string negativeLabel, string neutralLabel,
            Action actionPositive, Action actionNegative, Action actionNeutral)
        {
            AY_Android.OpenAlertDialog(title, message, positiveLabel, negativeLabel, neutralLabel, actionPositive, actionNegative, actionNeutral);
        }

        /// <summary>
        /// Two-button dialog without bold buttons (iOS style); Android shows the plain dialog.
        /// </summary>
        public static void OpenAlertDialogNoBold(string title, string message, string okLabel, string cancelLabel, Action actionOK, Action actionCancel = null)
        {
            // Same call as the two-button overload, so Android shows its ordinary dialog.
            AY_Android.OpenAlertDialog(title, message, okLabel, cancelLabel, actionOK, actionCancel);
        }
        #endregion
    }
}
