/*
 * Five-star rating dialog. OnLoad increments the stored "RateBPopTime" count, subscribes to every
 * star trigger and preselects five stars. Pressing a star sets the level, and while the press
 * lasts, entering other stars drags the level along. OK reports the level and count, then opens
 * the email dialog for fewer than five stars or RateAppDialog for five.
 */
using UnityEngine;
using UnityEngine.UI;
using SYVORIX.UIFrame;
using RalbeVex.Public;

public class RateDialog : AY_DialogView
{
	
	public RateStarTrigger[] triggers;
	public Image[] RateStar;
	public Sprite WhiteStar;
	public Sprite YellowStar;

	/// <summary>
	/// True from a press on a star until its release; only then does hovering change the level.
	/// </summary>
	private bool m_isClicked;
	
	private int selectedLevel = 5;

	public override void OnInit()
	{
		base.OnInit();
		AY_ViewUtil.TransformFullParent(rectTransform);
	}
	
	public override void OnLoad(object args)
	{
		// Incremented before base load, so the OK, back and close handlers all report the updated
		// count.
		int RateBPopTime = AY_Data.GetInt("apprecorder", "RateBPopTime", 0);
		RateBPopTime++;
		AY_Data.SetInt("apprecorder", "RateBPopTime", RateBPopTime);
		
		base.OnLoad(args);
		
		for (int i = 0; i < triggers.Length; i++)
		{
			triggers[i].onEnter.AddListener(OnStarEnter);
			triggers[i].onDown.AddListener(OnStarDown);
			triggers[i].onUp.AddListener(OnStarUp);
		}
		SetStarLevel(5);
	}
	
	protected override void InitButton()
	{
		BtnActions.Add("btn_OK", BtnOK);
		
		base.InitButton();
	}
	
	void SetStarLevel(int level)
	{
		// Needs at least five RateStar images. For example, level 3 colours stars 0 to 2 yellow
		// and stars 3 and 4 white.
		for (int i = 0; i < 5; i++)
		{
			RateStar[i].sprite = i < level ? YellowStar : WhiteStar;
		}

		selectedLevel = level;
	}

	void OnStarEnter(string name)
	{
		if (m_isClicked == false)
		{
			return;
		}

		// The level is the last character of the trigger name read as a digit; for example,
		// "Star4" gives 4. A name not ending in a digit makes int.Parse throw.
		int starLevel = int.Parse(name.Substring(name.Length - 1, 1));

		SetStarLevel(starLevel);
	}
	
	void OnStarDown(string name)
	{
		m_isClicked = true;
		int starLevel = int.Parse(name.Substring(name.Length - 1, 1));
		SetStarLevel(starLevel);
	}
	
	void OnStarUp(string name)
	{
		m_isClicked = false;
	}
	
	void BtnOK()
	{
		viewManager.CloseCurrDialog(AY_EffectType.None);

        int RateBPopTime = AY_Data.GetInt("apprecorder", "RateBPopTime", 0);
        AY_GTA.TrackeventRateStar(selectedLevel, RateBPopTime, "Btn_OK");

		// Any level from 1 to 4 leads to the email dialog; only 5 leads to the app rating dialog.
		if (selectedLevel < 5) {
			viewManager.PopupDialogByDef("SendEmailDialog");
		} else {
			viewManager.PopupDialogByDef("RateAppDialog");
		}
	}

	protected override void OnAndroidBackClick()
	{
		int RateBPopTime = AY_Data.GetInt("apprecorder", "RateBPopTime", 0);
		AY_GTA.TrackeventRateStar(selectedLevel, RateBPopTime, "btn_back");
		
		base.OnAndroidBackClick();
	}

	protected override void OnBtnCloseDialogClick()
	{
		int RateBPopTime = AY_Data.GetInt("apprecorder", "RateBPopTime", 0);
		AY_GTA.TrackeventRateStar(selectedLevel, RateBPopTime, "btn_x");
		
		base.OnBtnCloseDialogClick();
	}
}
