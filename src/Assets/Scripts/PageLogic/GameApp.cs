/*
 * Application entry object. Awake registers it as the static instance, sets input and frame-rate
 * options, and sets up data, localization, ads and the level and word managers. Start then sets up
 * Facebook, player data, the view manager and notifications. The managers and the player are
 * static fields, so every scene shares them.
 */
using System;
using RalbeVex.Public;
using UnityEngine;
using SimpleJSON;
using SYVORIX.UIFrame;

public class GameApp: AY_BaseGameApp
{
	public static GameApp Instance;
	public DateTime AppStartTime;
	// 关卡的顺序
	public static GameMode Mode;
	private bool appAwakened = false;

	public static LevelMgr levelMgr = new LevelMgr();
	public static AnswerWordsMgr answerWordsMgr = new AnswerWordsMgr();
	public static HintWordsMgr hintWordsMgr = new HintWordsMgr();

	//玩家数据
	public static Player player = new Player();
	public int TargetFPS = 60;

	public static bool NewVersionFirstRun
	{
		get { return AY_RalbeVex.IsJustUpdated(); }
	}

	protected override void OnVersionUpdate()
	{
		// The parameter is a "from-to" range of earlier versions. Empty parts are dropped, and the
		// range must give two parts. For example, "3-7" marks the request as shown when the
		// version before the update was 3 to 6. A part that doesn't parse becomes 0.
		string reqShownVer = AY_Data.GetString("gameparams", "nt_reqshown_ver", ParamsUtils.GetDefault<string>("nt_reqshown_ver"));
		string[] verRange = reqShownVer.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
		int fromVer;
		int.TryParse(verRange[0], out fromVer);
		int toVer;
		int.TryParse(verRange[1], out toVer);
		if (AY_RalbeVex.GetVersionBeforeUpdate() >= fromVer && AY_RalbeVex.GetVersionBeforeUpdate() < toVer)
		{
			AY_Notification.MarkRegisterLocalRequestShown();
		}
		// This flag makes the item-data transfer run only once, even across later updates.
		int transferItem=AY_Data.GetInt("sys","transfer_item_data_finished",0);
		if(transferItem==0)
		{
			AY_ItemMgr.TransferItemData("apprecorder", new string[] { "hint" });
			AY_Data.SetInt("sys","transfer_item_data_finished",1,true);
        }
    }

    void Awake()
	{
		base.Awake();

		Instance = this;
		//禁止多点触控
		Input.multiTouchEnabled = false;
		// TargetFPS is read here, so a value set in the inspector applies, but later changes do
		// not.
		Application.targetFrameRate = TargetFPS;
		
		AppStartTime=DateTime.Now;

        //添加参数配置
		AY_Data.AddResourceCategory("gameparams", "Data/gameparams");
		//限定应用使用环境, 游戏开始一定调用
		AY_RalbeVex.Init();
		//初始化文字
		HintMgr.Init();
		//初始化多语言
		AY_Localization.InitLanguage();
		ADHelper.Init();

		levelMgr.Init();
		answerWordsMgr.Init();
        hintWordsMgr.Init();
        appAwakened = true;
	}

	protected override void OnADBannerButtonClick()
	{
		// No shop dialog opens while another dialog is showing.
		if (!string.IsNullOrEmpty(AY_ViewManager.main.GetCurrDialogName()))
			return;
		AY_AudioMgr.PlaySound("OnButtonClick");
		AY_ViewManager.main.PopupDialogByDef("ShopDialog");
	}

	void Start()
	{
		InitGameForMobile();
	}

	void InitGameForMobile()
	{
		AY_Facebook.Init(null);
		player.InitData(false);
		AY_ViewManager.main.Init();

        NotificationMgr.Init();
    }

	protected override bool DealRedeemAction(JSONNode actionJson)
	{
		bool succ = false;
		if (actionJson != null && actionJson["action"] != null)
		{
			string action = actionJson["action"].Value;
			if (action == "restore_level" &&  actionJson["value"]!=null)
			{
				// Surrounding double quotes are trimmed. For example, the value "\"25\"" becomes
				// 25 and runs the code gotolevel25.
				string itemStr = actionJson["value"].Value.Trim(new[] { '\"' });
				GameCheat.ExecuteCheatCode("gotolevel" + itemStr, false);
				succ = true;
			}
		}
		// Actions not handled here are passed to the base class.
		return succ ? succ : base.DealRedeemAction(actionJson);
	}
}
