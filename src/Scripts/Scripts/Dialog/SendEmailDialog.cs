/*
 * Stretches the dialog over its parent and reports each user action through
 * AY_GTA.TrackeventRateStar2 with this view's name: screen entry, the send-email button, the close
 * button and the Android back key. The send button closes the current dialog before handing off to
 * RateHelper.
 */
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;

public class SendEmailDialog : AY_DialogView
{
    public override void OnInit()
    {
        AY_ViewUtil.TransformFullParent(rectTransform);
        base.OnInit();
        AY_GTA.TrackeventRateStar2(viewName, "enter_screen");
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_SendEmailWin", BtnSendEmailWin);
        base.InitButton();
    }

    private void BtnSendEmailWin()
    {
        viewManager.CloseCurrDialog(AY_EffectType.None);
        RateHelper.HandleEmailBtnClickedWithRate();
        AY_GTA.TrackeventRateStar2(viewName, "btn_SendEmailWin");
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
