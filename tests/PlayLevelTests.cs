/*
 * Plays whole levels through HostRun. Play opens a pack and a level from home, then returns the
 * printed screen after each command. The asserts read titles, tutorial text, filled rows, buttons
 * and sounds from those screens, and check the recorder files saved in the data folder. Swipes
 * turns words into wheel indices using the level's queue from levels.json. Two tests run inside
 * this process with EngineLoop instead: one covers the swipe line's dots and their fade, the other
 * a prompt bar reopened while it closes. ResetWorld runs before them, and after the prompt test,
 * so no scene carries over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 6: playing a level on PlayGroundScreen and CoreController, through the start (the swipe line's dots and a prompt in process).
public class PlayLevelTests
{
    /// <summary>
    /// Reads levels.json from the Resources folder beside the test binaries and builds level n from
    /// the entry keyed by the number as a string.
    /// </summary>
    static LevelInfo Level(int n)
    {
        JSONNode levels = JSONNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "levels.json")));
        return new LevelInfo(levels[n.ToString()].ToString(), n);
    }

    // A data folder whose progress is at the given level.
    static string Dir(int level)
    {
        return HostRun.DataDir("apprecorder", "{\"Level\":" + level + "}");
    }

    // The finger's path over the wheel of the level for each word.
    static string[] Swipes(int level, params string[] words)
    {
        string queue = Level(level).queue;
        return words.Select(w =>
        {
            int[] used = new int[0];
            // Each letter takes the first queue index holding that letter that this word has not
            // used yet, so a repeated letter gets its second copy. For a queue OTN, the word TON
            // gives "swipe 1 2 0". First throws if the queue lacks a needed letter.
            foreach (char c in w) used = used.Append(Enumerable.Range(0, queue.Length).First(i => queue[i] == c && !used.Contains(i))).ToArray();
            return "swipe " + string.Join(" ", used);
        }).ToArray();
    }

    // Home → pack → level, then the commands; the screen after each (0 = the start).
    static string[] Play(string dir, int pack, int sub, params string[] commands)
    {
        // Pack and sub are 1-based, while the Item buttons are 0-based, so pack 1 level 2 taps
        // Item0 then Item1.
        string[] open = { "tap btn_MainLevel", "tap Item" + (pack - 1), "tap Item" + (sub - 1) };
        // Splitting on the echoed prompt gives the start screen and then one screen per command.
        // Skipping three drops the start, home and pack screens, so element 0 is the board just
        // opened and element k is the board after the k-th extra command.
        return HostRun.Run(dir, null, open.Concat(commands).ToArray()).Split("\n> ").Skip(3).ToArray();
    }

    // The filled answer rows, as the board shows them.
    static string Rows(params string[] words)
    {
        // Word boundaries vanish: Rows("AT", "EAT") is five Letter cells in a row. It matches
        // filled rows that are printed one after another.
        return string.Join("  ", string.Concat(words).Select(c => "Letter=\"" + c + "\""));
    }

    static string Buttons(string screen)
    {
        // The output is split into blocks at each "[" header, and RectTransform blocks are
        // dropped. The "  buttons:" lines of the remaining blocks are joined, so only the screen's
        // components list buttons.
        return string.Join("", screen.Split("\n[").Where(v => !v.StartsWith("RectTransform"))
            .SelectMany(v => v.Split('\n')).Where(l => l.StartsWith("  buttons:")));
    }

    [Fact]
    public void LevelOneGuidesThroughWordsShuffleAndHintThenASolvedTutorialCanBeSkipped()
    {
        string dir = Dir(1);
        // TEA, asked for last, is refused while the tutorial asks for EAT and taken at the end
        string[] s = Play(dir, 1, 1, Swipes(1, "AT", "TEA", "EAT").Concat(new[] { "tap btn_Shuffle", "tap btn_HintGuid" }).Concat(Swipes(1, "TEA"))
            .Append("tap btn_AfterWinSub").ToArray());
        Assert.Contains("TitleText=\"Starter - 1\"", s[0]);
        Assert.Contains("TutorialBar=\"Swipe A to T to make the word AT\"", s[0]);
        Assert.Equal("  buttons: btn_Back 00 01 btn_Shuffle btn_HintGuid btn_Help btn_Reload", Buttons(s[0]));
        Assert.Contains(Rows("AT") + "  Character", s[1]);
        Assert.Contains("TutorialBar=\"Great! Now find the word EAT\"", s[1]);
        Assert.Contains(Rows("AT") + "  Character", s[2]);
        // TEA swiped before the tutorial asks for it plays three clicks and Error, and the rows
        // stay at AT.
        Assert.Contains("sounds: OnClickCB/1 OnClickCB/1 OnClickCB/1 Error", s[2]);
        Assert.Contains(Rows("AT", "EAT") + "  Character", s[3]);
        Assert.Contains("TutorialBar=\"Tap the shuffle button to mix the letters\"", s[3]);
        Assert.Contains("TutorialBar=\"Tap the hint button to reveal a letter\"", s[4]);
        // The tutorial's hint fills a single T into the remaining row.
        Assert.Contains(Rows("AT", "EAT", "T") + "  Character", s[5]);
        Assert.Contains("TutorialBar=\"Now find the last word\"", s[5]);
        Assert.Contains(Rows("AT", "EAT", "TEA") + "  Character", s[6]);
        // Level 1 of the ten-level Starter pack counts as 10%; level 2 gives 20% below.
        Assert.Contains("Info=\"You have solved 10% of Starter\"", s[6]);
        Assert.Contains("TitleText=\"Starter - 2\"", s[7]);
        // The tutorial's hint leaves the next level at the starting count of 3.
        Assert.Contains("HintCount=\"3\"", s[7]);
        Assert.Contains("\"Level\":2", HostRun.Saved(dir, "apprecorder"));
        // The won level's record is a run of zeros ending in 1.
        Assert.Contains("\"1\":\"q_0_0_0_0_0_0_0_1\"", HostRun.Saved(dir, "hintrecorder"));

        // Replaying a won level offers btn_Skip, and skipping shows the solved-before info.
        s = Play(dir, 1, 1, "tap btn_Skip");
        Assert.Contains("btn_Skip", Buttons(s[0]));
        Assert.Contains("Info=\"You solved this level before\"", s[1]);
    }

    [Fact]
    public void RightWrongAndRepeatedWordsThenTheWinSavesAndOpensTheNextLevel()
    {
        string dir = Dir(2);
        // OT is not a word, so the rows stay at ON. The second ON shows no prompt in s[3], and the
        // third shows Already found in s[4].
        string[] s = Play(dir, 1, 2, Swipes(2, "ON", "OT", "ON", "ON", "NO", "TO", "NOT", "TON").Append("tap btn_AfterWinSub").ToArray());
        Assert.Contains("Character=\"O\"  Character=\"T\"  Character=\"N\"", s[0]);
        Assert.Contains(Rows("ON") + "  Character", s[1]);
        Assert.Contains(Rows("ON") + "  Character", s[2]);
        Assert.DoesNotContain("PromptText", s[3]);
        Assert.Contains("PromptText=\"Already found\"", s[4]);
        Assert.Contains(Rows("ON", "NO", "TO", "NOT", "TON"), s[8]);
        Assert.Contains("Grade=", s[8]);
        Assert.Contains("Info=\"You have solved 20% of Starter\"", s[8]);
        Assert.Contains("btn_AfterWinSub", Buttons(s[8]));
        Assert.Contains("TitleText=\"Starter - 3\"", s[9]);
        // The wheel of level 3 is on the board that Next opens.
        Assert.Contains("Character=\"N\"  Character=\"T\"  Character=\"A\"", s[9]);
        Assert.Contains("\"Level\":3", HostRun.Saved(dir, "apprecorder"));
        Assert.Contains("\"2\":\"q_0_0_0_0_0_0_0_0_0_0_0_1\"", HostRun.Saved(dir, "hintrecorder"));
    }

    [Fact]
    public void TheSwipeLinesDotsKeepTheirSpacingPastAStretchShorterThanIt()
    {
        // the finger's line over 0, 90, 95 and 200 on a row: a dot each 20 along it
        BezierPath path = new BezierPath();
        path.Init(1000, 0.8f);
        foreach (float x in new[] { 0f, 90f, 95f, 200f }) path.AddVertex(new Vector2(x, 0));
        path.Update();
        // CalculateTrack fills one list per curve, so curveCount empty lists are made first.
        var track = Enumerable.Range(0, path.curveCount).Select(i => new List<Vector2>()).ToList();
        path.CalculateTrack(ref track, 20);
        // Read across all curves in order, the i-th dot must lie within 1 of x = 20·i: 0, 20, 40
        // and so on. So the 5-long stretch from 90 to 95 neither breaks nor resets the 20 spacing.
        Assert.All(track.SelectMany(l => l).Select((p, i) => p.x - 20 * i), d => Assert.InRange(d, -1f, 1f));
    }

    [Fact]
    public void ASwipeOverTheGuidesLineOrRightAfterTheLastSwipeShowsItsOwnDots()
    {
        // Clears the shared world so objects left by earlier in-process tests cannot be found
        // here.
        EngineLoop.ResetWorld();
        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        // The line comes from the real PlayGroundScreen prefab and sits under a bare canvas,
        // bringing its m_TrackContainer of dots with it.
        GameObject pointLine = Resources.Load<GameObject>("Prefabs/Screens/PlayGroundScreen").transform.Find("Board/m_PointLine").gameObject;
        BezierPathGraphic line = UnityEngine.Object.Instantiate(pointLine, canvas).GetComponent<BezierPathGraphic>();
        Transform dots = line.transform.Find("m_TrackContainer");
        // Each letter is a click at that point followed by one engine step, so the line takes the
        // new vertex before the next check.
        Action<float, float> letter = (x, y) => { line.OnBtnClick(new Vector3(x, y, 0)); EngineLoop.Step(); };
        EngineLoop.Step();
        // the guide's line is drawn while the player swipes
        line.AddTutorialLine(new Vector3(0, 100, 0), new GameObject("GuideHand"));
        letter(0, 0);
        letter(0, 200);
        Assert.NotEmpty(dots.GetComponentsInChildren<Image>());
        // released, and the next swipe begun within the dots' fade
        line.OnBtnOut();
        EngineLoop.Step();
        letter(100, 100);
        letter(200, 100);
        EngineLoop.RunSeconds(0.1f);
        // One tenth of a second into the new swipe, none of its dots has faded to an alpha of 0.2
        // or lower.
        Assert.All(dots.GetComponentsInChildren<Image>(), i => Assert.True(i.color.a > 0.2f));
        EngineLoop.RunSeconds(0.5f);
        letter(300, 100);
        // A dot within 15 of (150, 100), midway between the new swipe's first two letters, shows
        // the new swipe drew its own dots.
        Assert.Contains(dots.GetComponentsInChildren<Image>(), i => (i.transform.localPosition - new Vector3(150, 100, 0)).magnitude < 15);
    }

    [Fact]
    public void AHalfDoneLevelComesBackAsItWasLeft()
    {
        string dir = Dir(2);
        Play(dir, 1, 2, Swipes(2, "ON", "NOT").Append("back").ToArray());
        // Leaving with back saves ON and NOT in the level's record, and reopening the level shows
        // both rows filled.
        Assert.Contains("\"2\":\"q_0_0_0_0_0_ON_0_0_NOT_0_0_0\"", HostRun.Saved(dir, "hintrecorder"));
        Assert.Contains(Rows("ON", "NOT") + "  Character", Play(dir, 1, 2)[0]);
    }

    [Fact]
    public void ASolvedLevelIsPlayedAgainWithoutMovingProgress()
    {
        string dir = Dir(3);
        // The record ending in 1 marks level 2 as won while progress stands at 3. The board then
        // opens with no letters filled.
        File.WriteAllText(Path.Combine(dir, "ay_data", "hintrecorder.json"), "{\"2\":\"q_0_0_0_0_0_0_0_0_0_0_0_1\"}");
        string[] s = Play(dir, 1, 2, Swipes(2, "NO", "ON", "TO", "NOT", "TON").Append("tap btn_AfterWinSub").ToArray());
        Assert.DoesNotContain("Letter=", s[0]);
        Assert.Contains("Info=\"You solved this level before\"", s[5]);
        Assert.Contains("TitleText=\"Starter - 3\"", s[6]);
        Assert.Contains("\"Level\":3", HostRun.Saved(dir, "apprecorder"));
    }

    // In the game's own process: the board's prompt, closed and reopened at once as the screen does when prompts take turns.
    [Fact]
    public void APromptReopenedWhileClosingStaysOpenThenClosesItself()
    {
        EngineLoop.ResetWorld();
        // Boots the game in this process on a level-2 folder and runs commands directly, so the
        // PromptBar object itself can be reached.
        Program.Boot(Dir(2));
        foreach (string c in new[] { "tap btn_MainLevel", "tap Item0", "tap Item1" }) Program.Execute(c);
        // includeInactive is true because Prompt0 may be hidden until opened.
        PromptBar bar = UnityEngine.Object.FindObjectOfType<PlayGroundScreen>().GetComponentsInChildren<PromptBar>(true).First(b => b.name == "Prompt0");
        bar.Open();
        EngineLoop.RunSeconds(1);
        bar.Close();
        EngineLoop.RunSeconds(0.1f);
        // Reopened 0.1 s into its close: the bar is still active a second later and has hidden
        // itself three seconds after that.
        bar.Open();
        EngineLoop.RunSeconds(1);
        Assert.True(bar.gameObject.activeSelf);
        EngineLoop.RunSeconds(3);
        Assert.False(bar.gameObject.activeSelf);
        // Clears the world again so the booted game does not linger for later in-process tests.
        EngineLoop.ResetWorld();
    }

    [Fact]
    public void AHintRevealsALetterAndUsesAHintUntilOnlyMoreHintsIsLeft()
    {
        string dir = Dir(3);
        string[] s = Play(dir, 1, 3, "tap btn_Hint", "tap btn_Hint", "tap btn_Hint");
        Assert.Contains("HintCount=\"3\"", s[0]);
        // The first two hints fill A, then N, of one row; the third starts another row with A. The
        // count runs from 3 down to 0.
        Assert.Contains(Rows("A") + "  Character", s[1]);
        Assert.Contains("HintCount=\"2\"", s[1]);
        Assert.Contains(Rows("AN") + "  Character", s[2]);
        Assert.Contains(Rows("AN", "A") + "  Character", s[3]);
        // A space is added after the button list so "btn_Hint " matches only the whole name, not
        // btn_HintGuid.
        Assert.DoesNotContain("btn_Hint ", Buttons(s[3]) + " ");
        Assert.Contains("btn_MoreHint", Buttons(s[3]));
        Assert.Contains("\"hint\":0", HostRun.Saved(dir, "ay_item_recorder"));
        Assert.Contains("\"3\":\"q_2_1_0_0_AN_0_0_0_0_0\"", HostRun.Saved(dir, "hintrecorder"));
    }

    [Fact]
    public void ShuffleAndReloadKeepTheBoardPlayable()
    {
        string dir = Dir(3);
        string[] s = Play(dir, 1, 3, Swipes(3, "AN").Concat(new[] { "tap btn_Shuffle" }).Concat(Swipes(3, "AT")).Append("tap btn_Reload").ToArray());
        // The wheel reads N T A both after AT, swiped once the letters were shuffled, and after
        // reload. The record keeps AN and AT.
        Assert.Contains(Rows("AN", "AT") + "  Character=\"N\"  Character=\"T\"  Character=\"A\"", s[3]);
        Assert.Contains(Rows("AN", "AT") + "  Character=\"N\"  Character=\"T\"  Character=\"A\"", s[4]);
        Assert.Contains("btn_Shuffle", Buttons(s[4]));
        Assert.Contains("\"3\":\"q_0_0_0_0_AN_AT_0_0_0_0\"", HostRun.Saved(dir, "hintrecorder"));
    }

    [Fact]
    public void FromLevel21AWordOffTheBoardIsAnExtraWord()
    {
        string dir = Dir(21);
        // RAT, the first word off the board, opens ExtraWord1Dialog in s[5]. Swiped again after
        // the dialog closes, it shows Already found in s[7], and tapping ExtraWords shows the
        // count of one.
        string[] s = Play(dir, 3, 1, Swipes(21, "ART", "EAR", "HAT", "THE", "RAT").Append("tap btn_CloseDialog").Concat(Swipes(21, "RAT"))
            .Append("tap btn_ExtraWords").ToArray());
        Assert.Contains("[AY_DialogView ExtraWord1Dialog]\n  texts: ExtraWord1=", s[5]);
        Assert.Contains("ExtraCount=\"1\"", s[6]);
        Assert.Contains("btn_ExtraWords", Buttons(s[6]));
        Assert.Contains("PromptText=\"Already found\"", s[7]);
        Assert.Contains("PromptText=\"You found 1 extra word\"", s[8]);
        Assert.Contains("\"21\":\"RAT\"", HostRun.Saved(dir, "hiddenwordsrecorder"));
    }

    [Fact]
    public void WordsFillAnyOpenRowOfTheirLengthAndTwoLetterWordsComeFromHintWords()
    {
        string dir = Dir(15);
        Play(dir, 2, 5, Swipes(15, "AM", "NA", "MAN", "MEN", "AME"));
        // On level 15 NA and AME leave nothing in the record, while AM, MAN and MEN are saved.
        Assert.Contains("\"15\":\"q_0_0_0_0_0_0_AM_0_MAN_MEN_0_0_0_0\"", HostRun.Saved(dir, "hintrecorder"));
        dir = Dir(12);
        Play(dir, 2, 2, Swipes(12, "ATE", "EAT", "TEA", "LET"));
        // On level 12 ATE, EAT and TEA fill three same-length rows in the order found. LET is not
        // saved as an extra word, since extra words begin at level 21.
        Assert.Contains("\"12\":\"q_0_0_0_0_0_0_0_ATE_EAT_TEA_0_0_0_0\"", HostRun.Saved(dir, "hintrecorder"));
        Assert.Equal("", HostRun.Saved(dir, "hiddenwordsrecorder"));
    }

    [Fact]
    public void ASavedRecordShowsItsHintsAndWordsAndALegacyOneMarksAWordFound()
    {
        string dir = Dir(3);
        File.WriteAllText(Path.Combine(dir, "ay_data", "hintrecorder.json"), "{\"3\":\"q_1_0_0_2_0_AT_0_0_0_0\"}");
        // This record shows A and AN, filled by hints, besides the found AT.
        Assert.Contains(Rows("A", "AT", "AN") + "  Character", Play(dir, 1, 3)[0]);
        File.WriteAllText(Path.Combine(dir, "ay_data", "hintrecorder.json"), "{\"3\":\"q_0_0_0_0_1_0_0_TAN_0_0\"}");
        // This legacy record's 1 before the word fields marks AN found along with TAN.
        Assert.Contains(Rows("AN", "TAN") + "  Character", Play(dir, 1, 3)[0]);
        dir = Dir(4);
        File.WriteAllText(Path.Combine(dir, "ay_data", "hintrecorder.json"), "{\"4\":\"q_0_0_0_0_DO_0_0_0_0_0\"}");
        // Level 4's row prints the comma as a cell after DO.
        Assert.Contains(Rows("DO,") + "  Character", Play(dir, 1, 4)[0]);
    }

    [Fact]
    public void ThePacksLastLevelShowsThePackClearedScreenAndNextPackGoesOn()
    {
        string dir = Dir(10);
        // wait 2 lets the pack-cleared screen appear before btn_NextPack is tapped.
        string[] s = Play(dir, 1, 10, Swipes(10, "NO", "ON", "NOW", "OWN", "WON").Concat(new[] { "wait 2", "tap btn_NextPack" }).ToArray());
        Assert.Contains("[WinMainLevelScreen WinMainLevelScreen]\n  texts: PackName=\"Starter COMPLETE!\"  Bonus=\"BONUS: +3 HINTS\"", s[6]);
        Assert.Contains("NextPackName=\"NEXT: EXPLORER\"", s[6]);
        Assert.Contains("TitleText=\"Explorer - 1\"", s[7]);
        // Six hints on the next pack: the starting three plus the pack's +3 bonus.
        Assert.Contains("HintCount=\"6\"", s[7]);
        Assert.Contains("[SizeMentionDialog SizeMentionDialog]", s[7]);
        Assert.Contains("\"Level\":11", HostRun.Saved(dir, "apprecorder"));
    }

    [Fact]
    public void TheGamesLastLevelShowsTheFinishScreen()
    {
        string dir = Dir(25);
        // On the game's last level, wait 2 brings the finish screen; back shows btn_AfterFinish,
        // and tapping it returns home.
        string[] s = Play(dir, 3, 5, Swipes(25, "BED", "RED", "BAD", "BEAR", "READ", "BREAD").Concat(new[] { "wait 2", "back", "tap btn_AfterFinish" }).ToArray());
        Assert.Contains("[FinishGameScreen FinishGameScreen]\n  texts: FinishGameTitle=\"CONGRATULATIONS!\"", s[7]);
        Assert.Contains("btn_AfterFinish", Buttons(s[8]));
        Assert.Contains("[HomeScreen HomeScreen]", s[9]);
    }
}
