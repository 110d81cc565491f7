/*
 * Base ad provider with no-op rewarded-ad methods and a default provider name. It owns the
 * interstitial lifecycle that subclasses drive in this order: ShowInterstitial, then
 * OnInterstitialOpened, then OnInterstitialClosed. Opening pauses the game, hides the banner,
 * mutes audio a frame later, records the show, and after three real-time seconds arms an any-key
 * handler that closes the ad. Closing reverses these steps, stores the close time and requests the
 * next interstitial.
 */
using UnityEngine;
using RalbeVex.Public;

using System;

namespace RalbeVex.Private {
	public class AY_BaseAds {
		/// <summary>
		/// Forms the "last_ad_{0}_time" key written when an interstitial closes.
		/// </summary>
		protected string ADTYPE_INTERSTITIAL = "as";

		public virtual string adProvider {
			get {
				return "admob";
			}
		}

		public virtual void Init() {}

		public virtual void LoadRewardAds(){}
        public virtual bool IsRewardAdLoaded() { return false; }
		public virtual void ShowRewardAd() {}

		/// <summary>
		/// Kept so the any-key handler can be removed on close or replaced when re-armed.
		/// </summary>
		private int anyKeyActionId;
		private Action<int> rewardShowCallback;

		/// <summary>
		/// Set by ShowInterstitial and cleared as the last step of OnInterstitialClosed.
		/// </summary>
		protected bool isInterstitialShowing = false;
		/// <summary>
		/// Set by OnInterstitialOpened; the automatic close paths act only while it is true.
		/// </summary>
		protected bool isInterstitialAlreadyShown = false;
		protected SimpleJSON.JSONNode interstitialAdData = null;

		protected string adTag = string.Empty;
		public virtual bool ShowInterstitial(SimpleJSON.JSONNode adData, string _adTag)
		{
			isInterstitialShowing = true;
			interstitialAdData = adData;
			adTag = _adTag;

			AY_EventDispatcher.Instance.Dispatch("adinterstitial_show");
			return true;
		}

		public virtual void RequestInterstitial()
		{
		}

		public virtual bool IsInterstitialShowing()
		{
			return isInterstitialShowing;
		}

		/// <summary>
		/// WaitForSecondsRealtime ignores Time.timeScale, so the delay still elapses while the game
		/// is paused. The old handler is removed before the new one is added.
		/// </summary>
		System.Collections.IEnumerator AddAnyKeyCloseInterstitialAutomatic(float waitForTime)
		{
			yield return new WaitForSecondsRealtime(waitForTime);
			if (isInterstitialAlreadyShown) {
				AY_Helper.RemoveOnAnyKey(anyKeyActionId);
				anyKeyActionId = AY_Helper.AddOnAnyKey(CloseInterstitialAutomatic);
			}
		}

		/// <summary>
		/// Does nothing unless an interstitial has been opened and not yet closed.
		/// </summary>
		public virtual void CloseInterstitialAutomatic()
		{
			if (isInterstitialAlreadyShown) {
				AY_GTA.TrackeventAdDebug("close_inter_auto", adProvider, adTag);
				AY_DebugForAY.LogFormat("ads", "CloseInterstitialAutomatic {0} {1}", adProvider, adTag);
				OnInterstitialClosed();
			}
		}

		protected void OnInterstitialOpened()
		{
			isInterstitialAlreadyShown = true;
			AY_Helper.GetInstance().StartCoroutine(AddAnyKeyCloseInterstitialAutomatic(3f));
			
			AY_AdsUtils.PauseGame("game");
			AY_AdMob.HideBanner(true, "interstitial");

			AY_Helper.GetInstance ().StartCoroutine (SetAudioMuteCoroutine("interstitial", true));

			// Record interstitial shown
			AY_AdsUtils.RecordScreenAdShowed(interstitialAdData, adProvider, adTag);

			AY_DebugForAY.LogFormat("ads", "{0} OnInterstitialOpened event received", adProvider);
		}

		/// <summary>
		/// Applies the mute one frame later.
		/// </summary>
		private System.Collections.IEnumerator SetAudioMuteCoroutine(string controlSource, bool isMute) {
			yield return null;
			AY_AudioMgr.SetAudioMute ("interstitial", isMute);
		}

		protected virtual void OnInterstitialClosed()
		{
			AY_Helper.RemoveOnAnyKey(anyKeyActionId);

			// Stores the close time in UTC seconds under the "sys" section.
			AY_Data.SetInt("sys", string.Format("last_ad_{0}_time", ADTYPE_INTERSTITIAL), AY_Utils.GetUtcDtSec(), true);
			AY_AdsUtils.ResumeGame("game");
			
			AY_EventDispatcher.Instance.Dispatch("adinterstitial_hide");
			AY_DebugForAY.LogFormat("ads", "{0} OnInterstitialClosed event received", adProvider);

			AY_AdMob.ShowBanner(true, "interstitial");
			AY_Helper.GetInstance ().StartCoroutine (SetAudioMuteCoroutine("interstitial", false));

			// Ad data is cleared before the next request begins.
			this.interstitialAdData = null;

			RequestInterstitial();

			// Both flags are cleared only after RequestInterstitial has been called.
			isInterstitialAlreadyShown = false;
			isInterstitialShowing = false;
		}

		/// <summary>
		/// Records the click against the interstitial data still held from the show.
		/// </summary>
		protected void OnInterstitialLeftApplication()
		{
			AY_AdsUtils.RecordScreenAdClicked(interstitialAdData, adProvider, adTag);
			AY_DebugForAY.LogFormat("ads", "{0} OnInterstitialLeftApplication event received", adProvider);
		}
	} // AY_BaseAds
} // RalbeVex.Private
