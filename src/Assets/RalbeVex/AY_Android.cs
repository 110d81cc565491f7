/*
 * Wraps Android platform calls made through Unity's Java bridge. These include Activity control,
 * AdMob banner sizing, native dialogs and toasts, native sound playback, mail and share intents,
 * device identifiers, storage paths and the clipboard. Every public method first checks that it is
 * not running in the OSX or Windows editor, and returns a fixed fallback in the editor where one
 * is defined. The current Activity is fetched once and cached in a static field; most methods read
 * that field directly. Dialog callbacks are registered in AY_DialogHelper under the integer id
 * that the Java dialog call returns.
 */
namespace RalbeVex.Private
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;

	public class AY_Android
	{
		/// <summary>
		/// Shared by every method below. The static constructor fills it, GetCurrentActivity fills
		/// it again if it is null, and it stays null in the OSX and Windows editors.
		/// </summary>
		private static AndroidJavaObject currentActivity = null;

		/// <summary>
		/// Runs before the first use of any member, so the other methods can use currentActivity
		/// without fetching it themselves.
		/// </summary>
		static AY_Android ()
		{
			// Only the OSX and Windows editors are excluded, so any other platform goes on to make
			// the Java calls.
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
			}
		}

		/// <summary>
		/// Returns the cached Activity and queries UnityPlayer again only when the cache is null;
		/// in the editor it returns null.
		/// </summary>
		public static AndroidJavaObject GetCurrentActivity()
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				if (currentActivity == null) {
					AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
				}
			}
			return currentActivity;
		}

		/// <summary>
		/// Calls Activity.moveTaskToBack(true) and returns its result; in the editor it returns
		/// false without calling Java.
		/// </summary>
		public static bool MoveTaskToBack()
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				return currentActivity.Call<bool>("moveTaskToBack", true);
			}
			return false;
		}

		private static string AdSizeClassName = "com.google.android.gms.ads.AdSize";
		/// <summary>
		/// Asks the Google Mobile Ads SMART_BANNER size for its height in pixels on the current
		/// Activity; the editor gets -1 instead.
		/// </summary>
		public static int GetSmartBannerHeightPixel()
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaObject adSize = new AndroidJavaClass(AdSizeClassName).GetStatic<AndroidJavaObject>("SMART_BANNER");

				return adSize.Call<int> ("getHeightInPixels", currentActivity);
			}
			return (-1);
		}

		private static string nativeDialogClassName = "com.unity.nativedialog.NativeDialog";
		/// <summary>
		/// Created on the first dialog or toast call and reused by every later one.
		/// </summary>
		static AndroidJavaClass nativeDialogClass = null;

		/// <summary>
		/// Three-button dialog. The int returned by Java becomes a string key in AY_DialogHelper,
		/// whose stored closure maps a status code to an action: 0 runs cancel, 1 runs OK, 2 runs
		/// neutral, and any other code or a null action does nothing.
		/// </summary>
		public static void OpenAlertDialog(string title, string message, string okLabel, string cancelLabel, string neutralLabel, System.Action actionOK, System.Action actionCancel, System.Action actionNeutral)
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				if (nativeDialogClass == null) {
					nativeDialogClass = new AndroidJavaClass(nativeDialogClassName);
				}
				int actionId = nativeDialogClass.CallStatic<int>("OpenAlertDialog", title, message, okLabel, cancelLabel, neutralLabel, AY_DialogHelper.unityReceiver);

				// Example: if AY_DialogHelper later invokes this key with status 2, only
				// actionNeutral runs.
				AY_DialogHelper.AddAction(actionId.ToString(), (int statusCode) => {
					if (statusCode == 0) {
						if (actionCancel != null) actionCancel();
					} else if (statusCode == 1) {
						if (actionOK != null) actionOK();
					} else if (statusCode == 2) {
						if (actionNeutral != null) actionNeutral();
					}
				});
			}
		}

		/// <summary>
		/// Two-button variant with the same id registration; status 2 or any other code besides 0
		/// and 1 runs nothing.
		/// </summary>
		public static void OpenAlertDialog(string title, string message, string okLabel, string cancelLabel, System.Action actionOK, System.Action actionCancel)
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				if (nativeDialogClass == null) {
					nativeDialogClass = new AndroidJavaClass(nativeDialogClassName);
				}
				int actionId = nativeDialogClass.CallStatic<int>("OpenAlertDialog", title, message, okLabel, cancelLabel, AY_DialogHelper.unityReceiver);

				AY_DialogHelper.AddAction(actionId.ToString(), (int statusCode) => {
					if (statusCode == 0) {
						if (actionCancel != null) actionCancel();
					} else if (statusCode == 1) {
						if (actionOK != null) actionOK();
					}
				});
			}
		}

		/// <summary>
		/// Single-button variant: any status code at all runs actionCancel if it is set.
		/// </summary>
		public static void OpenAlertDialog(string title, string message, string cancelLabel, System.Action actionCancel)
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				if (nativeDialogClass == null) {
					nativeDialogClass = new AndroidJavaClass(nativeDialogClassName);
				}
				int actionId = nativeDialogClass.CallStatic<int>("OpenAlertDialog", title, message, cancelLabel, AY_DialogHelper.unityReceiver);

				AY_DialogHelper.AddAction(actionId.ToString(), (int statusCode) => {
					if (actionCancel != null) actionCancel();
				});
			}
		}

		/// <summary>
		/// Shows a toast through the same lazily created native dialog class.
		/// </summary>
		public static void ShowToastText(string message)
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				if (nativeDialogClass == null) {
					nativeDialogClass = new AndroidJavaClass(nativeDialogClassName);
				}
				nativeDialogClass.CallStatic("ShowToastText", message);
			}
		}

		private static string nativeAudioClassName = "com.selberix.nativeaudio.NativeAudio";
		private static AndroidJavaObject nativeAudioObject = null;
		/// <summary>
		/// Maps a sound name to the id returned by the Java LoadSound. A -1 result is never stored,
		/// so a failed load is tried again on the next PlaySound of that name.
		/// </summary>
		private static Dictionary<string, int> soundsDic = new Dictionary<string, int>();

		/// <summary>
		/// Creates the native audio object with the Activity on first use; in the editor it only
		/// logs. A name is loaded and cached the first time it is played, then played by its cached
		/// id.
		/// </summary>
		public static void PlaySound(string soundName)
		{
			if (nativeAudioObject == null) {
				if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
					nativeAudioObject = new AndroidJavaObject(nativeAudioClassName, currentActivity);
				} else {
					Debug.Log("PlaySound would not play sound in editor");
				}
			}
			if (nativeAudioObject != null) {
				if (!soundsDic.ContainsKey(soundName)) {
					int soundId = LoadSound(soundName);
					if (soundId != -1) {
						soundsDic.Add(soundName, soundId);
					}
				}
				if (soundsDic.ContainsKey(soundName)) {
					nativeAudioObject.Call("PlaySound", soundsDic[soundName]);
				}
			}
		}

		/// <summary>
		/// Can also create the audio object itself. The name is placed into "Resources/{0}.mp3", so
		/// "click" becomes "Resources/click.mp3". Returns -1 when no audio object exists.
		/// </summary>
		private static int LoadSound(string soundName)
		{
			if (nativeAudioObject == null) {
				if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
					nativeAudioObject = new AndroidJavaObject(nativeAudioClassName, currentActivity);
				} else {
					Debug.Log("LoadSound would not load sound in editor");
				}
			}
			if (nativeAudioObject != null) {
				string assetFormat = "Resources/{0}.mp3";
				return nativeAudioObject.Call<int>("LoadSound", String.Format(assetFormat, soundName));
			}
			return -1;
		}

		/// <summary>
		/// Builds an ACTION_SEND intent with type message/rfc822 and opens it in a chooser titled
		/// "Send Mail".
		/// </summary>
		public static void NativeMail(string[] to, string subject, string body)
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
				AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
				intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
				intentObject.Call<AndroidJavaObject>("setType", "message/rfc822");

				// A null or empty recipient array adds no EXTRA_EMAIL; a null or empty subject or
				// body is likewise left out.
				if (to != null && to.Length >= 1)
					intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_EMAIL"), to);

				if (!string.IsNullOrEmpty(subject))
					intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
				if (!string.IsNullOrEmpty(body))
					intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), body);

				AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Send Mail");

				currentActivity.Call("startActivity", jChooser);
			}
		}

		/// <summary>
		/// Java helper class used by GetDeviceId, GetDeviceUuid, GotoAddGoogleAccount and
		/// CopyToClipboard.
		/// </summary>
		private static string nativeInfoClassName = "com.unity.nativeinfo.NativeInfo";
		/// <summary>
		/// Reads the country from java.util.Locale.getDefault().getCountry(); the editor gets a
		/// fixed placeholder string instead.
		/// </summary>
		public static string GetCountryCode()
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaClass localeCls = new AndroidJavaClass("java/util/Locale");
				AndroidJavaObject localeObject = localeCls.CallStatic<AndroidJavaObject>("getDefault");
				return localeObject.Call<string>("getCountry");
			} else {
				return "Simulate US";
			}
		}

		/// <summary>
		/// Null or empty results, and every editor call, come back as "UnKnown".
		/// </summary>
		public static string GetDeviceId()
		{
			string deviceId = string.Empty;
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaClass infoClass = new AndroidJavaClass(nativeInfoClassName);
				deviceId = infoClass.CallStatic<string>("GetAndroidID");
			}
			if (string.IsNullOrEmpty(deviceId)) {
				deviceId = "UnKnown";
			}
			return deviceId;
		}

		/// <summary>
		/// Unlike GetDeviceId, this has no fallback: it returns whatever GetGoogleAdvertiseID
		/// returns, or string.Empty in the editor.
		/// </summary>
		public static string GetDeviceUuid()
		{
			string uuid = string.Empty;
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaClass infoClass = new AndroidJavaClass(nativeInfoClassName);
				uuid = infoClass.CallStatic<string>("GetGoogleAdvertiseID");
			}

			return uuid;
		}

		public static void GotoAddGoogleAccount()
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaClass infoClass = new AndroidJavaClass(nativeInfoClassName);
				infoClass.CallStatic("StartAddGoogleAccountIntent");
			}
		}

		/// <summary>
		/// Reads Settings.Secure "android_id" through the Activity's content resolver, hashes it
		/// with AY_File.MD5Encrypt and upper-cases the result; the editor returns "SIMULATOR".
		/// </summary>
		public static string GetAdmobDeviceId()
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaObject contentObj = currentActivity.Call<AndroidJavaObject>("getContentResolver");

				AndroidJavaClass secureClass = new AndroidJavaClass("android.provider.Settings$Secure");
				string androidId = secureClass.CallStatic<string>("getString", contentObj, "android_id");

				return RalbeVex.Public.AY_File.MD5Encrypt(androidId).ToUpper();
			} else {
				return "SIMULATOR";
			}
		}

		/// <summary>
		/// Absolute path of the application's internal files directory from getFilesDir; the editor
		/// uses Application.persistentDataPath.
		/// </summary>
		public static string GetInternalStoragePath()
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaObject contextObj = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

				AndroidJavaObject fileObj = contextObj.Call<AndroidJavaObject>("getFilesDir");

				return fileObj.Call<string>("getAbsolutePath");
			} else {
				return Application.persistentDataPath;
			}
		}

		/// <summary>
		/// Passing null to getExternalFilesDir gives the root of the app-specific external files
		/// directory; the editor uses Application.persistentDataPath.
		/// </summary>
		public static string GetExternalStoragePath()
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaObject contextObj = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

				AndroidJavaObject fileObj = contextObj.Call<AndroidJavaObject>("getExternalFilesDir", null);

				return fileObj.Call<string>("getAbsolutePath");
			} else {
				return Application.persistentDataPath;
			}
		}

		/// <summary>
		/// Delegates to the Java NativeInfo.CopyToClipboard; does nothing in the editor.
		/// </summary>
		public static void CopyToClipboard(string message)
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaClass infoClass = new AndroidJavaClass(nativeInfoClassName);
				infoClass.CallStatic("CopyToClipboard", message);
			}
		}

		/// <summary>
		/// packageNames = null => Open Share List
		/// </summary>
		private static void NativeShare(string[] packageNames, string message, string subject = "Choose to Share")
		{
			// Builds a text/plain ACTION_SEND intent, adding EXTRA_TEXT only for a non-empty
			// message, and uses subject as the chooser title.
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
				AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
				intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
				intentObject.Call<AndroidJavaObject>("setType", "text/plain");
				if (!string.IsNullOrEmpty(message))
					intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), message);
				if (packageNames != null) {
					for (int i = 0; i < packageNames.Length; i++) {
						intentObject.Call<AndroidJavaObject>("setPackage", packageNames[i]);
					}
				}

				AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, subject);
				currentActivity.Call("startActivity", jChooser);
			}
		}

		/// <summary>
		/// An app counts as installed only when getLaunchIntentForPackage returns non-null. An
		/// exception from that call is logged and counts as not installed, and the editor always
		/// gets false.
		/// </summary>
		private static bool IsAppInstalled(string bundleID)
		{
			if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
				AndroidJavaObject launchIntent = null;
				try
				{
					launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
				}catch (Exception) {
					Debug.Log(bundleID + " is not installed");
				}

				if (launchIntent == null) {
					return false;
				}
				return true;
			} else {
				return false;
			}
		}
	} // AY_Android class
} // RalbeVex.Private namespace
