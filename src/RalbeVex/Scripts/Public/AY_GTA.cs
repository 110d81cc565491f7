/*
 * Builds analytics events and hands each one to AY_GTA_Uploader, together with base parameters of
 * the app and device. Init records a one-time install, an open on start and on each resume, and a
 * close on pause; it also has the uploader write its log list on pause and on quit. Every event
 * passes through TrackEvent(string, JSONNode), which takes the next persistent sequence number,
 * signs the event and adds the fixed fields. The public Trackevent methods map their arguments to
 * v1..vn through Track. The last button and view set by TrackeventSetEventFrom fill in a missing
 * shop source.
 */
using UnityEngine;
using System;
using System.Text;
using SimpleJSON;
using RalbeVex.Private;

namespace RalbeVex.Public
{
    /// <summary>
    /// Analytics events: each one becomes {"e": name, "s": sign, "q": sequence, "cd": utc, "v1".."vn": values}
    /// and goes to AY_GTA_Uploader with the base parameters of app and device.
    /// </summary>
    public static class AY_GTA
    {
        private const string KEY_INSTALLED = "gta_installed";
        private const string KEY_SEQUENCE = "gta_seq";

        /// <summary>
        /// Holds "view|button" from the last TrackeventSetEventFrom call; it is empty until then.
        /// </summary>
        private static string eventFrom = string.Empty;
        /// <summary>
        /// Holds the "items" node given to Init, which is sent with every open event.
        /// </summary>
        private static JSONNode itemInfo = new JSONClass();

        public static class LevelEndStatus
        {
            public const int Successed = 1;
        }

        #region ============ Init ============
        public static void Init(JSONNode itemNode)
        {
            // Stored before any open event is sent, since TrackOpen reads it.
            itemInfo = itemNode["items"];
            // The uploader is set up before the first event below is sent to it.
            AY_GTA_Uploader.Init();

            // The install event goes out only while the persistent flag is 0. The flag is set
            // after the event, so later starts skip it.
            if (AY_Data.GetInt("sys", KEY_INSTALLED, 0) == 0)
            {
                Track("install");
                AY_Data.SetInt("sys", KEY_INSTALLED, 1, true);
            }
            TrackOpen();

            // pauseStatus true means the app is going to the background: a close is sent and the
            // uploader's log list is written. False means the app came back, which counts as a new
            // open.
            AY_Helper.AddOnSystem((bool pauseStatus) =>
            {
                if (pauseStatus)
                {
                    Track("close");
                    AY_GTA_Uploader.WriteGtaLogList();
                }
                else
                {
                    TrackOpen();
                }
            });
            AY_Helper.AddOnQuit(AY_GTA_Uploader.WriteGtaLogList);
        }

        private static void TrackOpen()
        {
            JSONNode eparams = new JSONClass();
            eparams["items"] = itemInfo;
            // Open events carry the item node under "items" as their only value besides the fixed
            // fields.
            TrackEvent("open", eparams);
        }
        #endregion

        #region ============ Base ============
        public static int GetUtcDtSec()
        {
            return AY_Utils.GetUtcDtSec();
        }

        private static JSONNode GetBaseParams()
        {
            JSONNode baseParams = new JSONClass();
            baseParams["aid"] = AY_Data.GetString("appcfg", "aid", string.Empty);
            baseParams["ver"] = AY_Data.GetString("appcfg", "ver", string.Empty);
            baseParams["target"].AsInt = AY_Utils.GetTargetType();
            baseParams["device_type"].AsInt = AY_Utils.GetDeviceType();
            baseParams["device_model"] = SystemInfo.deviceModel;
            // did drops hyphens from the device id, while the signature in TrackEvent uses the id
            // as it is.
            baseParams["did"] = AY_Utils.GetDeviceId().Replace("-", string.Empty);
            return baseParams;
        }

