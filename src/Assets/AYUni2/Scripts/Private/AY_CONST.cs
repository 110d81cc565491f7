/*
 * Shared tag strings for the SDK's ad and notification log lines.
 */
namespace RalbeVex.Private
{
    public static class AY_CONST
    {
        public const string ADS_DEBUG_TAG = "ads";
        public const string NOTIFY_DEBUG_TAG = "notify";
    }
}
