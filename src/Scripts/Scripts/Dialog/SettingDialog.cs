/*
 * Drives the settings screen: a version label, a sound toggle, a logout button whose visibility
 * follows the FB connection state, buttons that open other dialogs or screens and log a tracking
 * event, and a hidden cheat button. OnInit sets every widget from current state and subscribes to
 * the FBHelper connect and disconnect events, which OnUnload removes again. The cheat button
 * appears after ShowCheatClickCount taps on btn_Cheat within 15 seconds of the first tap. The
 * unlock is kept in a static field, so later instances of the dialog show the button straight
 * away.
 */
#region

using System.Collections;
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class SettingDialog : AY_DialogView
{
    public GameObject CheatBtn;
    public GameObject LogoutBtn;
    public AY_Toggle SoundToggle;
    public Text SoundText;
    public Text VerText;

    /// <summary>
    /// Static, so once unlocked, cheat mode outlives this dialog instance and SetCheatMode in
    /// OnInit shows the button again.
    /// </summary>
    private static bool ifCheat;
    private int cheatCount;
    public int ShowCheatClickCount = 30;
    /// <summary>
    /// Time.time of the first counted tap; the 15-second window is measured from here, not from the
    /// latest tap.
    /// </summary>
    private float timer;

    public override void OnInit()
    {
        base.OnInit();
        AY_ViewUtil.TransformFullParent(rectTransform);

        SetCheatMode();
        // Fills the localized "SettingVer" format with appcfg's ver_string, with an empty string
        // as the fallback value.
        VerText.text = string.Format(AY_Localization.GetText("SettingVer", null), AY_Data.GetString("appcfg", "ver_string", string.Empty));

        // The toggle is on when sound is not muted; OnSoundToggleClick keeps the same inverse
        // mapping.
        SoundToggle.isOn = !AY_AudioMgr.soundMute;
        UpdateSoundText();
        SoundToggle.onClick.AddListener(OnSoundToggleClick);

        SetLogoutByConnected();

        FBHelper.onFBConnect.AddListener(OnFBConnect);
        FBHelper.onFBDisconnect.AddListener(OnFBDisconnect);
    }

    public override void OnUnload()
    {
        FBHelper.onFBConnect.RemoveListener(OnFBConnect);
        FBHelper.onFBDisconnect.RemoveListener(OnFBDisconnect);
        base.OnUnload();
    }

    #region InitButton

    protected override void InitButton()
    {
        BtnActions.Add("btn_OutSetting", BtnOutSetting);
        BtnActions.Add("btn_Cheat", BtnCheat);
        BtnActions.Add("btn_HTPSetting", BtnHowToPlay);
        BtnActions.Add("btn_Invite", BtnInvite);
        BtnActions.Add("btn_ToAppConfig", BtnToAppConfig);
        BtnActions.Add("btn_Support", BtnSupport);
        BtnActions.Add("btn_Redeem", BtnRedeem);
        BtnActions.Add("btn_Logout", BtnLogout);
        BtnActions.Add("btn_CheatDialog", BtnCheatDialog);
        base.InitButton();
    }
    #endregion

    protected override void OnBtnCloseDialogClick()
    {
        base.OnBtnCloseDialogClick();
        AY_GTA.TrackeventSet("btn_CloseDialog");
    }

    protected override void OnAndroidBackClick()
    {
        base.OnAndroidBackClick();
        AY_GTA.TrackeventSet("btn_back");
    }

    private void OnFBConnect()
    {
        if (LogoutBtn != null)
        {
            LogoutBtn.SetActive(true);
        }
    }

    private void OnFBDisconnect()
    {
        if (LogoutBtn != null)
        {
            LogoutBtn.SetActive(false);
        }
    }

    private void SetLogoutByConnected()
    {
        // Sets the logout button for the state at open time; the events subscribed below cover
        // changes after this point.
        if (FBHelper.FBConnector.CheckConnectedAndReach())
        {
            OnFBConnect();
        }
        else
        {
            OnFBDisconnect();
        }
    }

    private void UpdateSoundText()
    {
        if (SoundText != null)
        {
            if (AY_AudioMgr.soundMute)
            {
                SoundText.text = AY_Localization.GetText("SettingSoundOff", "SOUND OFF");
            }
            else
            {
                SoundText.text = AY_Localization.GetText("SettingSoundOn", "SOUND ON");
            }
        }
    }

    private void OnSoundToggleClick(string name)
    {
        AY_AudioMgr.soundMute = !SoundToggle.isOn;
        UpdateSoundText();
        // The click sound plays only after unmuting, so turning sound off stays silent.
        if (!AY_AudioMgr.soundMute)
        {
            AY_AudioMgr.PlaySound("OnButtonClick");
        }
    }

    #region BtnActions

    private void BtnOutSetting()
    {
        viewManager.GotoScreen("HomeScreen", GetEffectParam("HomeScreen", viewName, SCREEN_FORWARD), null);
        AY_GTA.TrackeventSet("btn_OutSetting");
    }

    private void BtnCheat()
    {
        DealCheat();
    }

    private void BtnHowToPlay()
    {
        StartCoroutine(BtnHTPSettingScale());
        AY_GTA.TrackeventSet("btn_HowToPlay");
    }

    private IEnumerator BtnHTPSettingScale()
    {
        yield return new WaitForSeconds(0.1f);
        AY_GTA.TrackeventTutorialView("howtoplay", "btn_HTPSetting");
        viewManager.PopupDialogByDef("HowToPlayDialog", null);
    }

    private static void BtnInvite()
    {
        FBHelper.ShowInviteDlg();

        AY_GTA.TrackeventSet("btn_Invite");
    }

    private static void BtnToAppConfig()
    {
        RateHelper.HandleRateBtnClicked("btn_ToAppConfig");
        AY_GTA.TrackeventSet("btn_ToAppConfig");
    }

    private void BtnSupport()
    {
        AY_WebView.ShowSupport();
        AY_GTA.TrackeventSet("btn_Support");
    }

    private void BtnRedeem()
    {
        viewManager.PopupDialog("RedeemDialog");
        AY_GTA.TrackeventSet("btn_Redeem");
    }

    private void BtnSendEmailConfig()
    {
        AY_RalbeVex.SendSupportMail();

        AY_GTA.TrackeventSet("btn_SendEmailConfig");
    }

    private void BtnLogout()
    {
        viewManager.PopupDialogByDef("LogoutDialog", null);
        AY_GTA.TrackeventSet("btn_Logout");
    }

    private void BtnCheatDialog()
    {
        viewManager.PopupDialogByDef("CheatDialog", null);
    }

    #endregion

    #region Secret Cheat Mode

    /// <summary>
    /// Counts btn_Cheat taps while cheat mode is locked. Example with ShowCheatClickCount 30: the
    /// first tap stores Time.time and sets the count to 1, taps within 15 seconds of it raise the
    /// count, and the 30th tap unlocks. A tap after the window resets the count to 0 without
    /// starting a new window, so the next tap becomes the new first tap. The &gt;= 0 check also
    /// resets the count if Time.time is below the stored value.
    /// </summary>
    private void DealCheat()
    {
        if (!ifCheat)
        {
            if (cheatCount == 0)
            {
                cheatCount++;
                timer = Time.time;
            }
            else if (Time.time - timer <= 15f && Time.time - timer >= 0f)
            {
                cheatCount++;
            }
            else
            {
                cheatCount = 0;
            }
            if (cheatCount >= ShowCheatClickCount)
            {
                ifCheat = true;
                SetCheatMode();
            }
        }
    }

    private void SetCheatMode()
    {
        if (ifCheat)
        {
            OpenCheatMode();
        }
        else
        {
            CloseCheatMode();
        }
    }

    private void CloseCheatMode()
    {
        CheatBtn.SetActive(false);
    }

    private void OpenCheatMode()
    {
        CheatBtn.SetActive(true);
    }

    #endregion Secret Cheat Mode
}