        /// <summary>
        /// Base parameters as base64 JSON (goes into share links).
        /// </summary>
        public static string GetBase64Params()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(GetBaseParams().ToString()));
        }

        /// <summary>
        /// eparams: "event_name" and the event's values.
        /// </summary>
        public static void TrackEvent(JSONNode eparams)
        {
            JSONNode values = new JSONClass();
            // All keys except event_name are copied, so {"event_name":"x","a":1} sends event x
            // with a=1.
            foreach (string key in eparams.Keys)
            {
                if (key != "event_name")
                {
                    values[key] = eparams[key];
                }
            }
            TrackEvent(eparams["event_name"].Value, values);
        }

        private static void Track(string eventName, params object[] values)
        {
            JSONNode eparams = new JSONClass();
            // Values become v1, v2 and so on, in order: Track("lv_start", 3, 8, "ab") sets v1=3,
            // v2=8 and v3="ab".
            for (int i = 0; i < values.Length; ++i)
            {
                object value = values[i];
                // Ints and bools keep their JSON type; anything else is sent as its string, and
                // null as an empty string.
                if (value is int)
                {
                    eparams["v" + (i + 1)] = new JSONData((int)value);
                }
                else if (value is bool)
                {
                    eparams["v" + (i + 1)] = new JSONData((bool)value);
                }
                else
                {
                    eparams["v" + (i + 1)] = new JSONData(value == null ? string.Empty : value.ToString());
                }
            }
            TrackEvent(eventName, eparams);
        }

        private static void TrackEvent(string eventName, JSONNode eparams)
        {
            // The sequence grows by one per event across launches, and the first event gets 1.
            int sequence = AY_Data.GetInt("sys", KEY_SEQUENCE, 0) + 1;
            AY_Data.SetInt("sys", KEY_SEQUENCE, sequence);
            int utcSec = GetUtcDtSec();

            JSONNode rtParams = new JSONClass();
            rtParams["e"] = eventName;
            // The signature is the hex MD5 of deviceId_sequence_utc_event; for example, the fifth
            // event, an open at second 1000, hashes "<id>_5_1000_open".
            rtParams["s"] = AY_File.MD5Encrypt(string.Format("{0}_{1}_{2}_{3}", AY_Utils.GetDeviceId(), sequence, utcSec, eventName));
            rtParams["q"].AsInt = sequence;
            rtParams["cd"].AsInt = utcSec;
            // Event values are copied after the fixed fields, so a value key named e, s, q or cd
            // replaces that field.
            foreach (string key in eparams.Keys)
            {
                rtParams[key] = eparams[key];
            }
            // Base parameters are rebuilt for each event, so a changed appcfg value shows up in
            // the next event.
            AY_GTA_Uploader.UploadEvent(GetBaseParams(), rtParams);
        }
        #endregion

        #region ============ Events ============
        public static void TrackeventSetEventFrom(string btnName, string viewName)
        {
            // The view is stored first: ("buy", "shop") gives "shop|buy".
            eventFrom = string.Format("{0}|{1}", viewName, btnName);
        }

        public static string TrackeventGetEventFrom()
        {
            return eventFrom;
        }

        public static void TrackeventLevelBegin(int levelId, int mapSize, string words)
        {
            Track("lv_start", levelId, mapSize, words);
        }

        public static void TrackeventLevelEnd(int status, int mapSize, int tryCount, int level)
        {
            Track("lv_end", status, mapSize, tryCount, level);
        }

        public static void TrackeventStageUnlock(string stage, string a, string b)
        {
            Track("stage_unlock", stage, a, b);
        }

        public static void TrackeventDailyLevelEnter(int state, string from)
        {
            Track("daily_enter", state, from);
        }

        public static void TrackeventTutorialView(string tutorial, string from)
        {
            Track("tutorial_view", tutorial, from);
        }

        public static void TrackeventStartClick(string btnName)
        {
            Track("start_click", btnName);
        }

        public static void TrackeventSet(string btnName)
        {
            Track("set", btnName);
        }

        public static void TrackeventSetNotificationsOn()
        {
            // Notifications on and off share one event, with v1 set to 1 or 0.
            Track("notifications", 1);
        }

        public static void TrackeventSetNotificationsOff()
        {
            Track("notifications", 0);
        }

        public static void TrackeventShopView(string from)
        {
            // A null source falls back to the last stored view|button pair.
            Track("shop_view", from ?? eventFrom);
        }

        public static void TrackeventShopClick(string btnName)
        {
            Track("shop_click", btnName);
        }

        public static void TrackeventRateStar(int level, int popTime, string btn)
        {
            Track("rate_star", level, popTime, btn);
        }

        public static void TrackeventRateStar2(string viewName, string action)
        {
            Track("rate_star2", viewName, action);
        }

        public static void TrackeventShare(string channel, string message, string extra)
        {
            Track("share", channel, message, extra);
        }

        public static void TrackeventRedeem(string redeemId, int result)
        {
            Track("redeem", redeemId, result);
        }

        public static void TrackeventPuzzleCreate(string puzzleId, int result, string info)
        {
            Track("puzzle_create", puzzleId, result, info);
        }

        public static void TrackeventPuzzleFetch(string puzzleId, int result, string info)
        {
            Track("puzzle_fetch", puzzleId, result, info);
        }

        public static void TrackeventPuzzleEnd(string puzzleId, int result)
        {
            Track("puzzle_end", puzzleId, result);
        }

        public static void TrackeventItemGot(string itemId, int count, int source)
        {
            Track("item_got", itemId, count, source);
        }

        public static void TrackeventItemUse(string itemId, int count, string levelStatus, string itemUseTag)
        {
            Track("item_use", itemId, count, levelStatus, itemUseTag);
        }

        public static void TrackeventIapBegin(string iapKey, string itemInfo, string action, string developerPayload)
        {
            Track("iap_begin", iapKey, itemInfo, action, developerPayload);
        }

        public static void TrackeventIapEnd(string iapKey, string itemInfo, int result, string action, string data, string error, string developerPayload)
        {
            // Sends seven values, from v1 iapKey through v7 developerPayload.
            Track("iap_end", iapKey, itemInfo, result, action, data, error, developerPayload);
        }

        public static void TrackeventIapRestoreBegin()
        {
            // Sends no values, only the fixed fields.
            Track("iap_restore_begin");
        }

        public static void TrackeventIapRestoreDone(string iapKey, bool success, bool delivered, string data)
        {
            Track("iap_restore_done", iapKey, success, delivered, data);
        }

        public static void TrackeventIapRestoreEnd(bool success, string error)
        {
            Track("iap_restore_end", success, error);
        }

        public static void TrackeventIapUpdate()
        {
            Track("iap_update");
        }

        public static void TrackeventAdDebug(string action, string adProvider, string adTag)
        {
            Track("ad_debug", action, adProvider, adTag);
        }

        public static void TrackeventAdjust(string attribution)
        {
            Track("adjust", attribution);
        }

        public static void TrackeventOverflow(int quantity)
        {
            Track("overflow", quantity);
        }
        #endregion
    }
}
