/*
 * Drives the main menu. It routes buttons to the level packs, daily puzzle, puzzle creation and
 * fetching, the leaderboard, settings and the shop. It keeps the hint count in sync through
 * HintMgr listeners added in OnLoad and removed in OnUnload, and refreshes the daily puzzle button
 * on load and whenever the app regains focus. On the first run of a new version it performs a
 * one-time check that may show the new-version dialog.
 */
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.UI;

public class HomeScreen : AY_ScreenView
{
    public string m_PackScreenName = "MainLevelScreen";

    public Text HintCount;
    public GameObject btnDaily;
    public GameObject logoDaily;

    public AY_ViewType m_SettingViewType;

    #region Screen View life cycle

    public override void OnLoad(object args)
    {
        base.OnLoad(args);

        // The argument is ignored; the label always shows HintMgr.hintCount.
        OnHintCountChanged(0);

        HintMgr.onHintIncrease.AddListener(OnHintCountChanged);
        HintMgr.onHintDecrease.AddListener(OnHintCountChanged);

        UpdateDailyPuzzleBtn();

        GameUtils.WaitForFramesDo(10, delegate()
        {
        });
    }

    public override void OnEnterEnd()
    {
        base.OnEnterEnd();

        if (GameApp.NewVersionFirstRun)
        {
            OnNewVersionOnce();
        }
    }

    void OnApplicationFocus(bool isFocus)
    {
        if (isFocus)
        {
            UpdateDailyPuzzleBtn();

            FitAdBanner(false);
        }
    }

    /// <summary>
    /// A flag keyed by the current version code makes this run at most once per version, and it is
    /// saved before the work is done.
    /// </summary>
    void OnNewVersionOnce()
    {
        int versionCode = AY_Data.GetInt("appcfg", "ver");
        if (!AY_Data.GetBool("apprecorder", "VersionRun" + versionCode))
        {
            AY_Data.SetBool("apprecorder", "VersionRun" + versionCode, true, true);

            GameApp.player.TryFixProcess();

            int lastVersionCode = AY_RalbeVex.GetVersionBeforeUpdate();
            // The dialog appears only when the version code divided by ten grows. For example,
            // going from 119 to 123 (11 to 12) shows it, but 121 to 123 does not.
            if (Mathf.FloorToInt(versionCode / 10f) > Mathf.FloorToInt(lastVersionCode / 10f))
            {
                AY_ViewManager.main.PopupDialogByDef("NewVersionDialog");
            }
        }
    }

    public override void OnUnload()
    {
        HintMgr.onHintIncrease.RemoveListener(OnHintCountChanged);
        HintMgr.onHintDecrease.RemoveListener(OnHintCountChanged);
        base.OnUnload();
    }

    #endregion

    #region Btn Action

    protected override void InitButton()
    {
        BtnActions.Add("btn_MainLevel", BtnMainLevel);
        BtnActions.Add("btn_LeaderBoard", BtnLeaderBoard);
        BtnActions.Add("btn_Setting", BtnSetting);
        BtnActions.Add("btn_Shop", BtnShop);
        BtnActions.Add("btn_DailyLevel", BtnDailyLevel);

        BtnActions.Add("btn_CreatePuzzle", BtnCreatePuzzle);
        BtnActions.Add("btn_FetchPuzzle", BtnFetchPuzzle);

        BtnActions.Add("btn_AndroidBack", BtnAndroidBack);

        base.InitButton();
    }

    void BtnFetchPuzzle()
    {
        viewManager.PopupDialogByDef("FetchPuzzleDialog");
    }

    void BtnCreatePuzzle()
    {
        viewManager.GotoScreenForward("CreatePuzzleScreen");
    }

    void BtnDailyLevel()
    {
        // Refreshes the button state before the daily level's validity is checked.
        UpdateDailyPuzzleBtn();

        AY_GTA.TrackeventDailyLevelEnter(GameApp.player.GetDailyLevelState(), "HomeScreen");

        GameApp.player.SaveDailyTopReachedLevel();

        // Starts the daily level only while it is effective; otherwise it shows the failure
        // dialog.
        if (GameApp.levelMgr.IsEffectiveDailyLevel)
        {
            GameApp.Mode = GameMode.Daily;
            viewManager.GotoScreen("PlayGroundScreen", GetEffectParam("PlayGroundScreen", viewName, SCREEN_FORWARD));
        }
        else
        {
            viewManager.PopupDialogByDef("DailyFailedDialog");
        }
    }

    void BtnLeaderBoard()
    {
        FBHelper.ShowLeaderBoard();
    }

    void BtnSetting()
    {
        // The settings view opens as a dialog or as a full screen, depending on the inspector
        // value.
        if (m_SettingViewType == AY_ViewType.Dialog)
        {
            viewManager.PopupDialogByDef("SettingDialog", GetEffectParam("SettingDialog", viewName, DIALOG_OPEN));
        }
        else
        {
            viewManager.GotoScreen("SettingScreen", GetEffectParam("SettingScreen", viewName, SCREEN_BACK));
        }
    }

    void BtnShop()
    {
        viewManager.PopupDialogByDef("ShopDialog");
    }

    void BtnMainLevel()
    {
        AY_GTA.TrackeventStartClick("btn_MainLevel");

        viewManager.GotoScreen(m_PackScreenName, GetEffectParam(m_PackScreenName, viewName, SCREEN_FORWARD));
    }

    void BtnAndroidBack()
    {
        AY_RalbeVex.MoveTaskToBack();
    }

    #endregion

    private void OnHintCountChanged(int count)
    {
        if (HintCount != null)
        {
            HintCount.text = HintMgr.hintCount.ToString();
        }
    }

    /// <summary>
    /// The logo follows IsEffectiveDailyLevel and the button follows IsReasonableDailyLevel, so the
    /// button can be shown without the logo. A missing reference is skipped.
    /// </summary>
    public void UpdateDailyPuzzleBtn()
    {
        if (logoDaily != null)
        {
            logoDaily.SetActive(GameApp.levelMgr.IsEffectiveDailyLevel);
        }

        if (btnDaily != null)
        {
            if (!GameApp.levelMgr.IsReasonableDailyLevel)
            {
                btnDaily.SetActive(false);
            }
            else
            {
                btnDaily.SetActive(true);
            }
        }
    }

}
