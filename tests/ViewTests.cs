/*
 * Plays the front-end screens through HostRun. Play splits the printed run at each prompt, so
 * index 0 is the start screen and index n the screen after the n-th command; Buttons takes the
 * names on the first buttons line. Each test seeds a folder with HostRun.NewDataDir, DataDir or
 * DailyDataDir and checks captions, progress texts, which list items can be tapped and how back
 * and Home move between screens. Some run twice on the same folder to show that sound and progress
 * were saved.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// Issue 5: the start, Home, the pack and level lists, going back, Settings and the cheat menu, played through the host.
public class ViewTests
{
    // The screen printed at the start (0) and after each command (1..n).
    static string[] Play(string dir, params string[] commands)
    {
        return HostRun.Run(dir, null, commands).Split("\n> ");
    }

    // The buttons of the front view (the first "buttons:" line; other canvases follow).
    static string[] Buttons(string screen)
    {
        // Takes only the first buttons line, trimmed and split on spaces; other canvases print
        // their lines after it.
        return Regex.Match(screen, "buttons: (.*)").Groups[1].Value.Trim().Split(' ');
    }

    [Fact]
    public void TheGameStartsOnHomeWithTheSavedHintCountAndTheDailyButton()
    {
        // On a daily-enabled folder, a fresh start shows the Daily Puzzle text and its button.
        string fresh = Play(HostRun.DailyDataDir())[0];
        Assert.StartsWith("[HomeScreen HomeScreen]", fresh);
        Assert.Contains("HintCount=\"3\"", fresh);
        Assert.Contains("DailyExercise=\"Daily Puzzle\"", fresh);
        Assert.Contains("btn_DailyLevel", Buttons(fresh));

        // Once today's daily puzzle is recorded as done, its text goes but the button stays.
        string doneToday = Play(HostRun.DailyDataDir("ay_item_recorder", "{\"hint\":17}",
            "apprecorder", "{\"Level\":1,\"DailyTopFinishedLevel\":100000}"))[0];
        Assert.Contains("HintCount=\"17\"", doneToday);
        Assert.DoesNotContain("DailyExercise", doneToday);
        Assert.Contains("btn_DailyLevel", Buttons(doneToday));

        // Overriding dp_begin in gameparams removes the daily button.
        string noDaily = Play(HostRun.DataDir("gameparams", "{\"dp_begin\":\"2000-01-01\"}"))[0];
        Assert.DoesNotContain("btn_DailyLevel", Buttons(noDaily));
    }

    [Fact]
    public void PackListShowsThePacksAndOnlyReachedOnesCanBeTapped()
    {
        // On a new player only the first pack's item is listed, so tapping Item1 prints the host's
        // nothing-to-tap line.
        string[] s = Play(HostRun.NewDataDir(), "tap btn_MainLevel", "tap Item1");
        Assert.StartsWith("tap btn_MainLevel\n[MainLevelScreen MainLevelScreen]", s[1]);
        Assert.Contains("m_CaptionText=\"Starter\"  m_DescText=\"3 letters - 100 points\"  m_ProgressText=\"1/10\"  m_CaptionText=\"Explorer\"", s[1]);
        Assert.Contains("m_CaptionText=\"Master\"", s[1]);
        Assert.Equal(new[] { "btn_Home", "Item0", "Item3" }, Buttons(s[1]));
        Assert.Contains("! nothing to tap named Item1", s[2]);

        // Level 12 unlocks pack 2 at 2/10, so Item1 becomes tappable.
        s = Play(HostRun.DataDir("apprecorder", "{\"Level\":12}"), "tap btn_MainLevel");
        Assert.Contains("m_CaptionText=\"Explorer\"  m_DescText=\"4 letters - 200 points\"  m_ProgressText=\"2/10\"", s[1]);
        Assert.Equal(new[] { "btn_Home", "Item0", "Item1", "Item3" }, Buttons(s[1]));
    }

    [Fact]
    public void APackShowsItsLevelsSolvedCurrentAndLocked()
    {
        string[] s = Play(HostRun.NewDataDir(), "tap btn_MainLevel", "tap Item0", "tap Item0",
            "swipe 1 0", "swipe 2 1 0", "swipe 0 2 1", "back", "back");
        Assert.Contains("sounds: OnButtonClick\n", s[2]);
        string list = s[8];
        Assert.Contains("[SubLevelScreen SubLevelScreen]\n  texts: Title=\"Starter\"  m_CaptionText=\"LEVEL 1\"  m_DescText=\"SOLVED\""
            + "  m_CaptionText=\"LEVEL 2\"  m_DescText=\"UNSOLVED\"", list);
        Assert.Equal(new[] { "btn_Back", "Item0", "Item1" }, Buttons(list));

        // Records as the board saves them (q_<hinted per word>_<revealed per word>_<solutioned>_<solved>).
        string dir = HostRun.DataDir("apprecorder", "{\"Level\":4}",
            "hintrecorder", "{\"1\":\"q_0_0_0_0_0_0_0_1\",\"2\":\"q_1_0_0_0_0_0_0_0_0_0_0_1\",\"3\":\"q_0_2_0_0_0_0_0_0_0_1\"}");
        list = Play(dir, "tap btn_MainLevel", "tap Item0")[2];
        Assert.Contains("m_CaptionText=\"LEVEL 1\"  m_DescText=\"SOLVED\"  m_CaptionText=\"LEVEL 2\"  m_DescText=\"SOLVED   1 hint used\""
            + "  m_CaptionText=\"LEVEL 3\"  m_DescText=\"SOLVED   2 hints used\"  m_CaptionText=\"LEVEL 4\"  m_DescText=\"UNSOLVED\"", list);
        Assert.Equal(new[] { "btn_Back", "Item0", "Item1", "Item2", "Item3" }, Buttons(list));
    }

    [Fact]
    public void BackButtonsAndTheBackKeyGoUpAndHomeGoesToTheBackground()
    {
        string[] s = Play(HostRun.NewDataDir(), "tap btn_MainLevel", "tap Item0", "tap btn_Back", "tap btn_Home",
            "tap btn_MainLevel", "tap Item0", "back", "back", "tap btn_Setting", "tap btn_OutSetting", "tap btn_Setting", "back", "back");
        // Back and the back buttons climb one screen at a time. Only the last back, pressed on
        // Home as screen 13, moves the app to the background.
        string[] expected = { "HomeScreen", "MainLevelScreen", "SubLevelScreen", "MainLevelScreen", "HomeScreen",
            "MainLevelScreen", "SubLevelScreen", "MainLevelScreen", "HomeScreen", "SettingScreen", "HomeScreen", "SettingScreen", "HomeScreen", "HomeScreen" };
        for (int i = 0; i < expected.Length; i++)
        {
            Assert.Contains("[" + expected[i] + " " + expected[i] + "]", s[i]);
            Assert.Equal(i == 13, s[i].Contains("device: moved to back"));
        }
    }

    [Fact]
    public void TheSoundToggleIsKeptAfterARestart()
    {
        string dir = HostRun.NewDataDir();
        string[] s = Play(dir, "tap btn_Setting", "tap SoundToggle");
        Assert.Contains("SoundText=\"SOUND ON\"", s[1]);
        Assert.Contains("SoundText=\"SOUND OFF\"", s[2]);
        // The second run starts with sound off, so the toggle was saved.
        s = Play(dir, "tap btn_Setting", "tap SoundToggle");
        Assert.Contains("SoundText=\"SOUND OFF\"", s[1]);
        Assert.Contains("SoundText=\"SOUND ON\"", s[2]);
    }

    [Fact]
    public void HowToPlayInTheSettingsAndHelpOnTheBoardOpenTheirDialogs()
    {
        string[] s = Play(HostRun.NewDataDir(), "tap btn_Setting", "tap btn_HTPSetting", "tap btn_CloseDialog", "tap btn_OutSetting",
            "tap btn_MainLevel", "tap Item0", "tap Item0", "tap btn_Help");
        Assert.Contains("[AY_DialogView HowToPlayDialog]\n  texts: Title=\"HOW TO PLAY\"", s[2]);
        Assert.Contains("[AY_DialogView HelpDialog]\n  texts: Title=\"STUCK?\"", s[8]);
    }

    [Fact]
    public void SettingsShowTheVersion()
    {
        Assert.Contains("VerText=\"Version 1.0.0\"", Play(HostRun.NewDataDir(), "tap btn_Setting")[1]);
    }

    [Fact]
    public void ThirtyTapsOpenTheCheatMenuWhoseCodeMovesProgress()
    {
        // The setting "tap btn_Cheat 29" repeats the tap 29 times; the next single tap makes
        // thirty and shows btn_CheatDialog. The code gotolevel12 then moves pack 2's progress to
        // 2/10, and two backs lead back to Home.
        string[] s = Play(HostRun.NewDataDir(), "tap btn_Setting", "tap btn_Cheat 29", "tap btn_Cheat", "tap btn_CheatDialog",
            "type CheatCodeInput gotolevel12", "tap btn_RunCheat", "back", "back", "tap btn_MainLevel");
        Assert.DoesNotContain("btn_CheatDialog", Buttons(s[2]));
        Assert.Contains("btn_CheatDialog", Buttons(s[3]));
        Assert.Contains("[CheatDialog CheatDialog]", s[4]);
        Assert.Contains("Message=\"gotolevel 12\"", s[6]);
        Assert.DoesNotContain("[CheatDialog", s[7]);
        Assert.Contains("[HomeScreen HomeScreen]", s[8]);
        Assert.Contains("m_ProgressText=\"2/10\"", s[9]);
        Assert.Contains("Item1", Buttons(s[9]));
    }
}
