/*
 * Asks the player to allow notifications in return for the hint reward set by the "nt_gift_hint"
 * app parameter. OnLoad uses the singular text for a reward of 0 or 1 and the plural text above
 * that. Confirming closes the dialog. About 0.6 seconds later it records that the request was
 * shown, registers local notifications and grants the hints.
 */
using UnityEngine;
using SYVORIX.UIFrame;
using RalbeVex.Public;
using UnityEngine.UI;

public class NotificationRequestDialog : AY_DialogView
{
    [SerializeField] private Text m_InfoText;

    public override void OnInit()
    {
        base.OnInit();

        AY_ViewUtil.TransformFullParent(rectTransform);
    }

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        int giftHint = AY_Data.GetInt("appparams", "nt_gift_hint", ParamsUtils.GetDefault<int>("nt_gift_hint"));
        if (giftHint <= 1)
        {
            m_InfoText.text = string.Format(AY_Localization.GetText("NotificationRequest_Single"), giftHint);
        }
        else
        {
            m_InfoText.text = string.Format(AY_Localization.GetText("NotificationRequest_Plural"), giftHint);
        }
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_Enter", BtnEnter);

        base.InitButton();
    }

    void BtnEnter()
    {
        viewManager.CloseCurrDialogByDef();
        GameUtils.WaitForSecondsDo(0.6f, () =>
        {
            AY_Data.SetBool("eventrecorder", "NotificationRequestPop", true);
            AY_Notification.RegisterLocal();
            // Reads the reward again at grant time. The third argument is the count with "_0"
            // appended; for example, 2 gives "2_0".
            int giftHint = AY_Data.GetInt("appparams", "nt_gift_hint", ParamsUtils.GetDefault<int>("nt_gift_hint"));
            HintMgr.IncreaseHint(giftHint, AY_ItemMgr.GET_ITEM_SOURCE_NOTIFICATION , giftHint + "_0" , 1f);
        });

    }
}
