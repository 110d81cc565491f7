/*
 * Drives the game's services directly in this process instead of through the host's command
 * script. Each test calls Fresh to point Application.persistentDataPath at a new folder, register
 * the two resource categories and re-initialise GameApp.levelMgr. It then calls LevelMgr, AY_Data,
 * Player, HintMgr or AY_ItemMgr and checks what they return. The last test hands the same folder
 * to HostRun.Run, so a second start reads what this session saved.
 */
using System.Linq;
using RalbeVex.Public;
using UnityEngine;
using Xunit;

// Issue 3: the game's services and data: packs and levels, the player's progress, hints, saved state.
public class ServicesTests
{
    // A new player's data folder, with the data categories GameApp's Awake registers.
    static string Fresh()
    {
        // The path is set before the categories are added and the level manager is initialised, so
        // both steps work against the new folder.
        string dir = HostRun.NewDataDir();
        Application.persistentDataPath = dir;
        AY_Data.AddResourceCategory("appparams", "Data/appparams");
        AY_Data.AddResourceCategory("gameparams", "Data/gameparams");
        GameApp.levelMgr.Init();
        return dir;
    }

    [Fact]
    public void LevelsMapToPacksAndScoresOnTheShippedData()
    {
        Fresh();
        LevelMgr mgr = GameApp.levelMgr;
        Assert.Equal(25, mgr.levelCount);
        Assert.Equal(new[] { "Starter", "Explorer", "Master" }, mgr.packs.Select(p => p.title));
        Assert.Equal("5 LETTERS", mgr.GetSpecialMainLevelTitle("short", 3));
        // Each triple is {level, pack, sub-level}. For example, level 11 must map to pack 2,
        // sub-level 1, and ConvertToLevel(2, 1) must give 11 back, so the mapping round-trips at
        // every pack edge of the 10/10/5 layout.
        foreach (int[] c in new[] { new[] { 1, 1, 1 }, new[] { 10, 1, 10 }, new[] { 11, 2, 1 }, new[] { 20, 2, 10 }, new[] { 21, 3, 1 }, new[] { 25, 3, 5 } })
        {
            Assert.Equal(c[1], mgr.ConvertToPack(c[0]));
            Assert.Equal(c[2], mgr.ConvertToSubLevel(c[0]));
            Assert.Equal(c[0], mgr.ConvertToLevel(c[1], c[2]));
        }
        Assert.Equal(new[] { 10, 20, 25 }, Enumerable.Range(1, 25).Where(mgr.IsLastLevelOfPack));
        // With level 15, pack 1 (already passed) gives -2, pack 2 gives 4 and pack 3 (not reached)
        // gives -1. Pack 3 at level 26, past every level, also gives -2.
        Assert.Equal(new[] { -2, 4, -1 }, new[] { 1, 2, 3 }.Select(pack => mgr.GetPackProcess(pack, 15)));
        Assert.Equal(-2, mgr.GetPackProcess(3, 26));

        // before holds the previous level's running total, so each level's (from, to) range must
        // start where the last one ended and end at the total ScoreGetByLevel reports for that
        // level.
        int from, to, before = 0, now;
        mgr.ScoreGetByLevel(0, out now);
        Assert.Equal(0, now);
        for (int level = 1; level <= 25; level++)
        {
            int pack = mgr.ConvertToPack(level);
            mgr.ScoreGetByLevel(pack, mgr.ConvertToSubLevel(level), out from, out to);
            mgr.ScoreGetByLevel(level, out now);
            Assert.Equal(before, from);
            Assert.Equal(now, to);
            // Every level's letter queue is as long as its pack's size.x.
            Assert.Equal(mgr.packs[pack - 1].size.x, mgr.GetLevelInfo(LevelMgr.LEVEL_CATEG_NORMAL, level)["queue"].Value.Length);
            before = now;
        }
        // Pack 2, sub-level 1 is level 11: its range runs from 100 (the level 10 total) to 120,
        // and after the loop before holds the total over all 25 levels, 375.
        mgr.ScoreGetByLevel(2, 1, out from, out to);
        Assert.Equal(new[] { 100, 120, 375 }, new[] { from, to, before });
    }

