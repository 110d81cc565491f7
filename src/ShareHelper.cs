/*
 * Starts a Facebook or Twitter share and reports back through a callback of (shared, rewarded).
 * Share with a reward sets a per-platform flag in "apprecorder" on every successful share.
 * ShareStage sets a per-stage flag and reports a reward only the first time that stage is shared
 * successfully. Flags are written through GameApp.player.SetMeData with an immediate save.
 */
using RalbeVex.Public;
using UnityEngine;

public class ShareHelper
{
	public enum Platform
	{
		Facebook,
		Twitter,
	}
	// hasReward 加以区分回调callback的情况是否影响拿奖励
	public static void Share(Platform platform = Platform.Facebook,bool hasReward = false,System.Action<bool,bool> callback = null)
	{
		// Without a reward, the share has no callback and the caller gets (true, false) at once,
		// whatever the outcome. With a reward, the callback fires only on success, as (true,
		// true), and not at all on failure.
		if (platform == Platform.Facebook)
		{
			if (!hasReward)
			{
				RalbeVex.Public.AY_Share.ShareWithFacebook(null,"app");
				if (callback != null) callback(true,false);
			}
			else
			{
				RalbeVex.Public.AY_Share.ShareWithFacebook((result)=>
					{
						if (result == AY_Share.RESULT_CODE_SUCCESSED)
						{
							GameApp.player.SetMeData("apprecorder",RecordKey.FBShareOnce,true,saveNow:true);
							if (callback != null) callback(true,true);
						}
					},"app");
			}
		}
		else if (platform == Platform.Twitter)
		{
			// Follows the same pattern as Facebook, using the localized "TwitterShareMessage"
			// text.
			if (!hasReward)
			{
				RalbeVex.Public.AY_Share.ShareWithTwitter(AY_Localization.GetText("TwitterShareMessage"),null,"app");
				if (callback != null) callback(true,false);
			}
			else
			{
				RalbeVex.Public.AY_Share.ShareWithTwitter(AY_Localization.GetText("TwitterShareMessage"),(result)=>
					{
						if (result == AY_Share.RESULT_CODE_SUCCESSED)
						{
							GameApp.player.SetMeData("apprecorder",RecordKey.TwitterShareOnce,true,saveNow:true);
							if (callback != null) callback(true,true);
						}
					},"app");
			}
		}
	}

	/// <summary>
	/// Unlike Share, the callback here fires for every result. For example, the first successful
	/// share of stage 3 sets "ShareIndex3" and reports (true, true). A repeat reports (true,
	/// false), and a failure reports (false, false).
	/// </summary>
	public static void ShareStage(Platform platform = Platform.Facebook,int stageIndex = 1,System.Action<bool,bool> callback = null)
	{
		if (platform == Platform.Twitter)
		{
			RalbeVex.Public.AY_Share.ShareWithTwitter(AY_Localization.GetText("TwitterShareMessage"),(result)=>
				{
					bool tobeRewarded = false;
					if (result == AY_Share.RESULT_CODE_SUCCESSED && !GameApp.player.GetMeData("apprecorder",RecordKey.ShareStage + stageIndex,false))
					{
						GameApp.player.SetMeData("apprecorder",RecordKey.ShareStage + stageIndex,true,saveNow:true);
						tobeRewarded = true;
					}
					if (callback != null) callback(result==AY_Share.RESULT_CODE_SUCCESSED,tobeRewarded);
				},"app");
		}
		else if (platform == Platform.Facebook)
		{
			RalbeVex.Public.AY_Share.ShareWithFacebook((result)=>
				{
					bool tobeRewarded = false;
					if (result == AY_Share.RESULT_CODE_SUCCESSED && !GameApp.player.GetMeData("apprecorder",RecordKey.ShareStage + stageIndex,false))
					{
						GameApp.player.SetMeData("apprecorder",RecordKey.ShareStage + stageIndex,true,saveNow:true);
						tobeRewarded = true;
					}
					if (callback != null) callback(result==AY_Share.RESULT_CODE_SUCCESSED,tobeRewarded);
				},"app");
		}
	}

}
