/*
 * Holds the SDK's app-level entry points. Init loads the config categories and starts the item,
 * purchase and notification managers once. It also compares the config version with the one stored
 * under sys to detect an update. The other methods open the store page, a support mail or a URL
 * through Android intents, or build a shared overlay canvas.
 */
using UnityEngine;
using RalbeVex.Private;

namespace RalbeVex.Public
{
    public static class AY_RalbeVex
    {
        private const string KEY_APP_VERSION = "ay_app_ver";
        private const string supportMail = "support@support.example";
        private const string marketUrlGoogle = "market://details?id={0}";
        private const string marketUrlAmazon = "amzn://apps/android?p={0}";

        /// <summary>
        /// Guards the one-time manager start-up; the category loads and the version check run on
        /// every Init call.
        /// </summary>
        private static bool isInitialized = false;
        private static bool isJustUpdated = false;
        private static int versionBeforeUpdate = 0;
        private static GameObject ayCanvas;

        /// <summary>
        /// Start of the SDK: data categories, analytics, billing, notifications; then the version check
        /// (GameApp's OnVersionUpdate when this run is the first of a newer version).
        /// </summary>
        public static void Init()
        {
            AY_Data.AddResourceCategory("appcfg", "Data/appcfg");
            AY_Data.AddResourceCategory("appparams", "Data/appparams");

            if (!isInitialized)
            {
                isInitialized = true;
                AY_ItemMgr.InitGTAWithItemInfo();
                AY_IAPMgr.Init();
                AY_Notification.Init();
            }

            // First install: nothing before, the version before is this one.
            int version = AY_Data.GetInt("appcfg", "ver", 0);
            int savedVersion = AY_Data.GetInt("sys", KEY_APP_VERSION, 0);
            // Example: config ver 12 with stored 11 gives an update, with 11 as the version
            // before. Stored 0 (first install) gives no update and 12 before. Stored 13 gives no
            // update and 13 before. Any differing stored value is overwritten.
            isJustUpdated = savedVersion > 0 && version > savedVersion;
            versionBeforeUpdate = savedVersion > 0 ? savedVersion : version;
            // The stored version now equals the config one, so a second Init in the same run sets
            // isJustUpdated back to false.
            if (savedVersion != version)
            {
                AY_Data.SetInt("sys", KEY_APP_VERSION, version, true);
            }

            // Only notifies when a game app instance already exists.
            if (isJustUpdated && AY_BaseGameApp.Instance != null)
            {
                AY_BaseGameApp.Instance.NotifyVersionUpdate();
            }
        }

        public static bool IsJustUpdated()
        {
            return isJustUpdated;
        }

        public static int GetVersionBeforeUpdate()
        {
            return versionBeforeUpdate;
        }

        /// <summary>
        /// Canvas of the SDK's own views (ad banner background), over the game's.
        /// </summary>
        public static GameObject GetAYCanvas()
        {
            if (ayCanvas == null)
            {
                ayCanvas = new GameObject("AYCanvas", typeof(Canvas));
                // Sorting order 100 draws it above canvases with a lower order.
                ayCanvas.GetComponent<Canvas>().sortingOrder = 100;
                // Sized once, from the screen size at the moment it is first created.
                ayCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
                Object.DontDestroyOnLoad(ayCanvas);
            }
            return ayCanvas;
        }

        public static void RateApp()
        {
            string packageName = AY_Android.GetCurrentActivity().Call<string>("getPackageName");
            // Target type 3 uses the Amazon store link format and any other the Google Play one,
            // both filled with the package name.
            OpenUrl(string.Format(AY_Utils.GetTargetType() == 3 ? marketUrlAmazon : marketUrlGoogle, packageName));
        }

        public static void SendSupportMail()
        {
            string subject = string.Format("Support (version {0})", AY_Data.GetString("appcfg", "ver_string", string.Empty));
            // The body starts with blank lines for the user's text, then lists the app id,
            // version, target, device id without dashes and device model.
            string body = string.Format("\n\n\naid: {0}\nver: {1}\ntarget: {2}\ndid: {3}\ndevice: {4}",
                AY_Data.GetString("appcfg", "aid", string.Empty), AY_Data.GetString("appcfg", "ver", string.Empty),
                AY_Utils.GetTargetType(), AY_Utils.GetDeviceId().Replace("-", string.Empty), SystemInfo.deviceModel);
            AY_Android.NativeMail(new string[] { supportMail }, subject, body);
        }

        public static void MoveTaskToBack()
        {
            AY_Android.MoveTaskToBack();
        }

        /// <summary>
        /// Opens a URL (web page or store page) with the device's view intent.
        /// </summary>
        internal static void OpenUrl(string url)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uri = uriClass.CallStatic<AndroidJavaObject>("parse", url);
            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_VIEW"), uri);
            AY_Android.GetCurrentActivity().Call("startActivity", intent);
            // Disposes the Java proxies once the activity has been started, releasing their JNI
            // references.
            intent.Dispose();
            uri.Dispose();
            uriClass.Dispose();
            intentClass.Dispose();
        }
    }
}
