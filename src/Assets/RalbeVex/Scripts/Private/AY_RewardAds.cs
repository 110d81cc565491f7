using RalbeVex.Public;

namespace RalbeVex.Private
{
	// where rewarded-video results end: the game hears them as an event (data: the reward, or null when not earned)
	public static class AY_RewardAds
	{
		public const string EVENT_REWARD_AD_COMPLETE = "rewardad_complete";

		public static void OnRewardAdComplete(int ret, AdsReward adsReward)
		{
			AY_DebugForAY.LogFormat("ads", "OnRewardAdComplete ret: {0} reward: {1} {2}", ret,
				adsReward != null ? adsReward.Type : string.Empty, adsReward != null ? adsReward.Amount : 0);
			AY_EventDispatcher.Instance.Dispatch(EVENT_REWARD_AD_COMPLETE, ret == 0 ? adsReward : null);
		}
	}
}
