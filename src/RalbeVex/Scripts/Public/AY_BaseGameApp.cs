/*
 * Holds the scene's game app component as a static Instance set in Awake, so SDK code can reach
 * game hooks through static methods. Each of these forwards to a virtual method that subclasses
 * override, and does nothing while no instance has woken. The class also hands out the banner
 * style objects and reads the notification setting.
 */
using UnityEngine;
using SimpleJSON;
using RalbeVex.Private;

namespace RalbeVex.Public
{
    public class AY_BaseGameApp : MonoBehaviour
    {
        public static AY_BaseGameApp Instance;

        /// <summary>
        /// The banner background is shown by default.
        /// </summary>
        private static AY_AdBannerBGStyle adBannerBGStyle = new AY_AdBannerBGStyle { isShow = true };
        private static AY_AdBannerButtonStyle adBannerButtonStyle = new AY_AdBannerButtonStyle();

        protected void Awake()
        {
            Instance = this;
        }

        // AY_RalbeVex.Init calls it once after the app was updated
        public void NotifyVersionUpdate()
        {
            OnVersionUpdate();
        }

        protected virtual void OnVersionUpdate()
        {
            AY_DebugForAY.Log("app", "OnVersionUpdate");
        }

        // taps on the ad banner's button end here
        public static void ADBannerButtonClick()
        {
            if (Instance != null)
            {
                Instance.OnADBannerButtonClick();
            }
        }

        protected virtual void OnADBannerButtonClick()
        {
            AY_DebugForAY.Log("ads", "OnADBannerButtonClick");
        }

        // redeem actions the SDK does not know are left to the game
        public static void DealRedeemActionInter(JSONNode actionJson)
        {
            if (Instance != null)
            {
                Instance.DealRedeemAction(actionJson);
            }
        }

        protected virtual bool DealRedeemAction(JSONNode actionJson)
        {
            // The default handles nothing and returns false; DealRedeemActionInter ignores the
            // result.
            AY_DebugForAY.Log("redeem", "Unknown redeem action: " + actionJson.ToString());
            return false;
        }

        public static AY_AdBannerBGStyle GetAdBannerBGStyle()
        {
            return adBannerBGStyle;
        }

        public static AY_AdBannerButtonStyle GetAdBannerButtonStyle()
        {
            return adBannerButtonStyle;
        }

        public static bool GetNotificationEnabled()
        {
            // Notifications count as on when the setting was never stored, since the default is 1.
            return AY_Data.GetInt("sys", "notification_enable", 1) == 1;
        }
    }
}
