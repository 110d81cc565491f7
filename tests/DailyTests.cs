/*
 * Checks the daily puzzle two ways: by driving the host process with typed commands through
 * HostRun and reading the printed screens, and in-process by writing saved values and calling
 * LevelMgr, the player and NotificationMgr directly. Expected numbers such as the hint reward, the
 * reminder hour and the number of daily levels are read from the shipped JSON data through Data,
 * so the tests follow that data. The in-process tests share static state
 * (Application.persistentDataPath and the GameApp objects), so each case first calls Today to
 * point it at a fresh folder and reload it.
 */
using System;
using System.IO;
using System.Linq;
using RalbeVex.Public;
using SimpleJSON;
using UnityEngine;
using Xunit;

// Issue 7: the daily puzzle, the daily reminder and the new-version dialog.
public class DailyTests
{
    static JSONNode Data(string name)
    {
        // A missing data file makes File.ReadAllText throw, so the test fails instead of comparing
        // against defaults.
        return JSONNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", name + ".json")));
    }

    // How the start shows reminder 99 set for afterDays at dp_nt_t (a daily reminder whose hour has passed rings the next day).
    static string Reminder(int afterDays)
    {
        // dp_nt_t must be in a form TimeSpan.Parse accepts, such as hours and minutes. If it held
        // 09:00 and it is now 10:00, afterDays 0 first gives today 09:00, which has passed.
        DateTime when = DateTime.Today.AddDays(afterDays) + TimeSpan.Parse(Data("appparams")["dp_nt_t"].Value);
        // Only afterDays 0 can roll over, since any later day plus the hour is still ahead of now.
        // The 10:00 example therefore becomes tomorrow 09:00.
        if (when < DateTime.Now) when = when.AddDays(1);
        return "notification: #99 " + when.ToString("yyyy-MM-dd HH:mm") + " daily: Word Puzzle - ";
    }

    static string[] Play(string dir, params string[] commands)
    {
        // The host prints "> " before reading each command, so element 0 is the start screen and
        // each later element begins with the echoed command. The final element answers the "quit"
        // that Run appends.
        return HostRun.Run(dir, null, commands).Split("\n> ");
    }

    // Swipes for every word of today's puzzle, by the wheel's letter indices.
    static string[] SwipesForToday()
    {
        // Daily levels are keyed by the day index as a string, here "3".
        LevelInfo level = new LevelInfo(Data("levels_daily")[HostRun.DaysSinceDailyBegin.ToString()].ToString(), HostRun.DaysSinceDailyBegin);
        return level.words.Select(w =>
        {
            int[] used = new int[0];
            // Each letter takes the lowest wheel index that holds it and is not yet used, so
            // repeated letters use different positions. With queue "ABA" and word "AA", this gives
            // "swipe 0 2". A letter missing from the wheel makes First throw.
            foreach (char c in w) used = used.Append(Enumerable.Range(0, level.queue.Length).First(i => level.queue[i] == c && !used.Contains(i))).ToArray();
            return "swipe " + string.Join(" ", used);
        }).ToArray();
    }

    // Home → today's puzzle → close the first how-to-play → every word → close the finish dialog.
    static string[] SolveToday(string dir)
    {
        // The resulting elements are: s[0] start, s[1] the puzzle with its how-to-play dialog,
        // s[2] after closing it, one element per word, then the finish dialog closed, then quit.
        return Play(dir, new[] { "tap btn_DailyLevel", "tap btn_CloseDialog" }.Concat(SwipesForToday()).Append("tap btn_CloseDialog").ToArray());
    }

    [Fact]
    public void SolvingTodaysPuzzleRewardsHintsRemovesTheLogoAndMovesTheReminderToTomorrow()
    {
        string[] s = SolveToday(HostRun.DailyDataDir());
        int reward = Data("appparams")["dp_reward_hint"].AsInt;
        Assert.Contains("HintCount=\"3\"  DailyExercise=\"Daily Puzzle\"", s[0]);
        Assert.Contains("[PlayGroundScreen PlayGroundScreen]\n  texts: TitleText=\"Daily Puzzle\"", s[1]);
        Assert.Contains("[AY_DialogView HowToPlayDialog]", s[1]);
        // s[Length-2] is the closed finish dialog, so this is the screen after the last word.
        string won = s[s.Length - 3];    // the last is "quit"
        Assert.Contains("FinishDaily1=\"PUZZLE SOLVED!\"", won);
        Assert.Contains("HintCount=\"" + (3 + reward) + "\"", won);
        // After a solve, the reminder moves to tomorrow even if today's hour is still ahead.
        Assert.Contains(Reminder(1), won);
        Assert.StartsWith("tap btn_CloseDialog\n[HomeScreen HomeScreen]\n  texts: HintCount=\"" + (3 + reward) + "\"\n", s[s.Length - 2]);
    }

    [Fact]
    public void TodaysPuzzleAgainTheSameDayShowsWhyItCannotBePlayed()
    {
        string dir = HostRun.DailyDataDir();
        SolveToday(dir);
        // A second run on the same folder reads the saved solve, so the game refuses the puzzle.
        string[] s = Play(dir, "tap btn_DailyLevel", "tap btn_CloseDialog");
        Assert.Contains("[DailyFailedDialog DailyFailedDialog]\n  texts: DailyExercise=\"Daily Puzzle\"  Info=\"You have solved today's puzzle.", s[1]);
        // The reward must also have been saved, since this is a new process.
        Assert.Contains("HintCount=\"" + (3 + Data("appparams")["dp_reward_hint"].AsInt) + "\"", s[1]);
        Assert.StartsWith("tap btn_CloseDialog\n[HomeScreen HomeScreen]", s[2]);
    }

