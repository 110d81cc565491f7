/*
 * Queues analytics events as a JSON array, keeps that queue in a cache file, and posts it in
 * batches to a tracking endpoint. Init reloads the saved queue and starts an endless timer that
 * calls UploadLogList, while UploadEvent appends events and sends install, open, close and
 * mark_test entries at once. The "s" sign of each outgoing event is held in requestBusyList until
 * its response arrives, so one sign is not put into two requests at the same time. Events leave
 * the queue only after a response with no error, and WriteGtaLogList must be called to save the
 * queue after changes. Sending needs base parameters, which only UploadEvent stores.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

using RalbeVex.Public;
using System;

namespace RalbeVex.Private
{
    public class AY_GTA_Uploader
    {
        private const string DEBUG_GTA = "debug_gta";

        /// <summary>
        /// Loaded from the saved "sys" flag in Init and changed by SetDebug; it picks the request
        /// path and turns on the extra logging.
        /// </summary>
        private static bool isDebug = false;

        // Log file
        private static bool logListUpdateFlag = false;
        /// <summary>
        /// Cache file name for the queue; logListUpdateFlag marks the in-memory queue as unsaved so
        /// WriteGtaLogList writes only after a change.
        /// </summary>
        private static string logListFn = "gta_log_list";
        /// <summary>
        /// The queue itself: each child is one event object whose "s" value identifies it for
        /// de-duplication and removal.
        /// </summary>
        private static JSONNode logList = JSONNode.Parse("{}");

        // Network
        private static string requestUrl = string.Empty;
        private static JSONNode baseParams = null;
        private static DateTime lastRequestTime = DateTime.MinValue;
        /// <summary>
        /// Signs of events now in flight; they are added before a request and removed in its
        /// callback whether it succeeds or fails.
        /// </summary>
        private static List<string> requestBusyList = new List<string>();
        /// <summary>
        /// At most this many queued events go into one batch request.
        /// </summary>
        private static int requestPerCount = 100;
        /// <summary>
        /// Default upload interval in seconds, used when appparams has no gta_interval value.
        /// </summary>
        private static int requestPerSecond = 30;
        /// <summary>
        /// Consecutive failed batch uploads; this drives the back-off in UploadLogList and goes
        /// back to zero on success.
        /// </summary>
        private static int requestFailCount = 0;
        /// <summary>
        /// Trimming starts only once the queue is longer than this limit by more than
        /// logListOverflowMaxCount, and it then cuts the queue back to the limit.
        /// </summary>
        private static int logListLimitCount = 300;         // Maximum log
        private static int logListOverflowMaxCount = 50;    // Maximum log overflow per time


        #region Unity Core
        /// <summary>
        /// Must run before uploads: it sets the endpoint, replaces the queue with the saved one,
        /// and schedules UploadLogList every interval seconds forever, because iterations -1 means
        /// repeat.
        /// </summary>
        public static void Init()
        {
            if (AY_Data.GetInt("sys", DEBUG_GTA, 0) > 0)
            {
                isDebug = true;
            }

            InitRequestUrl();

            logList = ReadGtaLogList();
            // The tick length is read once here, so a later gta_interval change alters the
            // back-off check but not how often the timer fires.
            AY_Helper.PerformWithDelay(GetRequestIntervalSec(), UploadLogList, -1);
        }

        /// <summary>
        /// Saves the flag so the next Init starts in the same mode, and rebuilds requestUrl at
        /// once; requests already started keep the URL they were given.
        /// </summary>
        public static void SetDebug(bool debug)
        {
            isDebug = debug;

            // Save debug info to plist
            AY_Data.SetInt("sys", DEBUG_GTA, debug? 1 : 0);

            // Request url
            InitRequestUrl();
        }
        #endregion




        #region Api
        #region ============ Upload events ============
        /// <summary>
        /// Hands baseParams to SetBaseParams before the disabled check, then returns false without
        /// queuing if appparams gta_disabled is non-zero; true means the event was queued.
        /// </summary>
        public static bool UploadEvent(JSONNode baseParams, JSONNode rtParams)
        {
            // Always update lastest basic parameter ( App start term )
            SetBaseParams(baseParams);

            // Check if disabled
            if (AY_Data.GetInt("appparams", "gta_disabled", 0) != 0)
            {
                return false;
            }

            // Add to log list
            AddGtaLogList(rtParams);

            return true;
        }
        #endregion
        #endregion




        #region Private
        #region ============ Log list file read/update/write ============
        /// <summary>
        /// Add new log in log list ( Network request for log list )
        /// </summary>
        /// <param name="rtParams"></param>
        private static void AddGtaLogList(JSONNode rtParams)
        {
            if (rtParams == null)
            {
                return;
            }

            // - Recently parameters ( New + Old )
            // { "e": eventName, "s": eventSign }
            // { "s": "70aal7ac4daa", "q": 0, "e": "lv_start", "cd": 1456815387, "u": 123456 }   
            logList.Add(rtParams);

            // Control logList in a specific size
            int overFlowQuantity = logList.Count - logListLimitCount;
            // Example with a limit of 300: a queue of 350 is kept, because an overflow of 50 is
            // not above 50, while a queue of 351 drops its 51 oldest entries back to 300 and
            // reports 51 through TrackeventOverflow.
            if (overFlowQuantity > logListOverflowMaxCount)
            {
                // Remove old eventLog
                for (int i = 0; i < overFlowQuantity; ++i)
                {
                    // Index 0 is the oldest entry, since events are appended at the end.
                    logList.Remove(0);
                }

                // Track event about event progress overflow
                AY_GTA.TrackeventOverflow(overFlowQuantity);
            }

            // Debug log
            if (isDebug)
            {
                AY_DebugForAY.Log("gta", "AddGtaLogList: " + logList.Count +
                                                "\nAdd log list: " + rtParams);
            }

            // Marks the queue unsaved; it reaches the file only when WriteGtaLogList runs.
            logListUpdateFlag = true;

            // ==== Logic area ====
            if(rtParams["e"] != null)
            {
                string eventName = rtParams["e"].Value;
                // These events also stay in the queue, so if the immediate send fails the batch
                // upload sends them again.
                switch(eventName)
                {
                    // Send first (If is new user)
                    case "install":
                    case "open":
                    case "close":
                        NetworkUploadSystemEvent(rtParams);
                        break;

                    // Change to debug mode and send log first
                    case "mark_test":
                        // mark_test switches to debug only for this send: NetworkUploadEvent reads
                        // requestUrl at once, so the event goes to the debug path, and
                        // SetDebug(false) then restores the normal path and also saves 0 to the
                        // sys flag.
                        if(!isDebug)
                        {
                            SetDebug(true);
                            NetworkUploadSystemEvent(rtParams);
                            SetDebug(false);
                        }
                        else
                        {
                            NetworkUploadSystemEvent(rtParams);
                        }
                        break;
                }
            }
        }
        #endregion


        #region ============ Initialize ============
        /// <summary>
        /// The endpoint host contains the target type and the appcfg aid value; debug mode changes
        /// only the path segment.
        /// </summary>
        private static void InitRequestUrl()
        {
            int targetType = AY_Utils.GetTargetType();
            string tag = AY_Data.GetString("appcfg", "aid", string.Empty);
            if (isDebug)
            {
                requestUrl = string.Format("https://t{0}{1}.tracking.example/t2/", targetType, tag);
            }
            else
            {
                requestUrl = string.Format("https://t{0}{1}.tracking.example/t/", targetType, tag);
            }
        }
        
        /// <summary>
        /// Reads the cache file written by WriteGtaLogList and turns its text into a JSON array
        /// through AY_Utils.GetJsonArray.
        /// </summary>
        private static JSONNode ReadGtaLogList()
        {
            string gtaLogData = AY_File.ReadFromFile(logListFn, Application.temporaryCachePath);
            return AY_Utils.GetJsonArray(gtaLogData, true);
        }

        /// <summary>
        /// Interval in seconds from appparams gta_interval, falling back to requestPerSecond (30).
        /// </summary>
        private static int GetRequestIntervalSec()
        {
            return AY_Data.GetInt("appparams", "gta_interval", requestPerSecond);
        }
        #endregion

        #region ============ Base Params ============
        // Return the copy of baseParams
        private static JSONNode GetBaseParams()
        {
            // Round-trips through text so callers can add events and cd without changing the
            // stored base params; SetBaseParams must have run first.
            return JSONNode.Parse(baseParams.ToString());
        }

        /// <summary>
        /// Any child whose value is empty or the string "0" counts as unset, so {"u":"0"} fails
        /// while an object with no children passes.
        /// </summary>
        private static bool CheckBaseParams(JSONNode baseParams)
        {
            // Verify fields value has been init
            foreach (JSONNode node in baseParams.Childs)
            {
                if (node == null || node.Value == null || node.Value == string.Empty || node.Value == "0") // as NULL
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stays false until a base-param object with every field set arrives.
        /// </summary>
        private static bool baseParamsVerify = false;

        /// <summary>
        /// Keeps replacing the stored copy on each call until one passes CheckBaseParams, then
        /// ignores later values; until then the unverified copy is still used for requests.
        /// </summary>
        private static void SetBaseParams(JSONNode baseParams)
        {
            if (AY_GTA_Uploader.baseParams == null || !baseParamsVerify)
            {
                baseParamsVerify = CheckBaseParams(baseParams);

                // Keep a copy
                AY_GTA_Uploader.baseParams = JSONNode.Parse(baseParams.ToString());
            }
        }
        #endregion

        #region ============ Request ============
        /// <summary>
        /// Runs on each timer tick and sends at most one batch, skipping ticks while the back-off
        /// window is still open.
        /// </summary>
        private static void UploadLogList()
        {
            // Check if log list is empty
            if (logList == null || logList.Count == 0)
            {
                return;
            }


            // Control interval
            DateTime currentTime = DateTime.Now;
            // Back-off example: with a 30 s interval and 2 failures the wait is 30 + 30*2*2 = 150
            // s since the last attempt, and with no failures it is just 30 s.
            int errorTimeoutMultiplier = GetRequestIntervalSec() * 2 * requestFailCount;
            if ((currentTime - lastRequestTime).TotalSeconds < GetRequestIntervalSec() + errorTimeoutMultiplier)
            {
                return;
            }
            // The attempt time is recorded before the request, so the wait counts from sending,
            // not from the response.
            lastRequestTime = currentTime;

            // Network upload
            NetworkUploadLogList();
        }

        /// <summary>
        /// Builds one batch from the oldest queued events, up to requestPerCount of them, leaving
        /// out any sign already in flight.
        /// </summary>
        private static void NetworkUploadLogList()
        {
            List<string> requestSendListMd5 = new List<string>();

            // Translate params
            JSONNode eventParams = JSONNode.Parse("[]");
            int setCount = 0;
            // Entries skipped as busy don't count toward the limit, so the scan goes on past them.
            foreach (JSONNode node in logList.Childs)
            {
                // Max limit
                if (setCount >= requestPerCount)
                {
                    break;
                }

                string sendSign = node["s"].Value;

                // Check if repeatedly request
                if (!requestBusyList.Contains(sendSign))
                {
                    requestBusyList.Add(sendSign);
                    requestSendListMd5.Add(node["s"].Value);
                    eventParams.Add(node);
                    ++setCount;
                }
            }

            // Network upload
            if (eventParams.Count > 0)
            {
                // The callback captures requestSendListMd5, so only this batch's signs are removed
                // or released when its response comes back.
                NetworkUploadEvent(eventParams,
                    delegate (WWW www) {

                        if (isDebug)
                        {
                            AY_DebugForAY.Log("gta", "AY_GTA RESPONSE: \n" + www.text);
                        }

                    if (string.IsNullOrEmpty(www.error))
                    {
                        if (isDebug)
                        {
                            AY_DebugForAY.Log("gta", "AY_GTA RESPONSE OK");
                        }
                        // Success drops the sent events from the queue and frees their signs;
                        // failure only frees the signs, so the next batch sends them again.
                        RmvGtaLogList(requestSendListMd5);
                        RmvGtaBusyList(requestSendListMd5);
                        requestFailCount = 0;
                    }
                    else
                    {
                        if (isDebug)
                        {
                            AY_DebugForAY.Log("gta", "AY_GTA RESPONSE ERR: " + www.error);
                        }
                        RmvGtaBusyList(requestSendListMd5);
                        // Each failure widens the wait in UploadLogList, and the next success
                        // resets it.
                        requestFailCount++;
                    }
                }
                );
            }
        }


        /// <summary>
        /// With callback
        /// Special function for some system event. (Ex: update, launching)
        /// These events are sent at once instead of waiting for the next batch upload.
        /// On a correct response the event is removed from the log list, otherwise it stays there for the batch upload.
        /// </summary>
        private static void NetworkUploadSystemEvent(JSONNode rtParams)
        {
            JSONNode eventParams = JSONNode.Parse("[]");
            eventParams.Add(rtParams);
            // If this sign is already in flight nothing is sent, and the event waits in the queue
            // for the batch upload.
            string md5 = rtParams["s"].Value;

            // Check if repeatedly request
            if (!requestBusyList.Contains(md5))
            {
                requestBusyList.Add(md5);

                // Network upload
                NetworkUploadEvent(eventParams,
                delegate (WWW www)
                {
                    if (isDebug)
                    {
                        AY_DebugForAY.Log("gta", "RESPONSE: \n" + www.text);
                    }

                    if (string.IsNullOrEmpty(www.error))
                    {
                        if (isDebug)
                        {
                            AY_DebugForAY.Log("gta", "RESPONSE OK");
                        }
                        // Update log list
                        RmvGtaLogList(md5);
                        // Unlike the batch path, this result leaves requestFailCount unchanged.
                        RmvGtaBusyList(md5);
                    }
                    else
                    {
                        if (isDebug)
                        {
                            AY_DebugForAY.Log("gta", "RESPONSE ERR: " + www.error);
                        }
                        RmvGtaBusyList(md5);
                    }

                }
                );
            }
        }


        /// <summary>
        /// Network upload to GTA server
        /// </summary>
        /// <param name="eventParams"></param>
        /// <param name="networkListener"></param>
        private static void NetworkUploadEvent(JSONNode eventParams, Action<WWW> networkListener = null)
        {
            // Each request body is a copy of the base params, with events set to the given array
            // and cd set to the current UTC seconds from AY_GTA.GetUtcDtSec.
            JSONNode jsonParams = GetBaseParams();
            jsonParams["events"] = eventParams;
            jsonParams["cd"].AsInt = AY_GTA.GetUtcDtSec();


            WWWForm wwwForm = new WWWForm();
            // The whole object is sent as one form field named data.
            wwwForm.AddField("data", jsonParams.ToString());

            // Debug log
            if (isDebug)
            {
                AY_DebugForAY.Log("gta", "network_upload_event\n" + jsonParams.ToString());
            }

            // Request network
            AY_Helper.NetworkHelper(requestUrl, wwwForm, networkListener);
        }
        #endregion

        #region ============ Remove log list & network app list (On finish) ============
        /// <summary>
        /// Removes only the first entry with this sign; other entries with the same sign stay
        /// queued.
        /// </summary>
        private static void RmvGtaLogList(string sign)
        {
            for (int i = 0; i < logList.Count; ++i)
            {
                JSONNode node = logList[i];
                if (sign == node["s"].Value)
                {
                    logList.Remove(i);
                    break;
                }
            }

            // Update
            logListUpdateFlag = true;
        }

        /// <summary>
        /// Does one removal per sign, like the single-sign version, and marks the queue unsaved
        /// even when nothing matched.
        /// </summary>
        private static void RmvGtaLogList(List<string> signs)
        {
            foreach(string sign in signs)
            {
                for (int i = 0; i < logList.Count; ++i)
                {
                    JSONNode node = logList[i];
                    if (sign == node["s"].Value)
                    {
                        logList.Remove(i);
                        break;
                    }
                }
            }

            // Update
            logListUpdateFlag = true;
        }

        private static void RmvGtaBusyList(string sign)
        {
            requestBusyList.Remove(sign);
        }

        private static void RmvGtaBusyList(List<string> signs)
        {
            foreach(string sign in signs)
            {
                requestBusyList.Remove(sign);
            }
        }

        #endregion

        /// <summary>
        /// Writes the whole queue to the cache file only if it changed since the last write;
        /// nothing in this class calls it, so the caller decides when.
        /// </summary>
        public static void WriteGtaLogList()
        {
            if(logListUpdateFlag)
            {
                AY_File.WriteToFile(logListFn, Application.temporaryCachePath, logList.ToString(), false);
                logListUpdateFlag = false;
            }
        }
        #endregion
    }
}
