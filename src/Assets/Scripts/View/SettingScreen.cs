/*
 * Settings screen that wires its buttons to navigation, dialogs, invite, rating, support and
 * analytics calls. It keeps a sound toggle and its label in step with AY_AudioMgr.soundMute. A
 * logout button is shown only while the Facebook connector reports a connection, and the connect
 * and disconnect events keep it current. A hidden cheat button appears after enough rapid clicks
 * on another button; the unlock flag is static, so it holds for every later instance of this
 * screen for the rest of the run. Whether the redeem button is visible comes from the appparams
 * data.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SYVORIX.UIFrame;
using RalbeVex.Public;

public class SettingScreen : AY_ScreenView {

	public GameObject CheatBtn;
	public GameObject LogoutBtn;
	public AY_Toggle SoundToggle;
	public GameObject RedeemBtn;

	public Text SoundText;

	public Text VerText;

	/// <summary>
	/// Number of clicks within one 15-second window that DealCheat needs before it unlocks the
	/// cheat button.
	/// </summary>
	public int ShowCheatClickCount = 30;

	/// <summary>
	/// Static, so the unlock survives leaving and rebuilding the screen.
	/// </summary>
	private static bool ifCheat = false;

	private int cheatCount;
	private float timer;

	public override void OnInit()
	{
		base.OnInit();

		AY_ViewUtil.TransformFullParent(rectTransform);

		// Hidden unless appparams support_code_btn is above 0; the default passed for a missing
		// key is 0, which hides it.
		RedeemBtn.SetActive (AY_Data.GetInt ("appparams", "support_code_btn", 0) > 0);
		
		// Applies a previously set static unlock to this instance.
		SetCheatMode();
		if(VerText != null)
		{
			VerText.text = string.Format(
				AY_Localization.GetText("SettingVer"),
				AY_Data.GetString("appcfg", "ver_string", string.Empty)
			);
		}
		// The toggle is on when sound is not muted, and OnSoundToggleClick maps it back the same
		// way.
		SoundToggle.isOn = !AY_AudioMgr.soundMute;
		UpdateSoundText();
		SoundToggle.onClick.AddListener(OnSoundToggleClick);

		// Sets the logout button from the current connection state; after that, the connect and
		// disconnect events keep it updated.
		SetLogoutByConnected();

		FBHelper.onFBConnect.AddListener(OnFBConnect);
		FBHelper.onFBDisconnect.AddListener(OnFBDisconnect);
	}

	public override void OnLoad(object args)
	{
		base.OnLoad(args);
	}

	public override void OnUnload()
	{
		FBHelper.onFBConnect.RemoveListener(OnFBConnect);
		FBHelper.onFBDisconnect.RemoveListener(OnFBDisconnect);

		base.OnUnload();
	}

	public override void OnExitBegin()
	{
		// Hides the cheat button as the screen starts to leave, whatever ifCheat holds.
		CheatBtn.SetActive(false);
	}

	protected override void InitButton()
	{
		BtnActions.Add("btn_OutSetting", BtnOutSetting);

		BtnActions.Add("btn_Cheat", BtnCheat);

		BtnActions.Add("btn_HTPSetting", BtnHowToPlay);

		BtnActions.Add("btn_Invite" , BtnInvite);

		BtnActions.Add("btn_ToAppConfig" , BtnToAppConfig);

		BtnActions.Add("btn_Support", BtnSupport);

		BtnActions.Add("btn_Redeem", BtnRedeem);

		BtnActions.Add("btn_Restore", BtnRestore);

		BtnActions.Add("btn_CheatDialog", BtnCheatDialog);

		BtnActions.Add("btn_AndroidBack", BtnAndroidBack);

		base.InitButton();
	}

	void OnFBConnect()
	{
		if(LogoutBtn != null)
		{
			LogoutBtn.SetActive(true);
		}
	}

	void OnFBDisconnect()
	{
		if(LogoutBtn != null)
		{
			LogoutBtn.SetActive(false);
		}
	}

	void SetLogoutByConnected()
	{
		if(FBHelper.FBConnector.CheckConnectedAndReach())
		{
			OnFBConnect();
		}
		else
		{
			OnFBDisconnect();
		}
	}

	void UpdateSoundText()
	{
		if(SoundText != null)
		{
			if(AY_AudioMgr.soundMute)
			{
				SoundText.text = AY_Localization.GetText("Setting1B");
			}
			else
			{
				SoundText.text = AY_Localization.GetText("Setting1A");
			}
		}
	}

	//=============================
	//Button Click Events
	//=============================

	void OnSoundToggleClick(string name)
	{
		AY_AudioMgr.soundMute = !SoundToggle.isOn;
		UpdateSoundText();
		// The click sound plays only after unmuting, so turning sound off stays silent.
		if(!AY_AudioMgr.soundMute)
		{
			AY_AudioMgr.PlaySound("OnButtonClick");
		}
	}

	private void BtnOutSetting()
	{      
		viewManager.GotoScreen("HomeScreen", GetEffectParam("HomeScreen", viewName, SCREEN_FORWARD));
		AY_GTA.TrackeventSet( "btn_OutSetting" );
	}

	private void BtnAndroidBack()
	{      
		viewManager.GotoScreen("HomeScreen", GetEffectParam("HomeScreen", viewName, SCREEN_FORWARD));
		AY_GTA.TrackeventSet( "btn_AndroidBack" );
	}

	void BtnCheat()
	{
		DealCheat();
	}

	private void BtnHowToPlay()
	{
		AY_GTA.TrackeventTutorialView("howtoplay", "btn_HTPSetting" );

		viewManager.PopupDialogByDef("HowToPlayDialog");
		AY_GTA.TrackeventSet( "btn_HTPSetting" );
	}

	private static void BtnInvite()
	{
		FBHelper.ShowInviteDlg();
		AY_GTA.TrackeventSet( "btn_Invite" );
	}

	private static void BtnToAppConfig()
	{
		RateHelper.HandleRateBtnClicked("btn_ToAppConfig");
		AY_GTA.TrackeventSet( "btn_ToAppConfig" );
	}

	void BtnSupport()
	{
		AY_WebView.ShowSupport();
		AY_GTA.TrackeventSet( "btn_Support" );
	}
	private void BtnRedeem()
	{
		viewManager.GotoScreen ("RedeemScreen", GetEffectParam("RedeemScreen", viewName, SCREEN_BACK));


		AY_GTA.TrackeventSet( "btn_Redeem" );
	}

	void BtnSendEmailConfig()
	{
		AY_RalbeVex.SendSupportMail ();
	}

	private void BtnRestore()
	{
		viewManager.PopupDialogByDef("ResotrelDialog");

		AY_GTA.TrackeventSet( "btn_SetRestore" );
	}

	private void BtnCheatDialog()
	{
		viewManager.PopupDialogByDef("CheatDialog");
	}

	/// <summary>
	/// Click counter with a 15-second window that starts at the first click. With
	/// ShowCheatClickCount at 30: a first click at Time.time 100 stores the timer and sets the
	/// count to 1. Each click up to 115 adds one, and the 30th click unlocks. A click after 115
	/// sets the count to 0 without counting itself, so the next click starts a new window. Once
	/// ifCheat is set, further clicks change nothing.
	/// </summary>
	void DealCheat()
	{
		if(!ifCheat)
		{
			if(cheatCount == 0)
			{	
				cheatCount++;
				timer = Time.time;	
			}
			else if(Time.time - timer <= 15 && Time.time - timer >= 0)
			{		
				cheatCount++;
			}
			else{
				cheatCount = 0;
			}
			if(cheatCount >= ShowCheatClickCount)
			{	
				ifCheat = true;
				SetCheatMode();	
			}
		}
	}

	/// <summary>
	/// Makes CheatBtn visibility match ifCheat; both helpers skip an unassigned button.
	/// </summary>
	private void SetCheatMode()
	{
		if(ifCheat)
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
		if(CheatBtn != null)
		{
			CheatBtn.SetActive(false);
		}
	}

	private void OpenCheatMode()
	{
		if(CheatBtn != null)
		{
			CheatBtn.SetActive(true);
		}
	}
}
