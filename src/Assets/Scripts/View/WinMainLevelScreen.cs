/*
 * Result screen shown after a pack is won. OnLoad takes a Player.LevelWinInfo from the load
 * arguments and fills the pack name, icon, bonus and share texts. It also fills an optional
 * next-pack name and icon taken from the player's current selection. On entry it hides the ad
 * banner when a questionnaire or rate prompt is due. After entry it keeps the screen disabled
 * until ShowRate has shown at most one of those prompts. Share buttons grant hints on a rewarded
 * share, and the next-pack button returns to the play screen, optionally after a "nextPack"
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SYVORIX.UIFrame;
using RalbeVex.Public;

public class WinMainLevelScreen : AY_ScreenView 
{
	[SerializeField]
	private Text m_PackNameText;

	[SerializeField]
	private Image m_PackIconImage;

	[SerializeField]
	private Text m_BonuesText;

	[SerializeField]
	private Text m_ShareInfoText;

	[SerializeField]
	private bool m_IconSetNativeSize = true;

	[SerializeField]
	private bool m_HasNextPackView;

	[SerializeField]
	private Text m_NextPackNameText;

	[SerializeField]
	private Image m_NextPackIconImage;

	[SerializeField]
	private string m_EnterBeginAudio = "AfterMain";

	Player.LevelWinInfo winInfo;
	bool isShowRate;

	public override void OnInit()
	{
		base.OnInit();

		AY_ViewUtil.TransformFullParent(rectTransform);
	}

	public override void OnLoad(object args)
	{
		base.OnLoad(args);
		if(m_PackIconImage != null)
		{
			// The icon stays transparent until SetImageSprite sets it to white.
			m_PackIconImage.color = new Color(1.0f, 1.0f, 1.0f, 0);
		}

		// args must be a Player.LevelWinInfo; UpdateView and the entry hooks read winInfo without
		// a null check.
		winInfo = args as Player.LevelWinInfo;
		UpdateView();
	}

	public override void OnEnterBegin()
	{
		base.OnEnterBegin();

		// Checked with false here; ShowRate repeats both checks with true after entry.
		if(RateHelper.RequireShowQuestionnaire(winInfo.SelectedMainLevel, false) 
			|| RateHelper.RequireShowRate(winInfo.SelectedMainLevel, false))
		{
			mADBannerMode = ADBannerMode.hide;
		}
		else
		{
			mADBannerMode = ADBannerMode.show;
		}
		
		if(!string.IsNullOrEmpty(m_EnterBeginAudio))
		{
			AY_AudioMgr.PlayLongSound(m_EnterBeginAudio);
		}
	}

	public override void OnEnterEnd()
	{
		base.OnEnterEnd();
		SetDisable();
		StartCoroutine(ShowRate(0f));
	}

	protected override void InitButton()
	{
		BtnActions.Add("btn_NextPack", BtnNextPack);

		BtnActions.Add("btn_MainShareT", BtnMainShareT);

		BtnActions.Add("btn_MainShareF", BtnMainShareF);

		BtnActions.Add("btn_AndroidBack", BtnNextPack);

		base.InitButton();
	}

	IEnumerator ShowRate(float delay)
	{
		yield return new WaitForSeconds(delay);

		bool isShowRate = false;

		// The questionnaire takes priority, so at most one prompt is shown; when one is, the
		// screen stays disabled for one extra second.
		if(RateHelper.RequireShowQuestionnaire(winInfo.SelectedMainLevel, true))
		{
			isShowRate = true;
			PopupQuDialog();
		}
		else if(RateHelper.RequireShowRate(winInfo.SelectedMainLevel, true))
		{
			isShowRate = true;
			PopupRateDialog();
		}

		if(isShowRate)
		{
			yield return new WaitForSeconds(1.0f);
		}

		SetEnable();
	}

	void PopupQuDialog()
	{
		// Opens the dialog one frame later, then calls SetDisable(1f) on the view manager.
		GameUtils.WaitForFramesDo(1,()=>{

			viewManager.PopupDialogByDef("QuestionnaireDialog");

			viewManager.SetDisable(1f);
		});
	}


	void PopupRateDialog()
	{
		GameUtils.WaitForFramesDo(1,()=>{
			
			viewManager.PopupDialogByDef("RateDialog");
			
			viewManager.SetDisable(1f);
		});
	}

	/// <summary>
	/// Static, so it needs no instance. The main view manager is disabled for the share and
	/// re-enabled by its callback. Only a successful share that carries a reward grants
	/// share_gift_hint hints, one second later, under a reference ending in _1.
	/// </summary>
	public static void BtnMainShareF()
	{
		GameUtils.WaitForFramesDo(1,()=>{
			AY_ViewManager.main.SetDisable(3.0f);

			ShareHelper.ShareStage(ShareHelper.Platform.Facebook, GameApp.player.SelectedMainLevel, (bool success, bool hasReward)=>{
				AY_ViewManager.main.SetEnable();

				if(success && hasReward)
				{
					GameUtils.WaitForSecondsDo(1f,()=>{	

						int hint = AY_Data.GetInt("appparams", "share_gift_hint", ParamsUtils.GetDefault<int>("share_gift_hint"));
						HintMgr.IncreaseHint(hint, AY_ItemMgr.GET_ITEM_SOURCE_FB_SHARE, hint + "_1", 0.017f);
					});
				}
			});
		});
	}

	/// <summary>
	/// Same flow as BtnMainShareF, but for Twitter, with its own source value and a reference
	/// ending in _2.
	/// </summary>
	public static void BtnMainShareT()
	{
		GameUtils.WaitForFramesDo(1,()=>{
			AY_ViewManager.main.SetDisable(3.0f);

			ShareHelper.ShareStage(ShareHelper.Platform.Twitter, GameApp.player.SelectedMainLevel, (bool success, bool hasReward)=>{
				AY_ViewManager.main.SetEnable();

				if(success && hasReward)
				{
					GameUtils.WaitForSecondsDo(1f,()=>{	

						int hint = AY_Data.GetInt("appparams", "share_gift_hint", ParamsUtils.GetDefault<int>("share_gift_hint"));
						HintMgr.IncreaseHint(hint, 114, hint + "_2", 0.017f);
					});
				}
			});
		});
	}

	private void BtnNextPack()
	{
		if(m_HasNextPackView)
		{
			AY_ViewAnim anim = GetComponent<AY_ViewAnim>();
			if(anim != null)
			{
				// Declared before it is assigned so the handler can unsubscribe itself, which
				// makes it run once per play.
				UnityEngine.Events.UnityAction<object> OnNextPackComplete = null;
				OnNextPackComplete = (object param) => {
					anim.onComplete.RemoveListener(OnNextPackComplete);
					viewManager.GotoScreen("PlayGroundScreen", GetEffectParam("PlayGroundScreen", viewName, SCREEN_BACK));
				};
				
				// Keeps the buttons inactive while the animation plays.
				SetDisable();
				anim.onComplete.AddListener(OnNextPackComplete);
				anim.Play("nextPack");
			}
		}
		else
		{
			viewManager.GotoScreen("PlayGroundScreen", GetEffectParam("PlayGroundScreen", viewName, SCREEN_BACK));
		}
	}
	
	void SetImageSprite(Image img, string path, bool setNativeSize = true)
	{
		// Uses an already loaded texture when FetchTexture returns one; otherwise starts from the
		// default texture and passes it by ref to LoadTexture, which can replace it.
		Texture2D tex = StreamTextureLoader.FetchTexture(path);
		if(tex == null)
		{
			tex = StreamTextureLoader.GetTextureDefault();
			StreamTextureLoader.LoadTexture(path, ref tex, true, true);
		}
		
		// The sprite covers the whole texture with a centred pivot; setting the color to white
		// undoes OnLoad's transparent tint.
		img.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2 (0.5f, 0.5f));
		if(setNativeSize)
		{
			img.SetNativeSize();
		}
		img.color = Color.white;
	}

	private void UpdateView()
	{
		string curMainLevelTitle = GameApp.levelMgr.GetMainLevelTitle(winInfo.SelectedMainLevel);
		m_PackNameText.text = string.Format(AY_Localization.GetText("WinMainLevel1"), curMainLevelTitle);

		if(m_PackIconImage != null)
		{
			int mainLevel = winInfo.SelectedMainLevel;
			// Zero-pads the pack number to three digits below 100; for example 3 gives
			// PackIcon/003 and 15 gives PackIcon/015.
			string path = mainLevel > 9 ? 
				"GameSprite/PackIcon/0" + mainLevel : "GameSprite/PackIcon/00" + mainLevel;
			SetImageSprite(m_PackIconImage, path, m_IconSetNativeSize);
		}

		int cnt = 0;

		// bonuses
		cnt = AY_Data.GetInt("appparams", "levelup_reward", ParamsUtils.GetDefault<int>("levelup_reward"));
		// No bonus text when the win carries no main-level reward or levelup_reward is below 1; a
		// count of 1 uses the single wording and more uses the plural.
		if(!winInfo.HasMainLevelReward || cnt < 1)
		{
			m_BonuesText.text = string.Empty;
		}
		else if(cnt == 1)
		{
			m_BonuesText.text = string.Format(AY_Localization.GetText("WinMainLevel2_Single"), cnt);
		}
		else
		{
			m_BonuesText.text = string.Format(AY_Localization.GetText("WinMainLevel2_Plural"), cnt);
		}

		// share info
		cnt = AY_Data.GetInt("appparams", "share_gift_hint", ParamsUtils.GetDefault<int>("share_gift_hint"));
		if(m_ShareInfoText != null)
		{
			// Counts of 0 and 1 both use the single wording.
			if(cnt <= 1)
			{
				m_ShareInfoText.text = string.Format(AY_Localization.GetText("WinMainLevel5_Single"), cnt);
			}
			else
			{
				m_ShareInfoText.text = string.Format(AY_Localization.GetText("WinMainLevel5_Plural"), cnt);
			}
		}

		// The next-pack title and icon come from GameApp.player.SelectedMainLevel, not from
		// winInfo.
		string nextMainLevelTitle = GameApp.levelMgr.GetMainLevelTitle(GameApp.player.SelectedMainLevel);
		if(m_NextPackNameText != null)
		{
			m_NextPackNameText.text = string.Format(AY_Localization.GetText("WinNextMainLevel"), nextMainLevelTitle.ToUpper());
		}
		if(m_NextPackIconImage != null)
		{
			int mainLevel = GameApp.player.SelectedMainLevel;
			string path = mainLevel > 9 ? 
				"GameSprite/PackIcon/0" + mainLevel : "GameSprite/PackIcon/00" + mainLevel;
			SetImageSprite(m_NextPackIconImage, path, m_IconSetNativeSize);
		}
	}
}
