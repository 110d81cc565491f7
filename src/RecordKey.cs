/*
 * Holds the string keys under which flags and progress values are stored. Storage uses each
 * constant's value rather than its name, so changing a value orphans existing data. For example,
 * StuckMention stores under "StackMention".
 */
using UnityEngine;

public abstract class RecordKey
{
	public const string Level = "Level";

	public const string DailyTopReachedLevel = "DailyTopReachedLevel";
	
	public const string DailyTopFinishedLevel = "DailyTopFinishedLevel";
	// 供globalConfig类检查版本升级使用，具体的值根据需求更改含义
	public const string VersionRun = "VersionRun";

	public const string QuCmpl = "QuCmpl";

	public const string FirstRun = "FirstRun";

	public const string SwipeMention = "SwipeMention";

	public const string StuckMention = "StackMention";

	public const string FirstHTP = "FirstHTP";

	public const string SizeMention = "SizeMention";

	public const string NotificationRequestPop = "NotificationRequestPop";// 通知是否请求过授权

	public const string ExtraWordsShow = "ExtraWordsShow";

	public const string HaveClickRate = "HaveClickRate";

	public const string HaveClickEmailWithRate = "HaveClickEmailWithRate";

	public const string RateBPopTime = "RateBPopTime";

	public const string FBShareOnce = "FBShare";

	public const string TwitterShareOnce = "TwitterShare";


	/// <summary>
	/// ShareHelper appends the stage index, so stage 2 is stored as "ShareIndex2".
	/// </summary>
	public const string ShareStage = "ShareIndex";
}
