using RalbeVex.Public;

public static class ADHelper
{
    public static void Init()
    {
        AY_AdsUtils.Init();
    }

    // after a win; none while skipped (after a purchase) or once ads are removed
    public static void ShowADInterstitial()
    {
        AY_AdsUtils.ShowInterstitial("level_win");
    }
}