    [Fact]
    public void TheStartSchedulesTheDailyReminder()
    {
        // With no commands, the run yields only the start screen and quit.
        string start = Play(HostRun.DailyDataDir())[0];
        JSONNode messages = JSONNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Language", "en.json")))["NotifacationMessages"];
        // Single fails on zero or on several #99 lines.
        string line = start.Split('\n').Single(l => l.StartsWith("notification: #99"));
        Assert.StartsWith(Reminder(0), line);
        // The text after the fixed prefix must equal one of the language file's messages exactly.
        Assert.Contains(line.Substring(Reminder(0).Length), messages.Childs.Select(m => m.Value));
    }

    [Fact]
    public void AnUpdatedAppShowsTheNewVersionDialogOnceAndItsGoOpensTodaysPuzzle()
    {
        // A saved sys category with ay_app_ver 90 makes the start show the dialog. The second Play
        // on the same folder then checks that it is not shown again.
        string dir = HostRun.DailyDataDir("sys", "{\"ay_app_ver\":90}");
        string[] s = Play(dir, "tap btn_Go");
        Assert.Contains("[NewVersionDialog NewVersionDialog]\n  texts: NewVersion1=\"WHAT'S NEW\"  Info=\"SOME OPTIMIZATIONS\\nDONE.\"\n  buttons: btn_Go", s[0]);
        Assert.Contains("[PlayGroundScreen PlayGroundScreen]\n  texts: TitleText=\"Daily Puzzle\"", s[1]);
        Assert.DoesNotContain("NewVersionDialog", Play(dir)[0]);
    }

    // In-process: dp_begin so many days ago, the saved top reached and finished daily puzzles.
    static void Today(int daysSinceBegin, int reached, int finished)
    {
        Application.persistentDataPath = HostRun.NewDataDir();
        AY_Data.AddResourceCategory("gameparams", "Data/gameparams");
        AY_Data.AddResourceCategory("appparams", "Data/appparams");
        AY_Localization.InitLanguage();
        AY_Data.SetString("gameparams", "dp_begin", DateTime.Today.AddDays(-daysSinceBegin).ToString("yyyy-MM-dd"));
        AY_Data.SetBool("eventrecorder", "FirstRun", true);
        AY_Data.SetInt("apprecorder", "DailyTopReachedLevel", reached);
        AY_Data.SetInt("apprecorder", "DailyTopFinishedLevel", finished);
        // These come after every value is set, so they load this state.
        GameApp.levelMgr.Init();
        GameApp.player.GetLocalRecoder();
    }

    [Fact]
    public void TodaysPuzzleIsTheDaysSinceBeginPlayableOnceAndNeverBackward()
    {
        LevelMgr m = GameApp.levelMgr;
        // Day 5, reached 4, finished 3: day 5 is playable and not yet finished.
        Today(5, 4, 3);
        Assert.Equal(5, m.CurrentDailyLevel);
        Assert.True(m.IsReasonableDailyLevel && m.IsEffectiveDailyLevel && !m.IsCurrentLevelFinished);
        Today(5, 5, 5);
        Assert.True(m.IsReasonableDailyLevel && m.IsCurrentLevelFinished && !m.IsEffectiveDailyLevel);
        Assert.Equal(2, GameApp.player.GetDailyLevelState());
        // Reached 7 is beyond today, so day 5 is not playable and the next playable day is 7.
        Today(5, 7, 6);
        Assert.False(m.IsEffectiveDailyLevel);
        Assert.Equal(4, GameApp.player.GetDailyLevelState());
        Assert.Equal(7, m.NextEffectiveDailyLevel);
        int count = Data("levels_daily").Count;
        Today(count, 0, 0);
        Assert.True(m.IsEffectiveDailyLevel);
        // One past the last data entry, and day 0 too, are out of range.
        Today(count + 1, 0, 0);
        Assert.False(m.IsReasonableDailyLevel);
        Today(0, 0, 0);
        Assert.False(m.IsReasonableDailyLevel);
        Assert.Equal(3, GameApp.player.GetDailyLevelState());
    }

    static string Scheduled()
    {
        // Single also proves rescheduling replaced #99 instead of adding a second one.
        return "notification: " + AndroidDevice.Notifications.Single(n => n.StartsWith("#99"));
    }

    [Fact]
    public void TheReminderIsForTodayUntilTodaysPuzzleIsSolvedThenForTheNextPuzzleDay()
    {
        Today(5, 5, 4);
        NotificationMgr.Init();
        Assert.StartsWith(Reminder(0), Scheduled());
        NotificationMgr.ModifyDailyNotificationOnDailyFinished();
        Assert.StartsWith(Reminder(1), Scheduled());
        Today(5, 5, 5);
        NotificationMgr.Init();
        Assert.StartsWith(Reminder(1), Scheduled());
        // Today is day 5 and the next playable day is 7, so the reminder is 7 − 5 = 2 days ahead.
        Today(5, 7, 6);
        NotificationMgr.Init();
        Assert.StartsWith(Reminder(2), Scheduled());
    }

    [Fact]
    public void TheNotificationSettingsReplyReachesItsListenerAfterASceneLoad()
    {
        int setting = -1;
        RalbeVex.Private.AY_NotificationHelper.SetListener(s => setting = s);
        // The world is reset between setting the listener and sending the reply, so the listener
        // must survive a scene load. The string "7" arrives as the int 7.
        EngineLoop.ResetWorld();
        GameObject.Find(RalbeVex.Private.AY_NotificationHelper.unityReceiver).SendMessage("OnRegisterUserNotificationSettings", "7");
        Assert.Equal(7, setting);
    }
}
