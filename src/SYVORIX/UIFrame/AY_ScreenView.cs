using RalbeVex.Public;

namespace SYVORIX.UIFrame
{
    public class AY_ScreenView : AY_UIView
    {
        // called by the view manager when the screen begins to enter: shows or hides the banner as the screen's mode asks
        internal void UpdateAdBanner()
        {
            if (AY_AdsUtils.IsADBannerWillShow(mADBannerMode, GetAdBannerMaxHeight(), "default"))
            {
                AY_AdsUtils.ShowADBanner(true, "default");
                OnAdBannerShow();
            }
            else
            {
                AY_AdsUtils.HideADBanner(true);
                OnAdBannerHide();
            }
        }

        protected virtual void OnAdBannerShow()
        {
            FitAdBanner(true);
        }

        protected virtual void OnAdBannerHide()
        {
            FitAdBanner(true);
        }
    }
}
