/*
 * Runs a single persistent MonoBehaviour so static code can use coroutines and Unity lifecycle
 * callbacks. The static constructor creates the object, Awake stores it in instance, and the delay
 * and network methods start their coroutines on that instance. Pause, resume, quit and any-key
 * events are passed to handlers registered through the Add methods, which come in ordered,
 * one-shot and long-pause forms. The network methods wrap WWW requests, with an optional timeout
 * for each request, and hand the WWW to a callback at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using RalbeVex.Public;
using System;

namespace RalbeVex.Private
{
    /// <summary>
    /// Proxy for AY scripts.
    /// Used to run delay functions & network functions.
    /// </summary>
    public class AY_Helper : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; any later AY_Helper component destroys itself, so every
        /// coroutine runs on this one.
        /// </summary>
        private static AY_Helper instance = null;

        #region ============ APP LIFECYCLE ============
        /// <summary>
        /// Counts pause callbacks so the very first one can be handled differently.
        /// </summary>
        private static int onSystemCallTime = 0;
        private static DateTime timePause;
        private static DateTime timeResume;
        /// <summary>
        /// Seconds (3 minutes) a pause must last before the following resume reaches onRealSystem.
        /// </summary>
        private const int realPauseTime = 3 * 60;

        // Call on wake up frist time
        private static Action<bool> onSystem = null;
        /// <summary>
        /// Kept sorted by sortingOrder, highest first; entries are dropped when they or their
        /// action are null.
        /// </summary>
        private static List<AY_HelperAction<bool>> onSystemList = new List<AY_HelperAction<bool>>();

        // Call while app pause 3 mins at least (3 mins after app focus)
        private static Action<bool> onRealSystem = null;

        // call on kill app
        private static Action onQuit = null;

        // call on anykey pressed
        private static int currentMaxActionId = 0;
        /// <summary>
        /// Handlers keyed by ids from AddOnAnyKey; each runs once, on the next frame with a key
        /// held, and is then removed.
        /// </summary>
        private static Dictionary<int, Action> onAnyKeyMap = new Dictionary<int, Action>();
        #endregion


        /// <summary>
        /// Runs on first use of the class, so any static call creates the host object.
        /// </summary>
        static AY_Helper()
        {
            Init();
        }

        #region Unity Core
        private static void Init()
        {
            // Create object to be UnityScript. (MonoBehaviour)
            if (instance == null)
            {
                // Adding the component to an active new object runs Awake at once, which sets
                // instance before this returns.
                new GameObject("AY_Helper", typeof(AY_Helper));
            }
        }

        private void Awake()
        {
            if (instance != null)
            {
                // Destroy(this) removes only this duplicate component.
                Destroy(this);
                return;
            }

            instance = this;


            // Keeps the host and its running coroutines alive across scene loads.
            DontDestroyOnLoad(this.gameObject);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // For first time callback from Unity
            onSystemCallTime++;
            // A first callback reporting not-paused is ignored, so start-up is not treated as a
            // resume; a first callback reporting paused is handled normally.
            if (onSystemCallTime == 1 && !pauseStatus)
            {
                return;
            }

            // Walking backwards lets RemoveAt drop dead entries without skipping any, and because
            // the list is sorted descending the lowest sortingOrder runs first: orders 5, 3 and 1
            // run as 1, 3, 5.
            for(int i = onSystemList.Count-1; i>=0; --i)
            {
                if(onSystemList[i] != null && onSystemList[i].action != null)
                {
                    onSystemList[i].action(pauseStatus);
                }
                else
                {
                    onSystemList.RemoveAt(i);
                }
            }

            if (onSystem != null)
            {
                onSystem(pauseStatus);
            }

            // Real app pause & resume
            if (pauseStatus)
            {
                // onRealSystem hears every pause; timePause is kept to measure the next resume.
                timePause = DateTime.UtcNow;

                if (onRealSystem != null)
                {
                    onRealSystem(pauseStatus);
                }
            }
            else
            {
                timeResume = DateTime.UtcNow;

                // Example: after a 200-second pause the check passes and onRealSystem(false) runs,
                // while a 60-second pause reaches only onSystem and onSystemList.
                if ((timeResume - timePause).TotalSeconds >= realPauseTime)
                {
                    if (onRealSystem != null)
                    {
                        onRealSystem(pauseStatus);
                    }
                }
            }
        }

        private void OnApplicationQuit()
        {
            if (onQuit != null)
            {
                onQuit();
            }
        }

        // call on anykey
        private void Update()
        {
            // Iter on anykey event
            if (Input.anyKey && onAnyKeyMap.Count > 0)
            {
                // Keys are copied first because handlers are removed during the loop; entries that
                // a handler adds are not in the copy and wait for a later key press.
                List<int> onAnyKey_keys = new List<int>(onAnyKeyMap.Keys);
                foreach (int id in onAnyKey_keys)
                {
                    if (onAnyKeyMap.ContainsKey(id) && onAnyKeyMap[id] != null)
                    {
                        onAnyKeyMap[id]();
                        onAnyKeyMap.Remove(id); // remove after execute
                    }
                }   
            }
        }
        #endregion




        #region Api
        /// <summary>
        /// Sorts again after each add; List.Sort is not stable, so entries with equal sortingOrder
        /// have no fixed call order.
        /// </summary>
        public static void AddOnSystem(string actionName, Action<bool> action, int sortingOrder)
        {
            if (action != null)
            {
                onSystemList.Add(new AY_HelperAction<bool>(actionName, action, sortingOrder));
                onSystemList.Sort((AY_HelperAction<bool> x, AY_HelperAction<bool> y) =>
                {
                    return y.sortingOrder.CompareTo(x.sortingOrder);
                });
            }
        }

        /// <summary>
        /// Adding the same handler twice makes it run twice, and RemoveOnSystem takes away one
        /// copy.
        /// </summary>
        public static void AddOnSystem(Action<bool> _onSystem)
        {
            if (onSystem == null)
            {
                onSystem = _onSystem;
            }
            else
            {
                onSystem += _onSystem;
            }
        }

        public static void AddOnRealSystem(Action<bool> _onRealSystem)
        {
            onRealSystem += _onRealSystem;
        }

        public static void RemoveOnSystem(Action<bool> _onSystem)
        {
            if (onSystem != null)
            {
                onSystem -= _onSystem;
            }
        }

        public static void AddOnQuit(Action _onQuit)
        {
            if (onQuit == null)
            {
                onQuit = _onQuit;
            }
            else
            {
                onQuit += _onQuit;
            }
        }

        public static void RemoveOnQuit(Action _onQuit)
        {
            if (onQuit != null)
            {
                onQuit -= _onQuit;
            }
        }

        /// <summary>
        /// Ids start at 1 and only grow, so a removed id is not reused; -1 means nothing was
        /// registered.
        /// </summary>
        public static int AddOnAnyKey(Action _onAnyKey)
        {
            if (_onAnyKey != null)
            {
                currentMaxActionId++;

                onAnyKeyMap[currentMaxActionId] = _onAnyKey;
                return currentMaxActionId;
            }
            return -1;
        }

        public static void RemoveOnAnyKey(int actionId)
        {
            if (onAnyKeyMap.ContainsKey(actionId))
            {
                onAnyKeyMap.Remove(actionId);
            }
        }


        /// <summary>
        /// With callback
        /// </summary>
        public static void PerformWithDelayRealtime(float delay, System.Action callback, int iterations = 1)
        {
            // Waits in unscaled time, so it keeps counting while Time.timeScale is 0; iterations
            // of 0 or less repeat forever.
            instance.StartCoroutine(PerformWithDelayRealtimeEnumerator(delay, callback, iterations));
        }

        /// <summary>
        /// With callback
        /// </summary>
        public static void PerformWithDelay(float delay, System.Action callback, int iterations = 1)
        {
            // Scaled-time version: the waits stretch with Time.timeScale and stop while it is 0.
            instance.StartCoroutine(PerformWithDelayEnumerator(delay, callback, iterations));
        }

        /// <summary>
        /// With callback
        /// </summary>
        public static void PerformWithDelayFrame(int delayFrame, System.Action callback)
        {
            // With delayFrame of 0 or less, the callback runs inside this call, because the
            // coroutine reaches it before its first yield.
            instance.StartCoroutine(PerformWithDelayFrameEnumerator(delayFrame, callback));
        }


        /// <summary>
        /// Request 
        /// </summary>
        public static void NetworkHelper(string url, WWWForm wwwForm = null, System.Action<WWW> callback = null)
        {
            // Uses GET when wwwForm is null and POST otherwise; the callback gets the finished WWW
            // and must check its error itself.
            instance.StartCoroutine(NetworkHelperEnumerator(url, wwwForm, callback));
        }

        /// <summary>
        /// Request with timeout
        /// </summary>
        public static void NetworkHelper(string url, int timeout, WWWForm wwwForm, System.Action<WWW> callback)
        {
            // The callback also runs on timeout with an unfinished WWW, which is disposed right
            // after the callback returns, so callers must check isDone and must not keep it.
            instance.StartCoroutine(NetworkHelperEnumerator(url, timeout, wwwForm, callback));
        }

        /// <summary>
        /// Post json string as UTF-8 bytes
        /// </summary>
        public static void NetworkHelper(string url, string jsonStr, System.Action<WWW> callback = null, Dictionary<string, string> headers = null)
        {
            // A null jsonStr sends a GET; headers are used only when a body is sent.
            instance.StartCoroutine(NetworkHelperEnumerator(url, jsonStr, callback, headers));
        }

        /// <summary>
        /// Post json string as UTF-8 bytes with timeout
        /// </summary>
        public static void NetworkHelper(string url, int timeout, string jsonStr, System.Action<WWW> callback = null, Dictionary<string, string> headers = null)
        {
            instance.StartCoroutine(NetworkHelperEnumerator(url, timeout, jsonStr, callback, headers));
        }


        public static AY_Helper GetInstance()
        {
            return instance;
        }

        private static System.Collections.IEnumerator PerformWithDelayRealtimeEnumerator(float delay, System.Action callback, int iterations = 1)
        {
            // Forever
            if (iterations <= 0)
            {
                // This loop has no exit; only destroying the host or stopping the coroutine ends
                // it.
                while(true)
                {
                    yield return new WaitForSecondsRealtime(delay);
                    callback();
                }
            }

            // Countdown
            for (int i = 0; i < iterations; ++i)
            {
                yield return new WaitForSecondsRealtime(delay);
                callback();
            }
        }

        private static System.Collections.IEnumerator PerformWithDelayEnumerator(float delay, System.Action callback, int iterations = 1)
        {
            // Forever
            if (iterations <= 0)
            {
                while (true)
                {
                    yield return new WaitForSeconds(delay);
                    callback();
                }
            }

            // Countdown
            for (int i = 0; i < iterations; ++i)
            {
                yield return new WaitForSeconds(delay);
                callback();
            }
        }

        private static System.Collections.IEnumerator PerformWithDelayFrameEnumerator(int delayFrame, System.Action callback)
        {
            while (delayFrame > 0)
            {
                // Each null yield resumes on the next frame, so delayFrame 3 calls back three
                // frames later.
                yield return null;
                --delayFrame;
            }

            if (callback != null)
            {
                callback();
            }
        }

        private static System.Collections.IEnumerator NetworkHelperEnumerator(string url, WWWForm wwwForm = null, System.Action<WWW> callback = null)
        {
            WWW www = null;
            if (wwwForm == null)
            {
                www = new WWW(url);
            }
            else
            {
                www = new WWW(url, wwwForm);
            }
            // Yielding the WWW resumes once the request ends, whether it succeeded or failed.
            yield return www;

            if (callback != null)
            {
                callback(www);
            }
        }

        private static System.Collections.IEnumerator NetworkHelperEnumerator(string url, int timeout, WWWForm wwwForm, System.Action<WWW> callback)
        {
            WWW www = null;
            if (wwwForm == null)
            {
                www = new WWW(url);
            }
            else
            {
                www = new WWW(url, wwwForm);
            }

            if (timeout > 0)
            {
                // Time.time is scaled game time, so the timeout stretches with Time.timeScale; for
                // example, timeout 10 at scale 0.5 lasts about 20 real seconds.
                float requestTime = Time.time;
                // Timeout
                while (Time.time - requestTime < timeout)
                {
                    if (www.isDone)
                    {
                        break;
                    }

                    // Yielding 0 resumes on the next frame, so isDone is checked once per frame.
                    yield return 0;
                }

                if (callback != null)
                {
                    callback(www);
                }
                if (!www.isDone)
                {
                    www.Dispose();
                }
            }
            else
            {
                yield return www;

                if (callback != null)
                {
                    callback(www);
                }
            }
        }

        private static System.Collections.IEnumerator NetworkHelperEnumerator(string url, string jsonStr, System.Action<WWW> callback = null, Dictionary<string, string> headers = null)
        {
            WWW www = null;
            if (jsonStr == null)
            {
                www = new WWW(url);
            }
            else
            {
                // The body is the UTF-8 bytes of the string, posted unchanged.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);
                if (headers == null)
                {
                    www = new WWW(url, bytes);
                }
                else
                {
                    www = new WWW(url, bytes, headers);
                }
            }
            yield return www;

            if (callback != null)
            {
                callback(www);
            }
        }

        private static System.Collections.IEnumerator NetworkHelperEnumerator(string url, int timeout, string jsonStr, System.Action<WWW> callback = null, Dictionary<string, string> headers = null)
        {
            WWW www = null;
            if (jsonStr == null)
            {
                www = new WWW(url);
            }
            else
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);
                if (headers == null)
                {
                    www = new WWW(url, bytes);
                }
                else
                {
                    www = new WWW(url, bytes, headers);
                }
            }

            if (timeout > 0)
            {
                float requestTime = Time.time;
                // Timeout
                while(Time.time - requestTime < timeout)
                {
                    if(www.isDone)
                    {
                        break;
                    }

                    yield return 0;
                }

                if(callback != null)
                {
                    callback(www);
                }
                if (!www.isDone)
                {
                    www.Dispose();
                }
            }
            else
            {
                yield return www;

                if (callback != null)
                {
                    callback(www);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Pairs an onSystemList handler with its ordering key; AY_Helper stores actionName but never
    /// reads it.
    /// </summary>
    public class AY_HelperAction<T>
    {
        public string actionName;
        public Action<T> action;
        public int sortingOrder;

        public AY_HelperAction(string _actionName, Action<T> _action, int _sortingOrder)
        {
            actionName = _actionName;
            action = _action;
            sortingOrder = _sortingOrder;
        }
    }
}
