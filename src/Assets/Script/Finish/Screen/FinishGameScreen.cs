/*
 * Shows the end-of-level screen, whose content comes from the LevelWinInfo passed to OnLoad. For a
 * newly won level, input is blocked on entry and ShowRate may pop a questionnaire or a rate dialog
 * before input is enabled again. The ad banner is hidden when one of those prompts is due, and
 * buttons lead home, to the rate dialog or to sharing.
 */
using System.Collections;
using RalbeVex.Public;
using SYVORIX.UIFrame;

public class FinishGameScreen : AY_ScreenView
{
    #region pre check

    Player.LevelWinInfo winInfo;

    [UnityEngine.SerializeField]
    private string m_EnterBeginAudio = "FinishGame";

    #endregion

    #region ScreenView Life Cycle

    public override void OnInit()
    {
        base.OnInit();
        AY_ViewUtil.TransformFullParent(rectTransform);
    }

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        // Every later step reads winInfo, so the load argument has to be a LevelWinInfo.
        winInfo = args as Player.LevelWinInfo;
    }

    public override void OnEnterBegin()
    {
        base.OnEnterBegin();
        // The banner is hidden only for a new level that has a questionnaire or rate prompt due,
        // as reported by the same RateHelper checks ShowRate later makes with true.
        if (
            (RateHelper.RequireShowQuestionnaire(winInfo.SelectedMainLevel, false) || RateHelper.RequireShowRate(winInfo.SelectedMainLevel, false))
            && winInfo.IsNewLevel)
        {
            mADBannerMode = RalbeVex.Public.ADBannerMode.hide;
        }
        else
        {
            mADBannerMode = RalbeVex.Public.ADBannerMode.show;
        }

        if (!string.IsNullOrEmpty(m_EnterBeginAudio))
        {
            AY_AudioMgr.PlayLongSound(m_EnterBeginAudio);
        }
    }

    public override void OnEnterEnd()
    {
        base.OnEnterEnd();

        // Replaying an old level skips the prompts and leaves input enabled.
        if (winInfo.IsNewLevel)
        {
            SetDisable();
            StartCoroutine(ShowRate(0f));
        }
    }

    #endregion

    #region ScreenView Op

    protected override void InitButton()
    {
        BtnActions.Add("btn_AfterFinish", BtnAfterFinish);
        BtnActions.Add("btn_Rate", BtnRate);

        BtnActions.Add("btn_ShareF", BtnShareF);
        BtnActions.Add("btn_ShareT", BtnShareT);

        BtnActions.Add("btn_AndroidBack", BtnAfterFinish);

        base.InitButton();
    }

    #endregion

    #region Rate Behaviour

    /// <summary>
    /// The questionnaire takes precedence over the rate dialog. If either is shown, enabling input
    /// waits one extra second.
    /// </summary>
    IEnumerator ShowRate(float delay)
    {
        yield return new UnityEngine.WaitForSeconds(delay);

        bool isShowRate = false;
        if (RateHelper.RequireShowQuestionnaire(winInfo.SelectedMainLevel, true))
        {
            isShowRate = true;

            PopupQuDialog();
        }
        else if (RateHelper.RequireShowRate(winInfo.SelectedMainLevel, true))
        {
            isShowRate = true;

            PopupRateDialog();
        }

        if (isShowRate)
        {
            yield return new UnityEngine.WaitForSeconds(1f);
        }

        SetEnable();
    }

    private void PopupQuDialog()
    {
        // The popup is deferred by one frame, and the view manager's input is blocked for a second
        // afterwards.
        GameUtils.WaitForFramesDo(1, delegate()
        {
            viewManager.PopupDialogByDef("QuestionnaireDialog");
            viewManager.SetDisable(1f);
        });
    }

    private void PopupRateDialog()
    {
        GameUtils.WaitForFramesDo(1, delegate()
        {
            viewManager.PopupDialogByDef("RateDialog");
            viewManager.SetDisable(1f);
        });
    }

    #endregion

    #region Btn Action

    void BtnShareT()
    {
        // The share result is not used here.
        ShareHelper.Share(ShareHelper.Platform.Twitter, false, delegate(bool success, bool hasReward) { });
    }

    void BtnShareF()
    {
        ShareHelper.Share(ShareHelper.Platform.Facebook, false, delegate(bool success, bool hasReward) { });
    }

    void BtnAfterFinish()
    {
        viewManager.GotoScreen("HomeScreen", GetEffectParam("HomeScreen", viewName, SCREEN_BACK));
    }

    void BtnRate()
    {
        // Closes the current dialog without a transition before the store rating dialog opens.
        viewManager.CloseCurrDialog(AY_EffectType.None);
        viewManager.PopupDialogByDef("RateAppDialog");
    }

    #endregion
}
