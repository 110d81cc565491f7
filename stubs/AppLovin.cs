// Stand-in for the AppLovin Unity plugin: "loads" and "shows" ads and raises the plugin's events to the listener object.
using System.Collections.Generic;
using UnityEngine;

public static class AppLovin
{
    // every ad shown ("interstitial" / "rewarded"), for the host and tests
    public static readonly List<string> ShownAds = new List<string>();
    // the ad on screen now, or null; the user closes it after AdSeconds
    public static string Showing { get; private set; }
    public static float AdSeconds = 2f;

    static string sdkKey;
    static bool initialized;
    static string listenerName;
    static bool interstitialLoaded;
    static bool rewardedLoaded;
    static AppLovinEvents events;

    public static void SetSdkKey(string key)
    {
        sdkKey = key;
    }

    public static void InitializeSdk()
    {
        initialized = !string.IsNullOrEmpty(sdkKey);
    }

    public static void SetUnityAdListener(string gameObjectName)
    {
        listenerName = gameObjectName;
    }

    public static void PreloadInterstitial()
    {
        if (initialized)
        {
            // Unlike the plugin, which fetches the ad over the network, a preload here succeeds at
            // once whenever InitializeSdk found a key, and fails otherwise; the result event still
            // arrives on a later Update.
            interstitialLoaded = true;
            Send(0f, "LOADEDINTER");
        }
        else
        {
            Send(0f, "LOADINTERFAILED");
        }
    }

    public static bool HasPreloadedInterstitial()
    {
        return interstitialLoaded;
    }

    public static void ShowInterstitial()
    {
        if (!interstitialLoaded || Showing != null)
        {
            return;
        }
        interstitialLoaded = false;
        Show("interstitial");
        Send(0f, "DISPLAYEDINTER");
        Send(AdSeconds, "HIDDENINTER");
    }

    public static void LoadRewardedInterstitial()
    {
        rewardedLoaded = initialized;
    }

    public static bool IsIncentInterstitialReady()
    {
        return rewardedLoaded;
    }

    public static void ShowRewardedInterstitial()
    {
        if (!rewardedLoaded || Showing != null)
        {
            return;
        }
        rewardedLoaded = false;
        Show("rewarded");
        // the game is paused while the video plays: the plugin delivers the events together when it resumes
        foreach (string e in new[] { "DISPLAYEDREWARDED", "VIDEOBEGAN", "VIDEOSTOPPED", "REWARDAPPROVEDINFO|1|hint", "HIDDENREWARDED" })
        {
            Send(AdSeconds, e);
        }
    }

    static void Show(string kind)
    {
        Showing = kind;
        ShownAds.Add(kind);
    }

    static void Send(float delay, string adsEvent)
    {
        if (events == null)
        {
            events = new GameObject("AppLovinStandIn", typeof(AppLovinEvents)).GetComponent<AppLovinEvents>();
            Object.DontDestroyOnLoad(events);
        }
        float time = Time.time + delay;
        events.pending.Insert(events.pending.FindLastIndex(p => p.Key <= time) + 1, new KeyValuePair<float, string>(time, adsEvent));
    }

    class AppLovinEvents : MonoBehaviour
    {
        public readonly List<KeyValuePair<float, string>> pending = new List<KeyValuePair<float, string>>();

        void Update()
        {
            while (pending.Count > 0 && pending[0].Key <= Time.time)
            {
                string adsEvent = pending[0].Value;
                pending.RemoveAt(0);
                if (adsEvent.StartsWith("HIDDEN"))
                {
                    Showing = null;
                }
                GameObject listener = listenerName == null ? null : GameObject.Find(listenerName);
                if (listener != null)
                {
                    listener.SendMessage("onAppLovinEventReceived", adsEvent, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
