/*
 * Follow-up dialog that forwards the player to rating through RateHelper. It reports each step
 * with TrackeventRateStar2 under the view name, tagged "enter_screen" on init, then "btn_rate",
 * "btn_x" or "btn_back". The rate button closes the dialog before forwarding the click. Close and
 * back run the base handling first, then track.
 */
using UnityEngine;
using SYVORIX.UIFrame;
using RalbeVex.Public;
using UnityEngine.UI;

public class RateAppDialog : AY_DialogView
{
    public override void OnInit()
    {
        AY_ViewUtil.TransformFullParent(rectTransform);
        base.OnInit();

        AY_GTA.TrackeventRateStar2(viewName, "enter_screen");
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_ToAppWin", BtnToAppWin);

        base.InitButton();
    }

    void BtnToAppWin()
    {
        AY_ViewManager.main.CloseCurrDialogByDef();
        RateHelper.HandleRateBtnClicked("btn_ToAppWin");

        AY_GTA.TrackeventRateStar2(viewName, "btn_rate");
    }

    protected override void OnBtnCloseDialogClick()
    {
        base.OnBtnCloseDialogClick();
        AY_GTA.TrackeventRateStar2(viewName, "btn_x");
    }

    protected override void OnAndroidBackClick()
    {
        base.OnAndroidBackClick();
        AY_GTA.TrackeventRateStar2(viewName, "btn_back");
    }
}
