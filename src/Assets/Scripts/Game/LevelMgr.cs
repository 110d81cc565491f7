/*
 * Loads the pack definitions and the normal and daily level tables from resources. It maps between
 * an absolute level number and a 1-based pack plus sub-level, computes score ranges and a
 * displayed solve percentage, and derives the daily puzzle number from whole days elapsed since a
 * configurable start date. Init must run first, because it fills the pack arrays, the size groups
 * and levelDict that the other members read. The daily properties combine that day count with the
 * player's stored reached and finished daily levels.
 */
using Facebook.Unity;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using System.Globalization;
using RalbeVex.Public;

// 关卡管理类
public class LevelMgr
{
    // 大关列表
    public const string LEVEL_CATEG_NORMAL = "levels";
    public const string LEVEL_CATEG_DAILY = "levels_daily";
    public const string PACKS = "packs";

    private PackSizeInfo[] _packSizes;
    private PackInfo[] _packs;
    private Dictionary<string, SimpleJSON.JSONNode> levelDict = new Dictionary<string, SimpleJSON.JSONNode>();

    // 每日一题参考时间
    private System.DateTime referenceTime = new System.DateTime(2016, 2, 24);

    // 初始化
    public void Init()
    {
        // The start date comes from the gameparams setting, with the built-in default as fallback;
        // a value not exactly in yyyy-MM-dd form is replaced by the default date.
        string beginDay = AY_Data.GetString("gameparams", "dp_begin", ParamsUtils.GetDefault<string>("dp_begin"));
        string[] dateformat = { "yyyy-MM-dd" };
        try
        {
            referenceTime = System.DateTime.ParseExact(beginDay, dateformat, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
        catch
        {
            referenceTime = System.DateTime.ParseExact(ParamsUtils.GetDefault<string>("dp_begin"), dateformat, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        AY_Data.AddResourceCategory(PACKS, "Data/packs");
        AY_Data.AddResourceCategory(LEVEL_CATEG_NORMAL, "Data/levels");
        AY_Data.AddResourceCategory(LEVEL_CATEG_DAILY, "Data/levels_daily");

        SimpleJSON.JSONNode packsResNode = AY_Data.GetJsonNode(PACKS);
        List<PackInfo> packList = new List<PackInfo>();
        List<PackSizeInfo> sizesList = new List<PackSizeInfo>();
        foreach (SimpleJSON.JSONNode packNode in packsResNode.Childs)
        {
            PackInfo packInfo = new PackInfo();
            // A pack's level range is written like "21-40" and its size as "width,height".
            string[] levelval = packNode[LEVEL_CATEG_NORMAL].Value.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            string[] sizeval = packNode["size"].Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            packInfo.title = packNode["title"].Value;
            packInfo.desc = packNode["desc"].Value;
            packInfo.score = packNode["score"].AsInt;
            packInfo.size = new Vector2(int.Parse(sizeval[0]), int.Parse(sizeval[1]));
            foreach (string key in packNode.Keys)
            {
                // A key such as title_xx stores an alternate title under the text after the
                // six-character prefix, which GetSpecialMainLevelTitle reads back.
                if (key.StartsWith("title_"))
                    packInfo.specTitles.Add(key.Substring(6), packNode[key].Value);
            }
            PackSizeInfo packSizeInfo = null;
            // Packs are grouped by equal size, with groups in first-seen order; each group's packs
            // array is rebuilt to append the pack, so packs keep file order.
            foreach (PackSizeInfo sizeInfo in sizesList)
            {
                if (sizeInfo.value.Equals(packInfo.size))
                {
                    packSizeInfo = sizeInfo;
                    break;
                }
            }
            if (packSizeInfo == null)
            {
                packSizeInfo = new PackSizeInfo();
                packSizeInfo.value = packInfo.size;
                sizesList.Add(packSizeInfo);
            }
            List<PackInfo> tmpList = new List<PackInfo>(packSizeInfo.packs);
            tmpList.Add(packInfo);
            packSizeInfo.packs = tmpList.ToArray();
            // Without a two-part range the pack keeps the defaults of 1 to 1.
            if (levelval.Length > 1)
            {
                packInfo.levelBegin = int.Parse(levelval[0]);
                packInfo.levelEnd = int.Parse(levelval[1]);
            }
            packList.Add(packInfo);
        }
        _packs = packList.ToArray();
        _packSizes = sizesList.ToArray();

        // Both tables are JSON objects keyed by the level number as text, which GetLevelInfo
        // reads.
        levelDict[LEVEL_CATEG_NORMAL] = AY_Data.GetJsonNode(LEVEL_CATEG_NORMAL);
        levelDict[LEVEL_CATEG_DAILY] = AY_Data.GetJsonNode(LEVEL_CATEG_DAILY);
    }

    public PackSizeInfo[] packSizes
    {
        get
        {
            return _packSizes;

        }
    }

    public int packSizeCount
    {
        get
        {
            return _packSizes.Length;
        }
    }

    public int GetPackSizeIndex(PackInfo info)
    {
        int sizeIndex = -1;
        for (int i = 0; i < _packSizes.Length; i++)
        {
            PackInfo[] sizePacks = _packSizes[i].packs;
            for (int j = 0; j < sizePacks.Length; j++)
            {
                // Comparison is by reference, so only PackInfo objects taken from packs will
                // match; the result is -1 if none does.
                if (sizePacks[j] == info)
                {
                    sizeIndex = i;
                    break;
                }
            }
            if (sizeIndex > -1)
            {
                break;
            }
        }
        return sizeIndex;
    }

    public int GetPackSizeUnlocked(int level)
    {
        int pk = ConvertToPack(level);
        PackInfo info = _packs[pk - 1];
        // Gives the 1-based index of the size group that holds the level's pack.
        return GetPackSizeIndex(info) + 1;
    }

    public PackInfo[] packs
    {
        get
        {
            return _packs;
        }
    }

    public int packCount
    {
        get
        {
            return _packs.Length;
        }
    }

    public int GetPackUnlocked(int level)
    {
        return ConvertToPack(level);
    }

    public int GetPackIndex(PackInfo info)
    {
        int index = -1;
        for (int i = 0; i < _packs.Length; i++)
        {
            if (_packs[i] == info)
            {
                index = i;
                break;
            }
        }
        return index;
    }

    public int GetPackProcess(int pack, int level)
    {
        // Returns -2 when level is past the last normal level or pack comes before the level's
        // pack, the number of sub-levels before level when level is in pack, and -1 when pack
        // comes after the level's pack.
        if (level > GetLevelCount(LEVEL_CATEG_NORMAL))
        {
            return -2;
        }
        int pk, subLevel;
        ConvertToPackAndSubLevel(level, out pk, out subLevel);
        if (pack == pk)
        {
            return subLevel - 1;
        }
        else if (pack < pk)
        {
            return -2;
        }
        else
        {
            return -1;
        }
    }

    private int GetLevelCount(string categ = LEVEL_CATEG_NORMAL)
    {
        return levelDict[categ].Count;
    }

    public int levelCount
    {
        get
        {
            return GetLevelCount(LEVEL_CATEG_NORMAL);
        }
    }

    public int dailyLevelCount
    {
        get
        {
            return GetLevelCount(LEVEL_CATEG_DAILY);
        }
    }

    // 根据关卡，获取大关标题
    public string GetMainLevelTitle(int mainLevel)
    {
        return packs[mainLevel - 1].title;
    }

    public string GetSpecialMainLevelTitle(string tag, int mainLevel)
    {
        // mainLevel is 1-based, and the dictionary indexer throws KeyNotFoundException if that
        // pack had no title_ key for tag.
        return packs[mainLevel - 1].specTitles[tag];
    }

    // 根据关卡，获取小关卡关卡信息
    public SimpleJSON.JSONNode GetLevelInfo(string categ = LEVEL_CATEG_NORMAL, int level = 1)
    {
        // level is looked up as its decimal text, so level 12 reads key "12".
        return levelDict[categ][level.ToString()];
    }

    // 是否大关最后一关
    public bool IsLastLevelOfPack(int level)
    {
        int pack = ConvertToPack(level);
        return level == _packs[pack - 1].levelEnd;
    }

    // 把级数转大关
    public int ConvertToPack(int level)
    {
        int pack = 0;
        for (int i = 0; i < _packs.Length; i++)
        {
            // Picks the first pack whose inclusive range holds level, counting from 1; a level in
            // no range maps to the last pack. With packs 1–20 and 21–40, level 25 gives 2, and so
            // does level 100.
            if (level >= _packs[i].levelBegin && level <= _packs[i].levelEnd)
            {
                pack = i + 1;
                break;
            }
        }
        if (pack == 0)
        {
            pack = _packs.Length;
        }
        return pack;
    }

    // 把级数转小关
    public int ConvertToSubLevel(int level)
    {
        int pack = ConvertToPack(level);
        // Level 25 in a pack starting at 21 gives 5; a level past the last range gives a sub-level
        // beyond that pack's size.
        return level - _packs[pack - 1].levelBegin + 1;
    }

    // 把级数转大关和小关
    public void ConvertToPackAndSubLevel(int level, out int pack, out int subLevel)
    {
        pack = ConvertToPack(level);
        subLevel = ConvertToSubLevel(level);
    }

    // 把大小关转级数
    public int ConvertToLevel(int pack, int subLevel)
    {
        // Inverse of ConvertToPackAndSubLevel: pack 2 starting at 21 with sub-level 5 gives 25.
        int level = _packs[pack - 1].levelBegin;
        level += subLevel - 1;
        return level;
    }

    // 解释答题率
    public float SolvePercentGet(int level)
    {
        float percent = 0.0f;
        // Three pieces: quadratic up to 340 (level 100 gives 82.72), linear below 480 (400 gives
        // 5.83), and linear up to 580 (500 gives 0.85), clamped to 0–100. Level 0 or below takes
        // the middle branch (0 gives 21.43), and levels over 580 give 0.
        if(level > 0 && level <= 340)
        {
            percent = 100.42f - level * 0.14f - level * level * 0.00037f;
        }
        else if(level < 480)
        {
            percent = 21.43f - 0.039f * level;
        }
        else if(level <= 580)
        {
            percent = 6.05f - 0.0104f * level;
        }

        if(percent > 100.0f)
        {
            percent = 100.0f;
        }
        if(percent < 0.0f)
        {
            percent = 0.0f;
        }
        return percent;
    }

    // 根据关卡，获取分数区间
    public void ScoreGetByLevel(int mainLevel, int subLevel, out int from, out int to)
    {
        int score = 0;
        // from sums the earlier packs' scores plus one step per earlier sub-level, where a step is
        // the pack's score / 10 in packs 1 and 2 and / 20 after them; to is one step higher. With
        // scores 100, 200, 400, pack 3 sub-level 4 gives 300 + 3 × 20 = 360 to 380.
        for (int i = 0; i < mainLevel - 1; i++)
        {
            score += packs[i].score;
        }
        for (int j = 0; j < subLevel - 1; j++)
        {
            if (mainLevel <= 2)
            {
                score += packs[mainLevel - 1].score / 10;
            }
            else
            {
                score += packs[mainLevel - 1].score / 20;
            }
        }
        from = score;
        if (mainLevel <= 2)
        {
            to = score + packs[mainLevel - 1].score / 10;
        }
        else
        {
            to = score + packs[mainLevel - 1].score / 20;
        }
    }

    // 根据完成关卡，获取当前总分
    public void ScoreGetByLevel(int finishedLevel, out int now)
    {
        // This overload counts subLevel steps, the finished level included, and reads packs
        // through GameApp.levelMgr rather than this instance: pack 1 with score 100 at sub-level 3
        // gives 30.
        if (finishedLevel <= 0)
        {
            now = 0;
            return;
        }

        int score = 0;
        int mainLevel;
        int subLevel;
        ConvertToPackAndSubLevel(finishedLevel, out mainLevel, out subLevel);

        // Pack 31 is scored as pack 30 but keeps its sub-level.
        if (mainLevel == 31)
        {
            mainLevel = 30;
        }

        for (int i = 0; i < mainLevel - 1; i++)
        {
            // If the pack table is shorter than needed, this logs and returns 0.
            if (i < GameApp.levelMgr.packCount)
            {
                score += GameApp.levelMgr.packs[i].score;
            }
            else
            {
                Debug.Log("Error: 没有第 " + mainLevel + " 大关的分数!");
                now = 0;
                return;
            }
        }

        for (int j = 0; j < subLevel; j++)
        {
            if (mainLevel <= 2)
            {
                score += GameApp.levelMgr.packs[mainLevel - 1].score / 10;
            }
            else
            {
                score += GameApp.levelMgr.packs[mainLevel - 1].score / 20;
            }
        }
        now = score;
    }

    public string GetDpBeginString()
    {
        return referenceTime.ToShortDateString();
    }

    // 起始最高到达关卡
    public int InitTopReachedLevel
    {
        get
        {
            // While the daily number is in range, the reached level starts one below it and the
            // finished level two below (InitTopFinishedLevel); otherwise they start at 1 and 0.
            return IsReasonableDailyLevel ? CurrentDailyLevel - 1 : 1;
        }
    }

    // 起始已完成关卡
    public int InitTopFinishedLevel
    {
        get
        {
            return IsReasonableDailyLevel ? CurrentDailyLevel - 2 : 0;
        }
    }

    // 当前关卡
    public int CurrentDailyLevel
    {
        get
        {
            // Whole calendar days from the start date to now, recomputed on each read: a start on
            // the 24th and today the 26th gives 2.
            return GameUtils.DateDiff(referenceTime, System.DateTime.Now);
        }
    }

    // 是否合理的关卡
    public bool IsReasonableDailyLevel
    {
        get
        {
            // In range means from 1 up to the number of daily levels.
            return CurrentDailyLevel > 0 && CurrentDailyLevel <= dailyLevelCount;
        }
    }

    // 是否有效的每日一题关卡
    public bool IsEffectiveDailyLevel
    {
        get
        {
            // Playable today means in range, not yet finished, and not behind the player's highest
            // reached daily level.
            return IsReasonableDailyLevel &&
                !IsCurrentLevelFinished &&
                CurrentDailyLevel >= GameApp.player.DailyTopReachedLevel;
        }
    }

    // 下一个有效关卡
    public int NextEffectiveDailyLevel
    {
        get
        {
            // With reached 12 and finished 11, the next level is 12.
            return Mathf.Max(GameApp.player.DailyTopReachedLevel, GameApp.player.DailyTopFinishedLevel + 1);
        }
    }

    // 当前关卡是否完成
    public bool IsCurrentLevelFinished
    {
        get
        {
            return CurrentDailyLevel <= GameApp.player.DailyTopFinishedLevel;
        }
    }
}

public class PackSizeInfo
{
    /// <summary>
    /// The size this group shares, compared with Equals during grouping.
    /// </summary>
    public Vector2 value = Vector2.one;
    public PackInfo[] packs = new PackInfo[0];
}

/// <summary>
/// 大关类
/// </summary>
public class PackInfo
{
    public string title;
    public string desc;
    public int score;
    public Dictionary<string, string> specTitles = new Dictionary<string, string>();
    /// <summary>
    /// 大关的小关数目
    /// </summary>
    public int levelCount
    {
        get
        {
            // Inclusive range: 21 to 40 gives 20.
            return levelEnd - levelBegin + 1;
        }
    }
    /// <summary>
    /// 大关起始关卡
    /// </summary>
    public int levelBegin = 1;
    /// <summary>
    /// 大关结束关卡
    /// </summary>
    public int levelEnd = 1;
    // 大关所属的区域大小
    public Vector2 size = Vector2.one;
}
