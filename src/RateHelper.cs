/*
 * Decides whether the questionnaire or the rate prompt should appear after a pack, and records
 * what the player did with them. Both checks share one pack list read from the "req_rate_packs"
 * setting, parsed on first use and kept in static fields for the session. Completion and click
 * flags are saved to "apprecorder" and end their prompt, and analytics events report questionnaire
 * progress.
 */
using UnityEngine;

using System.Collections.Generic;
using RalbeVex.Public;
using SimpleJSON;

public class RateHelper
{
	static List<int> _requireRatePacks = new List<int>();
	static bool paramInited = false;
	/// <summary>
	/// Empty entries are dropped and an unparsable entry becomes 0, so "3,7" gives [3, 7]. Once
	/// paramInited is true, later changes to the setting are not seen.
	/// </summary>
	static List<int> requireRatePacks
	{
		get
		{
			if (!paramInited)
			{
				string allPacks = AY_Data.GetString("gameparams","req_rate_packs",ParamsUtils.GetDefault<string>("req_rate_packs"));
				string[] stringPacks = allPacks.Split(new char[]{','},System.StringSplitOptions.RemoveEmptyEntries);
				_requireRatePacks.Clear();
				foreach (string pack in stringPacks)
				{
					int result;
					int.TryParse(pack,out result);
					_requireRatePacks.Add(result);
				}
				paramInited = true;
			}
			return _requireRatePacks;
		}
	}

	/// <summary>
	/// Order matters here. A qu_enable below 1 disables the questionnaire even for the test flag.
	/// The test flag then forces true once. After that, the pack list decides, but only until
	/// QuCmpl is stored.
	/// </summary>
	public static bool RequireShowQuestionnaire(int mainlevel,bool isChangeTest = true)
	{
		int enable = AY_Data.GetInt("appparams","qu_enable",ParamsUtils.GetDefault<int>("qu_enable"));

		if (enable < 1) return false;

		if (GameApp.player._qu_test)
		{
			if (isChangeTest)
				GameApp.player._qu_test = false;
			return true;
		}

		if (!AY_Data.GetBool("apprecorder","QuCmpl",false))
		{
			return (requireRatePacks.IndexOf(mainlevel)>-1);
		}
		return false;
	}

	public static void HandleQuestionnaireBegin()
	{
		JSONNode eparams = new JSONClass();
		eparams.Add("event_name",new JSONData("qu_begin"));
		eparams.Add("v1",new JSONData(AY_GTA.TrackeventGetEventFrom()));
		AY_GTA.TrackEvent(eparams);
	}

	/// <summary>
	/// Indices are sent one-based, so question 0 with answer 2 reports v2 1 and v3 3.
	/// </summary>
	public static void TrackQuestionCmpl(int quIdx,int selectedIdx)
	{
		// 答题正确率
		JSONNode eparams = new JSONClass();
		eparams.Add("event_name",new JSONData("qu_item"));
		eparams.Add("v1",new JSONData(AY_GTA.TrackeventGetEventFrom()));
		eparams.Add("v2",new JSONData(quIdx+1));
		eparams.Add("v3",new JSONData(selectedIdx + 1));
		AY_GTA.TrackEvent(eparams);
	}

	public static void TrackQuestionnaireCmpl(string fromBtnName,int cmplCount,int completed)
	{
		// 问卷完成度
		JSONNode eparams = new JSONClass();
		eparams.Add("event_name",new JSONData("qu_complete"));
		eparams.Add("v1",new JSONData(AY_GTA.TrackeventGetEventFrom()));
		eparams.Add("v2",new JSONData(completed));
		eparams.Add("v3",new JSONData(fromBtnName));
		eparams.Add("v4",new JSONData(cmplCount));
		AY_GTA.TrackEvent(eparams);
	}

	/// <summary>
	/// Stores QuCmpl with an immediate save so that RequireShowQuestionnaire returns false from
	/// then on.
	/// </summary>
	public static void HandleQuestionnaireCmpl()
	{
		int reward = AY_Data.GetInt("appparams","qu_reward",ParamsUtils.GetDefault<int>("qu_reward"));
		HintMgr.IncreaseHint(reward,AY_ItemMgr.GET_ITEM_SOURCE_QU_REWARD,reward+"_0",0.017f);
		AY_Data.SetBool("apprecorder","QuCmpl",true,true);
	}

	/// <summary>
	/// 判断在此Level是否需要推送评分panel
	/// </summary>
	/// <returns><c>true</c> if this instance require show rate; otherwise, <c>false</c>.</returns>
	public static bool RequireShowRate(int mainlevel,bool isChangeTest = true)
	{

		// The test flag overrides everything else. After a click on either the rate button or the
		// email button, no pack shows the prompt again.
		if (GameApp.player._rate_test)
		{
			if (isChangeTest)
				GameApp.player._rate_test = false;
			return true;
		}

		if (AY_Data.GetBool("apprecorder",RecordKey.HaveClickRate,false) || AY_Data.GetBool("apprecorder",RecordKey.HaveClickEmailWithRate,false))
			return false;
		return requireRatePacks.IndexOf(mainlevel) > -1;
	}

	public static void HandleRateBtnClicked(string fromBtnName)
	{
		RalbeVex.Public.AY_Data.SetBool("apprecorder",RecordKey.HaveClickRate,true,saveNow:true);
		AY_RalbeVex.RateApp();
	}

	public static void HandleEmailBtnClickedWithRate()
	{
		RalbeVex.Public.AY_Data.SetBool("apprecorder",RecordKey.HaveClickEmailWithRate,true,saveNow:true);
		AY_WebView.ShowSupport();
	}
}
