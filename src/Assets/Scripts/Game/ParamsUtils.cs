/*
 * Holds the names of configurable parameters and a built-in default for each, stored as text.
 * GetDefault returns a default as a string, int or float, and LevelMgr and NotificationMgr pass it
 * to AY_Data.GetString as the fallback value.
 */
using System.Collections.Generic;
using RalbeVex.Public;

// 参数client工具类
public abstract class ParamsUtils
{
    // 升级奖励光标个数
    public const string LEVELUP_REWARD = "levelup_reward";
    // 升级奖励光标个数
    public const string LEVELUP_REWARD_PER = "levelup_reward_per";
    // 自动光买保底检测——自动赠送光标个数
    public const string SA_GIFT_HINT = "sa_gift_hint";
    // 分享赠送光标个数
    public const string SHARE_GIFT_HINT = "share_gift_hint";
    // 每日一题奖励光标个数
    public const string DP_REWARD_HINT = "dp_reward_hint";
    // AY内置新手礼包光标个数
    public const string NT_GIFT_HINT = "nt_gift_hint";
    // 配置配额按钮是否可用
    public const string QU_ENABLE = "qu_enable";
    // 配额按钮配额
    public const string QU_REWARD = "qu_reward";

    // 每日一题推送提醒时间
    public const string DP_NT_T = "dp_nt_t";

    // 每日一题开始时间
    public const string DP_BEGIN = "dp_begin";
    // 每次更新的定值
    public const string PROCESS_FIX_VER = "process_fix_ver";

    // 服务器请求前期展示版本和中期展示版本
    public const string NT_REQSHOWN_VER = "nt_reqshown_ver";

    // 去评分提示的大关组
    public const string REQ_RATE_PACKS = "req_rate_packs";
    // 推送提示去评分的最小级数
    public const string REQ_NT_LEVEL = "req_nt_level";

    // 关卡尺寸自动选择提示
    public const string LEVEL_SIZE_PROMPT = "level_size_prompt";
    // 引导游戏关卡
    public const string TUTORIAL_LEVELS = "tutorial_levels";

    /// <summary>
    /// Each key constant above has exactly one entry; numbers are kept as text and converted when
    /// read.
    /// </summary>
    private static Dictionary<string, string> defaultVal = new Dictionary<string, string>()
    {
        { LEVELUP_REWARD, 3.ToString() }, 
        { LEVELUP_REWARD_PER, "1-1" }, 
        { SA_GIFT_HINT, 10.ToString() }, 
        { SHARE_GIFT_HINT, 3.ToString() }, 
        { DP_REWARD_HINT, 1.ToString() }, 
        { NT_GIFT_HINT, 1.ToString() }, 
        { QU_ENABLE, 1.ToString() }, 
        { QU_REWARD, 10.ToString() }, 

        { DP_BEGIN, "2016-02-24" }, 
        { DP_NT_T, "18:00" }, 
        { PROCESS_FIX_VER, "90" }, 

        { NT_REQSHOWN_VER, "90-90" }, 
        { REQ_RATE_PACKS, "3,6,9,12,18,25,30" }, 
        { REQ_NT_LEVEL, 5.ToString() }, 
        { LEVEL_SIZE_PROMPT, "4-5" }, 
        { TUTORIAL_LEVELS, 1.ToString() },
    };

    public static T GetDefault<T>(string key)
    {
        // A key that is not in the table throws KeyNotFoundException.
        string val = defaultVal[key];
        // Text that doesn't parse gives 0: GetDefault<int>(DP_NT_T) reads "18:00" and returns 0,
        // while GetDefault<int>(SA_GIFT_HINT) returns 10. Parsing a float follows the current
        // culture.
        if (typeof(T) == typeof(float))
        {
            float tmp;
            float.TryParse(val, out tmp);
            return (T)(object)tmp;
        }
        if (typeof(T) == typeof(int))
        {
            int tmp;
            int.TryParse(val, out tmp);
            return (T)(object)tmp;
        }
        // Any other T gets the raw string, so T must be a type a string can be cast to, such as
        // string, or the cast throws InvalidCastException.
        return (T)(object)val;
    }
}
