/*
 * Keeps the player's level progress in two recorder copies, one saved locally through AY_Data and
 * one mirrored to per-user Facebook data, and turns each level win into a LevelWinInfo result.
 * InitData or GetLocalRecoder must run first, because every local save writes all three recorder
 * fields back and would otherwise overwrite stored progress with the recorder defaults. Every win
 * handler records analytics, shows an interstitial and keeps its result as lastLevelWinInfo. The
 * normal and daily handlers may also grant hints and save progress. The class also wraps typed
 * AY_Data reads and writes and one-time event flags kept under "eventrecorder".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalbeVex.Public;

public class Player
{

	/// <summary>
	/// Only Level is posted and read back for this copy. Its daily fields are compared against and
	/// raised, but they are held in memory only.
	/// </summary>
	PlayerRecoder remoteRecoder = new PlayerRecoder();

	PlayerRecoder localRecoder = new PlayerRecoder();

	/// <summary>
	/// Holds string values keyed "category_key", written by UpdateRemoteCache when GetMeRemoteData
	/// stores a default.
	/// </summary>
	Dictionary<string,DataEntity> remoteCache = new Dictionary<string, DataEntity>();

	/// <summary>
	/// HandleNormalLevelUp advances the level only while this holds -1.
	/// </summary>
	public int _showlevel_test = -1; // 选择关卡test，无等级

	public bool _win_main_panel_test;// 完成rank界面 test

	public bool _win_all_panel_test;// 完成面板 test

	public bool _rate_test;//rate面板 test

	public bool _qu_test;

	public bool _non_invitable_friends_test;

	public bool _onekey_test;
	#region ID
	public string fbId
	{
		get
		{
			return AY_Facebook.me.fbId;
		}
	}
	public bool IsFBConnected()
	{
		return AY_Facebook.IsConnected ();
	}


	#endregion

	#region 等级管理

	LevelMgr levelMgr { get { return GameApp.levelMgr; } }

	public int TopLevel 
	{ 
		get 
		{ 
			return localRecoder.Level;
		} 
	}
	public int TopMainLevel 
	{ 
		get 
		{ 
			return levelMgr.ConvertToPack(TopLevel); 
		} 
	}
	public int TopSubLevel 
	{ 
		get 
		{ 
			return levelMgr.ConvertToSubLevel(TopLevel); 
		} 
	}

	/// <summary>
	/// Takes the larger of the local and remote values, so progress seen on either side counts.
	/// </summary>
	public int DailyTopReachedLevel
	{
		get
		{
			return Mathf.Max (this.localRecoder.DailyTopReachedLevel, remoteRecoder.DailyTopReachedLevel);
		}
	}

	public int DailyTopFinishedLevel
	{
		get
		{
			return Mathf.Max (this.localRecoder.DailyTopFinishedLevel, remoteRecoder.DailyTopFinishedLevel);
		}
	}

	LevelWinInfo _lastLevelWinInfo;
	public LevelWinInfo lastLevelWinInfo
	{
		get
		{
			return _lastLevelWinInfo;
		}
	}

	/// <summary>
	/// The selection is kept as pack and sub-level, and SelectedLevel rebuilds the flat number from
	/// them on each read.
	/// </summary>
	int selectedMainLevel;
	int selectedSubLevel;
	public int SelectedLevel 
	{
		get
		{
			return levelMgr.ConvertToLevel (SelectedMainLevel, selectedSubLevel);
		}
	}

	private void SetSelectedLevel(int level)
	{
		levelMgr.ConvertToPackAndSubLevel (level, out selectedMainLevel, out selectedSubLevel);
	}
	public int SelectedMainLevel
	{
		set 
		{ 
			selectedMainLevel = value;
		}
		get
		{
			return selectedMainLevel;
		}
	}
	public int SelectedSubLevel
	{
		set
		{
			selectedSubLevel = value;
		}
		get
		{
			return selectedSubLevel;
		}
	}
	/// <summary>
	/// Moves the selection forward by count. The stored top level is raised only when the new
	/// selection is beyond it, so replaying an old level never lowers progress. The remote Level is
	/// then copied from the local one whenever they differ. With saveNow false, nothing is written
	/// or posted.
	/// </summary>
	void IncreaseLevel(int count = 1,bool saveNow = true)
	{
		// 进入下一关过程
		SetSelectedLevel (SelectedLevel + count); 
		if (SelectedLevel > localRecoder.Level)
		{
			localRecoder.Level = SelectedLevel;
			if (saveNow)
				SaveRecoderToLocal ();
		}
		if (remoteRecoder.Level != localRecoder.Level)
		{
			remoteRecoder.Level = localRecoder.Level;
			if (saveNow)
				PostRecoderToRemote ();
		}
	}
	/// <summary>
	/// A selection equal to the top level counts as new, because after a first clear the top level
	/// is raised to the next level. For example, winning level 5 with TopLevel 5 is a first clear.
	/// </summary>
	public bool IsNewLevel()
	{
		return SelectedLevel >= TopLevel;
	}

	bool IsAllLevelFinished()
	{
		return SelectedLevel >= GameApp.levelMgr.levelCount;
	}
	bool IsMainLevelFinished()
	{
		return GameApp.levelMgr.IsLastLevelOfPack(SelectedLevel);
	}

	/// <summary>
	/// This check and IsCurrentDailyLevelStrange compare only against the local reached value.
	/// </summary>
	public bool IsCurrentDailyLevelUnReached()
	{
		return (levelMgr.CurrentDailyLevel > localRecoder.DailyTopReachedLevel);
	}

	public bool IsCurrentDailyLevelStrange()
	{
		return levelMgr.CurrentDailyLevel < localRecoder.DailyTopReachedLevel;
	}

	/// <summary>
	/// Raises each copy separately and only upward. Each copy is saved or posted only when it
	/// changes.
	/// </summary>
	public void SaveDailyTopReachedLevel()
	{
		if (levelMgr.CurrentDailyLevel > localRecoder.DailyTopReachedLevel)
		{
			localRecoder.DailyTopReachedLevel = levelMgr.CurrentDailyLevel;
			this.SaveRecoderToLocal ();
		}

		if (levelMgr.CurrentDailyLevel > this.remoteRecoder.DailyTopReachedLevel)
		{
			this.remoteRecoder.DailyTopReachedLevel = levelMgr.CurrentDailyLevel;
			this.PostRecoderToRemote ();
		}
	}

	/// <summary>
	/// A daily level pays out only when it is beyond the finished level of both copies, so a win
	/// already recorded on either side is not rewarded again.
	/// </summary>
	private bool isRewardDailyLevel(int dailyLevel)
	{
		return dailyLevel > this.localRecoder.DailyTopFinishedLevel && dailyLevel > this.remoteRecoder.DailyTopFinishedLevel;
	}

	public void SaveDailyTopFinishedLevel(int saveDailyLevel)
	{
		if (saveDailyLevel > this.localRecoder.DailyTopFinishedLevel)
		{
			this.localRecoder.DailyTopFinishedLevel = saveDailyLevel;
			this.SaveRecoderToLocal ();
		}

		if (saveDailyLevel > this.remoteRecoder.DailyTopFinishedLevel)
		{
			this.remoteRecoder.DailyTopFinishedLevel = saveDailyLevel;
			this.PostRecoderToRemote ();
		}
	}


	// ------分享出来的游戏关卡------
	string _fetchedPuzzleID;
	/// <summary>
	/// HandleFetchedLevelWin reports the pass with this id, so it must hold the played puzzle's id
	/// before that call.
	/// </summary>
	public string fetchedPuzzleID
	{
		get
		{
			return _fetchedPuzzleID;
		}
		set
		{
			_fetchedPuzzleID = value;
		}
	}

	public int fetchedPuzzleID_Base10
	{
		get
		{
			return GameUtils.Base32To10 (_fetchedPuzzleID);
		}
	}

	LevelInfo _fetchedPuzzle;
	public LevelInfo fetchedPuzzle
	{
		get
		{
			return _fetchedPuzzle;
		}
		set
		{
			_fetchedPuzzle = value;
		}
	}

	/// <summary>
	/// The result is filled from the selection before IncreaseLevel moves it, so it describes the
	/// level just won. The default packRewardAlertDelay is passed to HintMgr for the pack reward
	/// alert.
	/// </summary>
	public LevelWinInfo HandleNormalLevelUp(int tryPressCount,int mapsize,float packRewardAlertDelay=0.017f)
	{
		LevelWinInfo info = new LevelWinInfo ();
		info.Mode = 0;
		// 关卡信息
		info.SelectedLevel = this.SelectedLevel;
		info.SelectedSubLevel = SelectedSubLevel;
		info.SelectedMainLevel = SelectedMainLevel;
		info.IsNewLevel = IsNewLevel ();
		info.IsMainLevelFinished = IsMainLevelFinished ();
		info.IsAllLevelFinished = IsAllLevelFinished();
		levelMgr.ScoreGetByLevel (SelectedMainLevel, SelectedSubLevel, out info.Score [0], out info.Score [1]);

		// -------------------经过Main关卡的发放奖励----------------------
		if (!this.IsAllLevelFinished () && info.IsNewLevel && info.IsMainLevelFinished)
		{
			string reward_per = AY_Data.GetString("appparams","levelup_reward_per",ParamsUtils.GetDefault<string>("levelup_reward_per"));
			// The setting has the form "begin-interval", and a single number serves as both. For
			// example, "3-2" rewards packs 3, 5 and 7, while "4" rewards packs 4, 8 and 12. A part
			// that fails to parse becomes 0 and is raised to 1 below.
			string[] reward_per_part = reward_per.Split(new char[]{'-'},StringSplitOptions.RemoveEmptyEntries);
			int reward_begin = 1;
			int reward_interval = 1;
			if (reward_per_part.Length >= 1)
			{
				int.TryParse(reward_per_part[0],out reward_begin);
				int.TryParse(reward_per_part[0],out reward_interval);
			}

			if (reward_per_part.Length >= 2)
			{
				int.TryParse(reward_per_part[0],out reward_begin);
				int.TryParse(reward_per_part[1],out reward_interval);
			}

			reward_begin = Mathf.Max(1,reward_begin);
			// 避免出现interval为0的情况
			reward_interval = Mathf.Max(1,reward_interval);

			// With begin 3 and interval 2, pack 5 gives (5-3)%2 == 0 and is rewarded, pack 4 is
			// not, and packs below 3 never pay.
			if (this.SelectedMainLevel >= reward_begin)
			{
				if (this.SelectedMainLevel == reward_begin || (this.SelectedMainLevel - reward_begin) % reward_interval == 0)
				{
					info.HasMainLevelReward = true;
					int reward = AY_Data.GetInt("appparams","levelup_reward",ParamsUtils.GetDefault<int>("levelup_reward"));
					HintMgr.IncreaseHint (reward,AY_ItemMgr.GET_ITEM_SOURCE_PASS_LEVEL,reward+"_0",packRewardAlertDelay);
				}
			}

		}

		// -----------------------------------------------------------------
		AY_GTA.TrackeventLevelEnd (AY_GTA.LevelEndStatus.Successed, mapsize, tryPressCount, SelectedLevel);

		// This runs before IncreaseLevel raises TopLevel, so TopMainLevel still refers to the pack
		// of the old top level.
		if (IsNewLevel () && IsMainLevelFinished ())
		{
			AY_GTA.TrackeventStageUnlock (string.Format("{0}_{1}",this.TopMainLevel + 1, AY_Localization.GetText ("MainLevelN" + (this.TopMainLevel + 1), "FinishGame")), "0", "3");
		}


		// 有限制的重复玩，切换关卡
		if (GameApp.player._showlevel_test == -1)
			IncreaseLevel ();

		ADHelper.ShowADInterstitial ();

		_lastLevelWinInfo = info;
		return info;
	}

	/// <summary>
	/// dailyLevel 为真实的dailyLevel值。
	/// </summary>
	/// <param name="dailyLevel">Daily level.</param>
	/// <param name="mapSize">Map size.</param>
	/// <param name="tryPressCount">Try press count.</param>
	public LevelWinInfo HandleDailyLevelWin(int dailyLevel,int mapSize,int tryPressCount)
	{
		LevelWinInfo info = new LevelWinInfo ();
		info.Mode = 1;
		info.SelectedLevel = dailyLevel;
		info.SelectedSubLevel = 0;
		info.SelectedMainLevel = 0;
		info.IsNewLevel = false;
		info.IsMainLevelFinished = false;
		info.IsAllLevelFinished = false;
		// 可能会出现这种情况，手机上打开了两个同号的游戏，或者云端的时间有问题。
		if (isRewardDailyLevel (dailyLevel))
		{
			int value = AY_Data.GetInt ("appparams", "dp_reward_hint", ParamsUtils.GetDefault<int> ("dp_reward_hint"));
			HintMgr.IncreaseHint (value, AY_ItemMgr.GET_ITEM_SOURCE_DAILY_PUZZLE, value + "_0");
		}
		// 存储完成
		SaveDailyTopFinishedLevel (dailyLevel);
		NotificationMgr.ModifyDailyNotificationOnDailyFinished ();
		AY_GTA.TrackeventLevelEnd (AY_GTA.LevelEndStatus.Successed, mapSize, tryPressCount,0);

		ADHelper.ShowADInterstitial ();

		_lastLevelWinInfo = info;

		return info;
	}

	/// <summary>
	/// Leaves progress unchanged, so only analytics and the server pass count record the win. The
	/// pass is sent with a null callback, so its outcome is not waited on.
	/// </summary>
	public LevelWinInfo HandleFetchedLevelWin( int mapSize, int tryPressCount)
	{
		LevelWinInfo info = new LevelWinInfo ();
		info.Mode = 2;

		info.SelectedLevel = 0;
		info.SelectedSubLevel = 0;
		info.SelectedMainLevel = 0;
		info.IsNewLevel = false;
		info.IsMainLevelFinished = false;
		info.IsAllLevelFinished = false;

		AY_GTA.TrackeventLevelEnd (AY_GTA.LevelEndStatus.Successed, mapSize, tryPressCount,0);

		// 服务器统计通过数
		AY_Puzzle.PassPuzzle(fetchedPuzzleID,null);

		ADHelper.ShowADInterstitial ();

		_lastLevelWinInfo = info;

		return info;
	}

	#endregion

	/// <summary>
	/// Mode 0 is a normal level, 1 is a daily level and 2 is a fetched puzzle. Score is filled only
	/// in mode 0; in the other modes it stays at two zeros.
	/// </summary>
	public class LevelWinInfo
	{
		/// <summary>
		/// mode为0时 level指 point
		/// mode为1时 level指 levelmgr的值
		/// mode为2时 对应fetch关卡
		/// </summary>
		public int Mode;
		public int SelectedLevel;
		public int SelectedSubLevel;
		public int SelectedMainLevel;
		public bool IsNewLevel;
		public bool IsMainLevelFinished;
		public bool IsAllLevelFinished;
		public bool HasMainLevelReward;
		public int[] Score = new int[2];
	}


	/// <summary>
	/// Checks run in this order. It returns 3 when the daily level is not reasonable. When the
	/// daily level is effective, it returns 0 if that level is beyond the local reached level, else
	/// 1. Otherwise it returns 4 if the level is below the reached level, 2 if the current level is
	/// finished, and 5 if neither holds.
	/// </summary>
	public int GetDailyLevelState()
	{
		int returnValue = 0;
		if (!levelMgr.IsReasonableDailyLevel)
		{
			returnValue = 3;
		}
		else if (levelMgr.IsEffectiveDailyLevel)
		{
			if (this.IsCurrentDailyLevelUnReached ())
			{
				returnValue = 0;
			}
			else
			{
				returnValue = 1;
			}
		}
		else
		{
			returnValue = 5;
			if (this.IsCurrentDailyLevelStrange ())
			{
				returnValue = 4;
			}
			else if (levelMgr.IsCurrentLevelFinished)
			{
				returnValue = 2;
			}
		}
		return returnValue;
	}

	/// <summary>
	/// A missing record (default "n") gives unsolved with zero hints, and a last character of '1'
	/// marks the level solved. Records not starting with 'q' sum the digits in the first Length/2 -
	/// 1 characters. For example, "3102000001" sums "3102" to 6, and a non-digit in that range
	/// makes int.Parse throw. Records starting with 'q' are split on '_' and entries 1 through
	/// (parts - 3) / 2 are summed. For example, "q_2_1_0_0_0_1" has 7 parts and sums 2 and 1 to 3.
	/// </summary>
	public void HintGetLevelUsedCount(string levelCateg,int level,out bool isSolved,out int hintCount)
	{
		hintCount = 0;
		isSolved = false;
		string src = RalbeVex.Public.AY_Data.GetString(levelCateg,level.ToString(),"n");
		if (src != "n")
		{
			isSolved = src[src.Length - 1] == '1';
			hintCount = 0;
			if (src[0] != 'q')
			{
				string part = src.Substring(0,src.Length / 2 - 1);
				for (int idx = 0 ; idx < part.Length ; idx++)
				{
					hintCount += int.Parse(part[idx].ToString());
				}
			}
			else
			{
				string[] parts = src.Split(new char[]{'_'});
				for (int idx = 0 ; idx < (parts.Length - 3) / 2 ; idx ++)
				{
					hintCount += int.Parse(parts[idx+1]);
				}
			}
		}
	}
		
	public void HintGetLevelUsedCount(int mainLevel,int subLevel,out bool isSolved,out int hintCount)
	{
		int level = GameApp.levelMgr.ConvertToLevel(mainLevel,subLevel);
		HintGetLevelUsedCount("hintrecorder",level,out isSolved,out hintCount);
	}

	#region 数据操作

	/// <summary>
	/// Only the last write flushes, so all three values go out in one save.
	/// </summary>
	void SaveRecoderToLocal()
	{
		AY_Data.SetInt("apprecorder", "Level",localRecoder.Level,saveNow:false);
		AY_Data.SetInt("apprecorder","DailyTopReachedLevel",localRecoder.DailyTopReachedLevel,saveNow:false);
		AY_Data.SetInt("apprecorder","DailyTopFinishedLevel",localRecoder.DailyTopFinishedLevel,saveNow:true);
	}

	/// <summary>
	/// When the first-run flag in "eventrecorder" is unset, this seeds Level 1 and the LevelMgr
	/// initial daily values. It then loads all three fields, falling back to those same defaults.
	/// </summary>
	public void GetLocalRecoder()
	{
		
		// 第一次进入进行初始化
		if (!AY_Data.GetBool("eventrecorder","FirstRun"))
		{
			AY_Data.SetBool ("eventrecorder", "FirstRun", true,saveNow:true);
			AY_Data.SetInt ("apprecorder", "Level", 1, true);
			AY_Data.SetInt("apprecorder","DailyTopReachedLevel",levelMgr.InitTopReachedLevel,saveNow:true);
			AY_Data.SetInt("apprecorder","DailyTopFinishedLevel",levelMgr.InitTopFinishedLevel,saveNow:true);
		}

		localRecoder.Level = RalbeVex.Public.AY_Data.GetInt ("apprecorder", "Level",1);
		localRecoder.DailyTopReachedLevel = RalbeVex.Public.AY_Data.GetInt("apprecorder","DailyTopReachedLevel",levelMgr.InitTopReachedLevel);
		localRecoder.DailyTopFinishedLevel = RalbeVex.Public.AY_Data.GetInt("apprecorder","DailyTopFinishedLevel",levelMgr.InitTopFinishedLevel);
	}

	/// <summary>
	/// When the version before the update is below process_fix_ver, adds one to the stored Level,
	/// with a missing Level read as 0 and so becoming 1. It then reloads the local recorder so
	/// memory matches storage.
	/// </summary>
	public void TryFixProcess()
	{
		int ver = AY_Data.GetInt("gameparams","process_fix_ver",ParamsUtils.GetDefault<int>("process_fix_ver"));
		// 升级到ver版本时，版本升级前为ver-1
		if (AY_RalbeVex.GetVersionBeforeUpdate() < ver)
		{
			AY_Data.SetInt("apprecorder", "Level", AY_Data.GetInt("apprecorder", "Level", 0) + 1,true);
			// 修正当前Level
			this.GetLocalRecoder();
		}
	}

	/// <summary>
	/// Posts only Level, sent as remoteRecoder.Level minus one, and sends nothing without a
	/// Facebook user id.
	/// </summary>
	void PostRecoderToRemote()
	{
		if(AY_Facebook.GetUserId() != null)
		{
			Dictionary<string,int> dict = new Dictionary<string, int>();
			dict.Add("Level", remoteRecoder.Level-1);
			AY_Api.SetLargeFBData(AY_Facebook.GetUserId(), dict,"levelend","");
		}
	}
		

	/// <summary>
	/// An empty reply resets the remote Level to 1 and reports false. Otherwise the reply is read
	/// at response.&lt;fbId&gt;.Level. If the connection check fails, the remote recorder is left
	/// unchanged and the callback gets false.
	/// </summary>
	public void GetRemoteRecoder(Action<bool> callback = null)
	{		
		AY_Facebook.CheckConnect((success=>
		{
			if (success)
			{
				List<String> friends = new List<string>{AY_Facebook.me.fbId};
				List<String> keys = new List<string>{"Level"};			
				AY_Api.GetFBData(friends,keys,(JsnString=>
				{
					if (string.IsNullOrEmpty(JsnString))
					{
						this.remoteRecoder.Level = 1;
						if (callback != null) callback(false);
					}
					else
					{
						var jnode = SimpleJSON.JSONNode.Parse(JsnString);
						remoteRecoder.Level = jnode["response"][AY_Facebook.me.fbId]["Level"].AsInt;
						if (callback != null) callback(true);
					}

				} ));	
			}
			else if (callback != null)
				callback(false);
		} ));
	}
		
	/// <summary>
	/// With requireRemote, the local load waits for the remote request and runs whatever its
	/// outcome, and the callback gets the remote result. Otherwise the local load runs at once and
	/// the callback gets true.
	/// </summary>
	public void InitData(bool requireRemote = false,Action<bool> callback = null)
	{
		if (requireRemote)
		{
			GetRemoteRecoder(success=>
			{
				GetLocalRecoder();
				if(callback != null) callback(success);
			});
		}
		else
		{
			GetLocalRecoder();
			if(callback != null) callback(true);
		}
	}

	/// <summary>
	/// Updates an existing entry in place, so each key appears once.
	/// </summary>
	void UpdateRemoteCache(string key,string value)
	{
		if (remoteCache.ContainsKey (key))
			remoteCache [key].value = value;
		else
			remoteCache.Add (key, new DataEntity (value));
	}

	/// <summary>
	/// 设置meData（只保存到本地，耗时性能最优）
	/// </summary>
	/// <param name="category">Category.</param>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	/// <param name="saveNow">If set to <c>true</c> save now.</param>
	public void SetMeData<T>(string category,string key,T value,bool saveNow = true)
	{
		// Types other than bool, int, float and string are silently not written. The cast through
		// object is what turns the generic value into the concrete type.
		if (typeof(T) == typeof(bool))
		{
			AY_Data.SetBool (category, key, (bool)(object)value, saveNow);
		}
		else if (typeof(T) == typeof(int))
		{
			AY_Data.SetInt (category, key, (int)(object)value, saveNow);
		}
		else if (typeof(T) == typeof(float))
		{
			AY_Data.SetFloat (category, key, (float)(object)value, saveNow);
		}
		else if (typeof(T) == typeof(string))
		{
			AY_Data.SetString (category, key, (string)(object)value, saveNow);
		}
	}

	/// <summary>
	/// Returns default(T) for unsupported types without reading storage.
	/// </summary>
	public T GetMeData<T>(string category,string key,T defaultValue)
	{
		if (typeof(T) == typeof(bool))
		{
			return (T)(object)AY_Data.GetBool (category, key, (bool)(object)defaultValue);
		}
		else if (typeof(T) == typeof(int))
		{
			return (T)(object)AY_Data.GetInt (category, key, (int)(object)defaultValue);
		}
		else if (typeof(T) == typeof(float))
		{
			return (T)(object)AY_Data.GetFloat (category, key, (float)(object)defaultValue);
		}
		else if (typeof(T) == typeof(string))
		{
			return (T)(object)AY_Data.GetString (category, key, (string)(object)defaultValue);
		}

		return default(T);
	}

	/// <summary>
	/// 获取MeData 如果本地获取能够获取到恰好为默认值 则会先获取远端
	/// </summary>
	/// <param name="category">Category.</param>
	/// <param name="key">Key.</param>
	/// <param name="defaultValue">Default value.</param>
	/// <param name="callback">Callback.</param>
	public void GetMeRemoteData<T>(string category,string key,T defaultValue,Action<bool,T> callback)
	{

		// Server keys join category and key with '_', as in "eventrecorder_FirstRun". A null reply
		// reports failure with default(T). An empty response writes the default to the cache and
		// the server, with bools as "1" or "0", and returns it as success. Otherwise the value is
		// converted by DataEntity, where unparsable numbers become 0.
		string remoteKey = category + "_" + key;
		List<String> friends = new List<string>{AY_Facebook.me.fbId};
		List<String> keys = new List<string>{remoteKey};
		AY_Api.GetFBData(friends,keys,(JsnString=>
		{
			if (JsnString == null)
			{
				if (callback != null) callback(false,default(T));
			}
			else
			{
				var jnode = SimpleJSON.JSONNode.Parse(JsnString);
				// Response中没有相应的key，
				T value = default(T);
				if (jnode["response"].Count == 0)
				{
					string valueString = string.Empty;
					if (typeof(T) == typeof(bool))
					{
						valueString = (bool)(object)defaultValue == true?"1":"0";
					}
					else
					{
						valueString = defaultValue.ToString();
					}
					UpdateRemoteCache(remoteKey,valueString);
					AY_Api.SetFBData(AY_Facebook.me.fbId,new Dictionary<string,string>{{remoteKey,valueString}});
					value = defaultValue;
				}
				else
				{
					string valueString = (string)jnode["response"][AY_Facebook.me.fbId][remoteKey];
					if (typeof(T) == typeof(bool))
					{
						value = (T)(object)DataEntity.ToBool(valueString);
					}
					else if (typeof(T) == typeof(int))
					{
						value = (T)(object)DataEntity.ToInt(valueString);
					}
					else if (typeof(T) == typeof(float))
					{
						value = (T)(object)DataEntity.ToFloat(valueString);
					}
					else if (typeof(T) == typeof(string))
					{
						value = (T)(object)valueString;
					}
				}
				if (callback != null) callback(true,value);
			}
		}));
	}

	/// <summary>
	/// The flag is set only after the action returns, so an exception inside the action leaves it
	/// unset and the action runs again next time.
	/// </summary>
	public void ConditionEvent(string eventName,Action conditionEvent)
	{
		bool hasBeginEvent = this.GetMeData ("eventrecorder", eventName, false);

		if (!hasBeginEvent )
		{
			conditionEvent ();
			this.SetMeData ("eventrecorder", eventName, true);
		}
	}

	// isBoolcallback为了解决可能的函数名冲突，无用参数
	public void ConditionEvent(string eventName,Func<bool> conditionEvent,int isBoolcallback)
	{
		// The predicate is called only while the flag is unset. The flag is set only when the
		// predicate returns true, so later calls retry until it does.
		bool hasBeginEvent = this.GetMeData ("eventrecorder", eventName, false);

		if (!hasBeginEvent  && conditionEvent() == true)
		{
			this.SetMeData ("eventrecorder", eventName, true);
		}
	}
	#endregion
	/// <summary>
	/// For null input, the converters return false, 0, 0 or null.
	/// </summary>
	public class DataEntity
	{
		public string value;

		public DataEntity(string value = null)
		{
			this.value = value;
		}

		/// <summary>
		/// Accepts "1" or "true" in any casing; every other string is false.
		/// </summary>
		public static bool ToBool(object data)
		{
			bool returnValue = false;

			if (data != null)
			{
				if (data.ToString() == "1" || ((string)data).ToLower() == "true")
				{
					returnValue = true;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// A failed parse leaves 0, so "abc" and "" both read as 0.
		/// </summary>
		public static int ToInt(object data)
		{
			int returnValue = 0;
			if (data != null)
			{
				int.TryParse((string)data,out returnValue);
			}
			return returnValue;
		}


		public static float ToFloat(object data)
		{
			float returnValue = 0;
			if (data != null)
			{

				float.TryParse ((string)data, out returnValue);
			}
			return returnValue;
		}

		public static string ToString(object data)
		{
			string returnValue = null;
			if (data != null)
			{
				returnValue = (string)data;
			}
			return returnValue;
		}

		public int AsInt
		{
			get
			{
				return ToInt (value);
			}
		}

		public bool AsBool
		{
			get
			{
				return ToBool (value);
			}
		}

		public string AsString
		{
			get
			{
				return ToString (value);
			}
		}

		public float AsFloat
		{
			get
			{
				return ToFloat (value);
			}
		}
	}

	/// <summary>
	/// The defaults of Level 1, daily reached 1 and daily finished 0 hold until GetLocalRecoder or
	/// GetRemoteRecoder overwrite them.
	/// </summary>
	public class PlayerRecoder
	{
		public int Level = 1;
		public int DailyTopReachedLevel = 1;
		public int DailyTopFinishedLevel = 0; // 每日挑战最佳完成关卡
		public int MainLevel
		{
			get
			{
				return GameApp.levelMgr.ConvertToPack (Level);
			}
		}

		public int SubLevel
		{
			get
			{
				return GameApp.levelMgr.ConvertToSubLevel (Level);
			}
		}
	}
}
