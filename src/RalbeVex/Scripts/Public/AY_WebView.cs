namespace RalbeVex.Public
{
    public static class AY_WebView
    {
        private const string supportUrl = "https://support.example/?aid={0}&ver={1}&t={2}&did={3}";

        /// <summary>
        /// Opens the support page of this app in the device's browser.
        /// </summary>
        public static void ShowSupport()
        {
            AY_RalbeVex.OpenUrl(string.Format(supportUrl, AY_Data.GetString("appcfg", "aid", string.Empty),
                AY_Data.GetString("appcfg", "ver", string.Empty), AY_Utils.GetTargetType(), AY_Utils.GetDeviceId().Replace("-", string.Empty)));
        }
    }
}
