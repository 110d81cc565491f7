namespace SYVORIX.UIFrame
{
    // Base of the views shown over everything (LoadingHud); they stay usable while the manager is disabled.
    public class AY_HudView : AY_UIView
    {
    }
}
