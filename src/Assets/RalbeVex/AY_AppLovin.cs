/*
 * Provides interstitial and rewarded ads through the AppLovin SDK on top of AY_BaseAds. The
 * constructor reads the SDK key from AY_Data, then wires up a listener GameObject, initializes the
 * SDK and preloads ads. SDK events arrive as strings at the nested listener, which forwards them
 * to the static instance: load results, clicks and interstitial closes. Rewarded-ad events are
 * batched for half a second after a display event, reduced to a result code and an optional
 * reward, and passed to AY_RewardAds, after which the next rewarded ad is loaded. currentAdType
 * records which ad was shown last, so that events shared by both kinds can be attributed.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using RalbeVex.Public;

namespace RalbeVex.Private
{
	public class AY_AppLovin : AY_BaseAds
	{
		/// <summary>
		/// Created only when an SDK key is configured.
		/// </summary>
		AY_AppLovinListener listener;

        /// <summary>
        /// Starts at 0, which matches neither constant below, until ShowInterstitial or
        /// ShowRewardAd sets it.
        /// </summary>
        public int currentAdType;
        public const int AD_TYPE_INTERSTITIAL = 1;
        public const int AD_TYPE_REWARD_AD = 2;

		// For instance call by listener
		public static AY_AppLovin instance;

		/// <summary>
		/// Sets the static instance even when the key is empty, in which case the SDK is never
		/// initialized.
		/// </summary>
		public AY_AppLovin()
		{
			AY_AppLovin.instance = this;

			string appLovinID = RalbeVex.Public.AY_Data.GetString("appparams", "ad_applovin_id", string.Empty);
			if (!string.IsNullOrEmpty(appLovinID)) {
				if (listener == null) {
					// The GameObject's name equals unityReceiver, so that is the name handed to
					// SetUnityAdListener.
					listener = new GameObject("AY_AppLovinListener", typeof(AY_AppLovinListener)).GetComponent<AY_AppLovinListener>();
				}
				listener.onRewardAdComplete = OnRewardAdComplete;
				AppLovin.SetUnityAdListener(listener.name);

				AppLovin.SetSdkKey(appLovinID);
				AppLovin.InitializeSdk();

				// The interstitial preload is skipped when ads are removed, but a rewarded ad is
				// always loaded.
				if (!AY_AdsUtils.IsRemoveAds()) {
					RequestInterstitial();
				}

				AppLovin.LoadRewardedInterstitial();
			}
		}

        public override string adProvider {
            get {
                return "applovin";
            }
        }

		/// <summary>
		/// Reports the result first, then loads the next rewarded ad.
		/// </summary>
		void OnRewardAdComplete(int ret, AdsReward adsReward)
		{
			AY_RewardAds.OnRewardAdComplete(ret, adsReward);

			LoadRewardAds();
		}

		/// <summary>
		/// Only clicks during an interstitial are recorded as ad clicks.
		/// </summary>
		public void OnClick()
		{
			if (currentAdType == AD_TYPE_INTERSTITIAL) {
				OnInterstitialLeftApplication();
			}
		}

		#region Interstitial
		/// <summary>
		/// Starts an interstitial ad preload request.
		/// </summary>
		public override void RequestInterstitial ()
		{
			// Busy guard. Example: a request made at t=10 that is still loading blocks a call at
			// t=100, but a call at t=131 sends a new request even if the first never answered.
			if (interstitialLoading && (Time.time - lastInterstitialRequestTime < interstitialRequestTimeout)) {
				AY_DebugForAY.LogWarning("ads", "AY_AppLovin RequestInterstitial load busying!");
				return;
			}
			interstitialLoading = true;
			hasInterstitial = false;
			lastInterstitialRequestTime = Time.time;

			AppLovin.PreloadInterstitial();
		}

		/// <summary>
		/// Cleared by either load callback; together with the timestamp it gates new requests.
		/// </summary>
		bool interstitialLoading = false;
		/// <summary>
		/// Set only by a successful load and reset by every new request.
		/// </summary>
		bool hasInterstitial = false;
		float lastInterstitialRequestTime = 0;
		const int interstitialRequestTimeout = 120;

		/// <summary>
		/// Shows only when both this flag and the SDK report a preloaded ad, then runs the base
		/// show bookkeeping and the opened handling. Otherwise it requests a new ad and returns
		/// false; currentAdType is set in both cases.
		/// </summary>
		public override bool ShowInterstitial (SimpleJSON.JSONNode adData, string adTag)
		{
			currentAdType = AD_TYPE_INTERSTITIAL;
			if (hasInterstitial && AppLovin.HasPreloadedInterstitial()) {
				AppLovin.ShowInterstitial();
				base.ShowInterstitial(adData, adTag);
				OnInterstitialOpened();
				return true;
			} else {
				RequestInterstitial();
				return false;
			}
		}

		public void OnInterstitialLoadSuccess()
		{
			interstitialLoading = false;
			hasInterstitial = true;
		}

		public void OnInterstitialLoadFailed()
		{
			interstitialLoading = false;
		}
		#endregion // Interstitial

		#region RewardAds
		/// <summary>
		/// Asks the SDK to load the next rewarded ad.
		/// </summary>
		public override void LoadRewardAds ()
		{
			AppLovin.LoadRewardedInterstitial();
		}

		/// <summary>
		/// Readiness comes straight from the SDK.
		/// </summary>
		public override bool IsRewardAdLoaded ()
		{
			return AppLovin.IsIncentInterstitialReady();
		}

		/// <summary>
		/// Marks the rewarded type so later events are not treated as interstitial ones.
		/// </summary>
		public override void ShowRewardAd ()
		{
            currentAdType = AD_TYPE_REWARD_AD;
			AppLovin.ShowRewardedInterstitial();
		}
		#endregion // RewardAds

		/// <summary>
		/// Unity-side receiver for SDK event strings; lives on its own GameObject.
		/// </summary>
		private class AY_AppLovinListener : MonoBehaviour
		{
			#region Constants

			public const string unityReceiver = "AY_AppLovinListener";

			#endregion // Constants

			private const string EVENT_DISPLAYED_REWARDED = "DISPLAYEDREWARDED";
			private const string EVENT_USER_CLOSED_EARLY = "USERCLOSEDEARLY";
			private const string EVENT_REWARD_APPROVED_INFO = "REWARDAPPROVEDINFO";
			private const string EVENT_CLICKED = "CLICKED";
			private const string EVENT_VIDEO_BEGAN = "VIDEOBEGAN";
			private const string EVENT_VIDEO_STOPPED = "VIDEOSTOPPED";
			private const string EVENT_HIDDEN_REWARDED = "HIDDENREWARDED";

			private const string EVENT_LOADED_INTER = "LOADEDINTER";
			private const string EVENT_LOAD_INTER_FAILED = "LOADINTERFAILED";
			private const string EVENT_DISPLAYED_INTER = "DISPLAYEDINTER";
			private const string EVENT_HIDDEN_INTER = "HIDDENINTER";

			#region Properties

			private static AY_AppLovinListener instance;

			public delegate void OnRewardAdCompleteHandle(int ret, AdsReward adsReward);
			public OnRewardAdCompleteHandle onRewardAdComplete;

			#endregion // Properties

			private int lastEventTime = 0;
			/// <summary>
			/// True during the half-second collection window, when every incoming event is appended
			/// to eventList.
			/// </summary>
			private bool waitingForEvent = false;
			private System.Collections.Generic.List<string> eventList = new System.Collections.Generic.List<string>();
			/// <summary>
			/// Outside the window, only an event containing DISPLAYEDREWARDED matters: it clears
			/// the list and starts a new window. Other events are not stored, though
			/// onAppLovinEventReceived still routes them.
			/// </summary>
			private void AddAppLovinEventAndroid(string adsEvent)
			{
				if (waitingForEvent) {
					eventList.Add(adsEvent);
				} else if (adsEvent.Contains(EVENT_DISPLAYED_REWARDED)) {
                    eventList.Clear();
                    eventList.Add(adsEvent);
					StartCoroutine(OnAppLovinEventCompleteE());
				}
			}

			/// <summary>
			/// ret starts at 1 and becomes 0 only when VIDEOSTOPPED and HIDDENREWARDED both
			/// arrived, and either no USERCLOSEDEARLY arrived or a CLICKED did. List.Contains
			/// compares whole strings. Example: DISPLAYEDREWARDED, VIDEOSTOPPED, HIDDENREWARDED
			/// gives 0; adding USERCLOSEDEARLY without CLICKED gives 1.
			/// </summary>
			private IEnumerator OnAppLovinEventCompleteE()
			{
				waitingForEvent = true;
				yield return new WaitForSeconds(0.5f);
				int ret = 1;
				if (eventList.Contains(EVENT_VIDEO_STOPPED) && eventList.Contains(EVENT_HIDDEN_REWARDED)) {
					if (!eventList.Contains(EVENT_USER_CLOSED_EARLY) || eventList.Contains(EVENT_CLICKED)) {
						ret = 0;
					}
				}

				if (onRewardAdComplete != null) {
					onRewardAdComplete(ret, GetRewardFromEventList());
				}

				waitingForEvent = false;
			}

			/// <summary>
			/// Uses the first event containing REWARDAPPROVEDINFO with at least three '|' fields:
			/// field 1 is the amount, parsed with the invariant culture, and field 2 is the type.
			/// "REWARDAPPROVEDINFO|10|coins" yields 10 coins. Returns null when no such event
			/// exists, and a non-numeric amount makes double.Parse throw.
			/// </summary>
			private AdsReward GetRewardFromEventList()
			{
				AdsReward adsReward = null;
				foreach (string adsEvent in eventList) {
					if (adsEvent.Contains(EVENT_REWARD_APPROVED_INFO)) {
						char[] sep = { '|' };
						string[] arr = adsEvent.Split(sep);
						if (arr.Length >= 3) {
							double amount = double.Parse(arr[1], System.Globalization.CultureInfo.InvariantCulture);
							string currency = arr[2];
							adsReward = new AdsReward();
							adsReward.Amount = amount;
							adsReward.Type = currency;
							break;
						}
					}
				}
				return adsReward;
			}

			/// <summary>
			/// Keeps a single listener: a later copy destroys its own component, and the first
			/// survives scene loads.
			/// </summary>
			private void Awake ()
			{
				if (instance != null)
				{
					Destroy(this);
					return;
				}

				instance = this;
				name = unityReceiver;

				DontDestroyOnLoad(gameObject);
			}

			#region EventListener

			/// <summary>
			/// <param name="adsEvent">Logs when the user receives an ad event from AppLovin SDK. 
			/// These events in this method are sent at
			/// different points of a video or interstitial ad's display. 
			/// You may find the complete list
			/// of EVENTS in this method at: http://applovin.com/integration#androidEventsCallback </param>
			private void onAppLovinEventReceived (string adsEvent)
			{
				// Every event first goes to reward batching and is then routed by substring match.
				Debug.LogFormat("onAppLovinEventReceived: {0}", adsEvent);
				AddAppLovinEventAndroid(adsEvent);

				// An interstitial counts as closed on HIDDENINTER, or on VIDEOBEGAN while the last
				// shown ad was an interstitial. The showing check makes the close handling run
				// once per interstitial.
				if (adsEvent.Contains(EVENT_HIDDEN_INTER)
					|| (adsEvent.Contains(EVENT_VIDEO_BEGAN) && AY_AppLovin.instance.currentAdType == AY_AppLovin.AD_TYPE_INTERSTITIAL) ) {
					if (AY_AppLovin.instance.IsInterstitialShowing()) {
						AY_AppLovin.instance.OnInterstitialClosed();
					}
				}

				// At most one of these branches runs per event; a click is checked first.
				if (adsEvent.Contains(EVENT_CLICKED)) {
					AY_AppLovin.instance.OnClick();
				} else if (adsEvent.Contains(EVENT_LOADED_INTER)) {
					AY_AppLovin.instance.OnInterstitialLoadSuccess();
				} else if (adsEvent.Contains(EVENT_LOAD_INTER_FAILED)) {
					AY_AppLovin.instance.OnInterstitialLoadFailed();
				}
			}

			#endregion // Event Listener
		} // class AY_AppLovinListener
	} // class AY_AppLovin : AY_BaseAds
} // namespace
