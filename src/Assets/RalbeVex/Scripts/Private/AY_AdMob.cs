/*
 * The banner shows only when the game has requested it, no temporary hide tag is set, the debug
 * flag is off and ads are not removed. Every show or hide call recomputes this in UpdateBanner.
 * The clickable banner object is created once under the SDK canvas and afterwards only toggled.
 * Its background and a log line change only when the shown state actually flips.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using RalbeVex.Public;

namespace RalbeVex.Private
{
	// the banner: shown while the game asks for it and no one hides it for a while (tag)
	public static class AY_AdMob
	{
		public static bool debugHideBanner = false;

		private static bool bannerRequested = false;
		/// <summary>
		/// Tags are not added twice, so one temporary ShowBanner with the same tag fully lifts that
		/// tag's hide.
		/// </summary>
		private static List<string> tempHideTags = new List<string>();
		private static bool bannerShown = false;
		private static GameObject bannerObject = null;

		public static void ShowBanner(bool temp, string tag)
		{
			if (temp)
			{
				tempHideTags.Remove(tag);
			}
			else
			{
				bannerRequested = true;
			}
			UpdateBanner();
		}

		public static void HideBanner(bool temp, string tag)
		{
			if (temp)
			{
				if (!tempHideTags.Contains(tag))
				{
					tempHideTags.Add(tag);
				}
			}
			else
			{
				bannerRequested = false;
			}
			UpdateBanner();
		}

		public static bool IsBannerShowing()
		{
			return bannerShown;
		}

		public static float GetSmartAdBannerHeightPx(RectTransform canvasRect)
		{
			// Converts the banner's pixel height into canvas units, e.g. 150 px on a 1920 px
			// screen with a 1280-unit canvas gives 100.
			return AY_Android.GetSmartBannerHeightPixel() * canvasRect.rect.height / Screen.height;
		}

		private static void UpdateBanner()
		{
			bool show = bannerRequested && tempHideTags.Count == 0 && !debugHideBanner && !AY_AdsUtils.IsRemoveAds();
			if (show && bannerObject == null)
			{
				bannerObject = new GameObject("btn_ADBanner", typeof(RectTransform), typeof(AY_ADBannerButton));
				bannerObject.transform.SetParent(AY_RalbeVex.GetAYCanvas().transform, false);
			}
			if (bannerObject != null)
			{
				bannerObject.SetActive(show);
			}
			if (show != bannerShown)
			{
				bannerShown = show;
				if (show)
				{
					AY_ADBannerBG.Show();
				}
				else
				{
					AY_ADBannerBG.Hide();
				}
				AY_DebugForAY.Log("ads", "AY_AdMob banner shown: " + show);
			}
		}

		private class AY_ADBannerButton : MonoBehaviour, IPointerClickHandler
		{
			public void OnPointerClick(PointerEventData eventData)
			{
				AY_BaseGameApp.ADBannerButtonClick();
			}
		}
	}
}
