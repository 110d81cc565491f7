namespace RalbeVex.Public
{
    // ad banner mode of a view (AY_UIView.mADBannerMode)
    public enum ADBannerMode
    {
        hide,
        show
    }
}
