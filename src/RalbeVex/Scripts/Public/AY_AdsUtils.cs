/*
 * Routes ad requests: banners go straight to AY_AdMob, and interstitials go to the AY_AppLovin
 * instance that Init creates. Showing either is suppressed once the persistent remove-ads flag is
 * set. Interstitials are also held back by the time window from SkipInterstitial. PauseGame and
 * ResumeGame mute sound under a tag through AY_AudioMgr, and shown or clicked screen ads bump
 * persistent counters in AY_Data.
 */
using UnityEngine;
using SimpleJSON;
using RalbeVex.Private;

namespace RalbeVex.Public
{
    public static class AY_AdsUtils
    {
        private const string logTag = "ads";

        /// <summary>
        /// Null until Init runs; while it is null, ShowInterstitial returns false.
        /// </summary>
        private static AY_BaseAds interstitialAds = null;
        /// <summary>
        /// Time.time before which ShowInterstitial refuses; 0 means there is no window.
        /// </summary>
        private static float skipInterstitialEndTime = 0f;

        public static void Init()
        {
            if (interstitialAds == null)
            {
                interstitialAds = new AY_AppLovin();
            }
        }

        public static bool IsRemoveAds()
        {
            // The flag counts as set only when stored as 1; when unset it defaults to 0, so ads
            // show.
            return AY_Data.GetInt("sys", "is_removeads", 0) == 1;
        }

        #region Banner

        public static void ShowADBanner(bool animated, string tag)
        {
            if (!IsRemoveAds())
            {
                AY_AdMob.ShowBanner(false, tag);
            }
        }

        public static void HideADBanner(bool animated = false)
        {
            AY_AdMob.HideBanner(false, "default");
        }

        public static bool IsADBannerAlreadyShow()
        {
            return AY_AdMob.IsBannerShowing();
        }

        public static bool IsADBannerWillShow(ADBannerMode mode, float maxHeight, string tag)
        {
            // True only when the view asks for a banner, ads are not removed and the space given
            // fits the banner; for example, maxHeight 90 with a banner height of 100 gives false.
            return mode == ADBannerMode.show && !IsRemoveAds() && maxHeight >= GetADBannerHeight();
        }

        // banner height in the units of the views' canvas
        public static float GetADBannerHeight()
        {
            return AY_AdMob.GetSmartAdBannerHeightPx(AY_Utils.GetCanvasRoot().GetComponent<RectTransform>());
        }

        #endregion

        #region Interstitial

        public static bool ShowInterstitial(string adTag)
        {
            if (IsRemoveAds() || Time.time < skipInterstitialEndTime || interstitialAds == null || interstitialAds.IsInterstitialShowing())
            {
                return false;
            }
            return interstitialAds.ShowInterstitial(null, adTag);
        }

        // no interstitial until the given seconds have passed
        public static void SkipInterstitial(float seconds)
        {
            // Max keeps the later end: at time 100 a 30 second skip ends at 130, and a 5 second
            // skip at time 110 leaves the end at 130 rather than 115.
            skipInterstitialEndTime = Mathf.Max(skipInterstitialEndTime, Time.time + seconds);
        }

        public static void PauseGame(string tag)
        {
            AY_AudioMgr.SetAudioMute(tag, true);
        }

        public static void ResumeGame(string tag)
        {
            AY_AudioMgr.SetAudioMute(tag, false);
        }

        public static void RecordScreenAdShowed(JSONNode adData, string adProvider, string adTag)
        {
            AddAdCount("ad_as_show_count", adProvider, adTag);
        }

        public static void RecordScreenAdClicked(JSONNode adData, string adProvider, string adTag)
        {
            AddAdCount("ad_as_click_count", adProvider, adTag);
        }

        private static void AddAdCount(string key, string adProvider, string adTag)
        {
            AY_Data.SetInt("sys", key, AY_Data.GetInt("sys", key, 0) + 1, true);
            AY_DebugForAY.LogFormat(logTag, "{0} {1} {2}", key, adProvider, adTag);
        }

        #endregion
    }
}