    [Fact]
    public void ASavedValueHidesOnlyItsOwnKeyInTheWholeCategory()
    {
        Fresh();
        AY_Data.SetInt("appparams", "qu_reward", 20);
        // GetJsonNode returns the whole category, so the saved qu_reward must override only that
        // key while dp_nt_t still comes from the shipped Data/appparams.
        SimpleJSON.JSONNode all = AY_Data.GetJsonNode("appparams");
        Assert.Equal(20, all["qu_reward"].AsInt);
        Assert.Equal("18:00", all["dp_nt_t"].Value);
    }

    [Fact]
    public void FinishingAPacksLastLevelFirstTimeRewardsHints()
    {
        Fresh();
        Player player = new Player();
        // InitData answers through a callback; inited stays null if it never calls back, which
        // fails Assert.True.
        bool? inited = null;
        player.InitData(false, ok => inited = ok);
        Assert.True(inited);
        // GetLocalRecoder reloads the player from the Level just written, so pack 1's sub-level 10
        // is the top level and its win counts as new.
        AY_Data.SetInt("apprecorder", "Level", 10);
        player.GetLocalRecoder();
        int hints = HintMgr.hintCount;

        Player.LevelWinInfo Win(int pack, int sub)
        {
            player.SelectedMainLevel = pack;
            player.SelectedSubLevel = sub;
            return player.HandleNormalLevelUp(4, 3, 1e10f);
        }

        Player.LevelWinInfo win = Win(1, 10);
        Assert.True(win.IsNewLevel && win.IsMainLevelFinished && win.HasMainLevelReward);
        // Score is the level's range: 90 before level 10 and 100 after it.
        Assert.Equal(new[] { 90, 100 }, win.Score);
        Assert.Equal(hints + 3, HintMgr.hintCount);
        Assert.Equal(11, player.TopLevel);
        Assert.Equal(11, AY_Data.GetInt("apprecorder", "Level"));

        // Replaying level 10 and winning level 11, which ends no pack, add no hints; only the top
        // level moves on to 12.
        Assert.False(Win(1, 10).HasMainLevelReward);
        Assert.False(Win(2, 1).HasMainLevelReward);
        Assert.Equal(hints + 3, HintMgr.hintCount);
        Assert.Equal(12, player.TopLevel);

        // With the top level at 25, winning pack 3's sub-level 5 finishes the game but pays no
        // pack reward.
        AY_Data.SetInt("apprecorder", "Level", 25);
        player.GetLocalRecoder();
        win = Win(3, 5);
        Assert.True(win.IsAllLevelFinished && !win.HasMainLevelReward);
        Assert.Equal(hints + 3, HintMgr.hintCount);
    }

    [Fact]
    public void HintsReceivedAndConsumedAreStillThereAfterARestart()
    {
        string dir = Fresh();
        // A new player starts with 3 hints; +5 and -2 leave 6, and a request to consume 7 fails
        // through its callback without changing the count.
        Assert.Equal(3, HintMgr.hintCount);
        HintMgr.IncreaseHint(5, AY_ItemMgr.GET_ITEM_SOURCE_GIVEN);
        HintMgr.DecreaseHint(2);
        bool? consumed = null;
        AY_ItemMgr.ConsumeItem("hint", 7, ok => consumed = ok);
        Assert.False(consumed);
        Assert.Equal(6, HintMgr.hintCount);

        // Running the host on the same folder starts the game again, so Home showing 6 proves the
        // count was saved.
        string home = HostRun.Run(dir, null);
        Assert.Contains("HintCount=\"6\"", home);
    }
}
