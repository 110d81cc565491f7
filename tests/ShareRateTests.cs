/*
 * Checks sharing, rating, the questionnaire and support in two ways. First, HostRun plays scripted
 * taps up to a level's end, and the tests read the printed screens and the saved apprecorder and
 * ay_item_recorder files. Dir seeds the level, the flags and the hint count; Play turns the
 * level's word list into swipes and returns only the screens from the level's end on. Second,
 * Fresh rebuilds the world and boots the game in this process, so RateHelper, ShareHelper and
 * AY_Share can be called directly while AndroidDevice records events, the pending share and the
 * pending alert. Dispose resets the world after each test.
 */
using System;
using System.IO;
using System.Linq;
using RalbeVex.Private;
using RalbeVex.Public;
using SimpleJSON;
using UnityEngine;
using Xunit;

// Issue 11: sharing for free hints, rating the app, the questionnaire and support, through the start; then the once-only rules.
public class ShareRateTests : IDisposable
{
    /// <summary>
    /// Store and Support are the exact device lines the host prints when the store page or the
    /// support link opens; several tests look for them.
    /// </summary>
    const string Store = "device: opened market://details?id=com.example.wordgame";
    const string Support = "device: opened https://support.example/?aid=123&ver=100&t=2&did=";

    // A data folder at the given level, with the given apprecorder entries and hint count.
    static string Dir(int level, string recorder = "", int hints = -1)
    {
        // recorder is pasted raw into the object, so callers start it with a comma: Dir(20,
        // ",\"QuCmpl\":true") saves {"Level":20,"QuCmpl":true}.
        string apprecorder = "{\"Level\":" + level + recorder + "}";
        // A negative hints leaves ay_item_recorder unwritten.
        return hints < 0 ? HostRun.DataDir("apprecorder", apprecorder)
            : HostRun.DataDir("apprecorder", apprecorder, "ay_item_recorder", "{\"hint\":" + hints + "}");
    }

    // Home → the level (a pack's last level is won with all its words), then the commands; the screen after each (0 = the level).
    static string[] Play(string dir, int level, bool win, params string[] commands)
    {
        // Reads the shipped levels.json from the test output folder and takes the entry keyed by
        // the level number.
        JSONNode info = JSONNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "levels.json")))[level.ToString()];
        string queue = info["queue"].Value;
        // Each word becomes one swipe of queue indices. For a letter c at position i, it takes c's
        // n-th place in the queue, where n counts the c's already used earlier in the same word,
        // so repeated letters land on different tiles. With queue "aba", the word "aa" gives
        // "swipe 0 2". A "wait 2" follows the last swipe.
        string[] swipes = win ? info["words"].Childs.Select(w => "swipe " + string.Join(" ", w.Value.Select((c, i) =>
            Enumerable.Range(0, queue.Length).Where(k => queue[k] == c).ElementAt(w.Value.Take(i).Count(x => x == c))))).Append("wait 2").ToArray() : new string[0];
        // Matches the 10/10/5 pack layout: level 20 gives pack 2, sub 10; level 25 gives pack 3,
        // sub 5.
        int pack = level > 20 ? 3 : level > 10 ? 2 : 1, sub = level - (pack - 1) * 10;
        // List items are zero-based, so pack 2, sub 10 taps Item1 and then Item9.
        string[] open = { "tap btn_MainLevel", "tap Item" + (pack - 1), "tap Item" + (sub - 1) };
        // Splitting at each prompt and skipping 3 drops the start screen and the screens after the
        // first two open taps, so s[0] is the board the third tap opens.
        string[] s = HostRun.Run(dir, null, open.Concat(swipes).Concat(commands).ToArray()).Split("\n> ").Skip(3).ToArray();
        // Any exception the run logged fails the test here, even if the screens look right.
        Assert.DoesNotContain("Exception", HostRun.LastErrors);
        // Skipping the swipes and their trailing wait makes index 0 the screen after the win (or
        // the board when not winning), and index k the screen after the k-th command.
        return s.Skip(swipes.Length).ToArray();
    }

    static string Buttons(string screen)
    {
        // Takes the last buttons line other than the ad banner's.
        return screen.Split('\n').Last(l => l.StartsWith("  buttons:") && !l.Contains("btn_ADBanner"));
    }

    [Fact]
    public void OutOfHintsSharingOnFacebookThenTwitterGivesHintsOnceEachAndACancelGivesNothing()
    {
        // Level 3 with no hints left, so the board's more-hint button opens the share offer.
        string dir = Dir(3, "", 0);
        string[] s = Play(dir, 3, false, "tap btn_MoreHint", "tap btn_ShareF", "share ok", "tap btn_ShareT", "share cancel", "tap btn_ShareT",
            "share ok");
        Assert.Contains("[MoreHintDialog MoreHintDialog]\n  texts: Info=\"Share the game and get up to 20 free hints!\"  FBGift=\"+10 HINTS\"  TWGift=\"+10 HINTS\"", s[1]);
        Assert.Contains("share sheet: ShareWithFacebook: http://share.example/nfs/a123_v100_t2_mapp_l0.html?rt=", s[2]);
        // After the Facebook share the count is 10 and its button is gone. A cancelled Twitter
        // share keeps both the count and btn_ShareT. The later accepted share raises the count to
        // 20 and removes that button too.
        Assert.Contains("HintCount=\"10\"", s[3]);
        Assert.Equal("  buttons: btn_ShareT btn_Shop btn_CloseDialog", Buttons(s[3]));
        Assert.Contains("share sheet: ShareWithTwitter: I'm playing a fun word puzzle game. Come and join me!", s[4]);
        Assert.Contains("device: share cancelled: ShareWithTwitter", s[5]);
        Assert.Contains("HintCount=\"10\"", s[5]);
        Assert.Contains("btn_ShareT", Buttons(s[5]));
        Assert.Contains("HintCount=\"20\"", s[7]);
        Assert.Equal("  buttons: btn_Shop btn_CloseDialog", Buttons(s[7]));
        Assert.Contains("\"FBShare\":true,\"TwitterShare\":true", HostRun.Saved(dir, "apprecorder"));
        Assert.Contains("\"hint\":20", HostRun.Saved(dir, "ay_item_recorder"));
    }

    [Fact]
    public void AfterPackTwoTheQuestionnaireIsAnsweredToItsEndForHintsOnceThenRatesTheApp()
    {
        // Level 20 is pack 2's last level. With no flags saved, winning it opens the
        // questionnaire.
        string dir = Dir(20);
        string[] s = Play(dir, 20, true, "tap StartBtn", "tap Answer2", "tap NextBtn", "tap Answer1", "tap NextBtn", "tap Answer3", "tap NextBtn", "tap RateBtn");
        Assert.Contains("[QuestionnaireDialog QuestionnaireDialog]\n  texts: Title=\"QUICK SURVEY\"  StartHint=\"Answer 3 quick questions and get 10 hints!\"", s[0]);
        Assert.Contains("Title=\"QUESTION 1\"  Des=\"How much do you enjoy the game?\"  QuAnswer1_1=\"I love it\"", s[1]);
        Assert.Equal("  buttons: Answer1 Answer2 Answer3 btn_CloseDialog", Buttons(s[1]));
        // NextBtn appears only once an answer has been picked.
        Assert.Equal("  buttons: Answer1 Answer2 Answer3 NextBtn btn_CloseDialog", Buttons(s[2]));
        Assert.Contains("Title=\"QUESTION 2\"  Des=\"How hard are the levels for you?\"", s[3]);
        Assert.Contains("Title=\"QUESTION 3\"  Des=\"How often do you play?\"", s[5]);
        Assert.Contains("Title=\"THANK YOU!\"  RateInfo=\"Thank you! You got 10 hints.\"", s[7]);
        Assert.Contains("Message=\"+10 hints\"", s[7]);
        Assert.Equal("  buttons: RateBtn btn_CloseDialog", Buttons(s[7]));
        Assert.Contains(Store, s[8]);
        Assert.Equal("  buttons: btn_MainShareF btn_MainShareT btn_NextPack", Buttons(s[8]));
        Assert.Contains("\"QuCmpl\":true,\"HaveClickRate\":true", HostRun.Saved(dir, "apprecorder"));
        // 16 is the 3 starting hints, plus 3 for finishing pack 2 the first time, plus 10 for the
        // questionnaire.
        Assert.Contains("\"hint\":16", HostRun.Saved(dir, "ay_item_recorder"));
    }

    [Fact]
    public void SharingAClearedPackGivesHintsOnce()
    {
        // QuCmpl and HaveClickRate are already saved, so the win screen shows the share offer with
        // no dialog over it.
        string dir = Dir(20, ",\"QuCmpl\":true,\"HaveClickRate\":true");
        string[] s = Play(dir, 20, true, "tap btn_MainShareF", "share ok", "wait 2", "tap btn_MainShareT", "share ok", "wait 2");
        Assert.Contains("ShareInfo=\"Share and get 3 free hints\"", s[0]);
        Assert.DoesNotContain("Dialog", s[0]);
        Assert.Contains("share sheet: ShareWithFacebook: http://share.example/", s[1]);
        Assert.Contains("device: shared: ShareWithFacebook", s[2]);
        Assert.Contains("device: shared: ShareWithTwitter", s[5]);
        // The wait after each share lets the screen settle; the next-pack button is still offered
        // at the end.
        Assert.Contains("btn_NextPack", Buttons(s[6]));
        Assert.Contains("\"hint\":9", HostRun.Saved(dir, "ay_item_recorder"));
    }

    [Fact]
    public void SharingTheFinishedGameGivesNothingAndRateOpensTheStore()
    {
        string dir = Dir(25, ",\"QuCmpl\":true,\"HaveClickRate\":true");
        string[] s = Play(dir, 25, true, "tap btn_ShareF", "share ok", "tap btn_ShareT", "share ok", "tap btn_Rate", "tap btn_ToAppWin");
        Assert.Equal("  buttons: btn_Rate btn_ShareF btn_ShareT btn_AfterFinish", Buttons(s[0]));
        Assert.Contains("share sheet: ShareWithFacebook: http://share.example/", s[1]);
        Assert.Contains("device: shared: ShareWithFacebook", s[2]);
        Assert.Contains("device: shared: ShareWithTwitter", s[4]);
        Assert.Contains("[RateAppDialog RateAppDialog]\n  texts: RateApp1=\"Thank you! Would you rate us in the store?\"", s[5]);
        Assert.Contains(Store, s[6]);
        // The item file is never written, so finishing the game and sharing it added no hints.
        Assert.Equal("", HostRun.Saved(dir, "ay_item_recorder"));
    }

    [Fact]
    public void FiveStarsAfterPackTwoLeadToTheStore()
    {
        // The questionnaire is done but the app was never rated, so winning level 20 brings up
        // RateDialog; OK with the stars as they are leads to RateAppDialog and then the store.
        string dir = Dir(20, ",\"QuCmpl\":true");
        string[] s = Play(dir, 20, true, "tap btn_OK", "tap btn_ToAppWin");
        Assert.Contains("[RateDialog RateDialog]\n  texts: Rate1=\"Do you like the game? Tap the stars to rate it!\"", s[0]);
        Assert.Contains("[RateAppDialog RateAppDialog]", s[1]);
        Assert.Contains(Store, s[2]);
        Assert.Contains("\"RateBPopTime\":1,\"HaveClickRate\":true", HostRun.Saved(dir, "apprecorder"));
    }

    [Fact]
    public void ThreeStarsOnTheFinishScreenLeadToSupport()
    {
        string dir = Dir(25, ",\"QuCmpl\":true");
        // Picking three stars before OK leads to the support email dialog and then the support
        // link, not the store.
        string[] s = Play(dir, 25, true, "tap Star3", "tap btn_OK", "tap btn_SendEmailWin");
        Assert.Contains("[RateDialog RateDialog]", s[0]);
        Assert.Contains("[SendEmailDialog SendEmailDialog]\n  texts: SendEmail1=", s[2]);
        Assert.Contains(Support, s[3]);
        Assert.Contains("\"HaveClickEmailWithRate\":true", HostRun.Saved(dir, "apprecorder"));
    }

    [Fact]
    public void SupportAndRateFromTheSettings()
    {
        string dir = HostRun.NewDataDir();
        // Without Play the split keeps the start screen at index 0, so s[2] and s[3] are the
        // screens after btn_Support and btn_ToAppConfig.
        string[] s = HostRun.Run(dir, null, "tap btn_Setting", "tap btn_Support", "tap btn_ToAppConfig").Split("\n> ");
        Assert.Contains(Support, s[2]);
        Assert.Contains(Store, s[3]);
        Assert.Contains("\"HaveClickRate\":true", HostRun.Saved(dir, "apprecorder"));
    }

    public void Dispose()
    {
        // Resets after every test, including the host-driven ones, so objects made in this process
        // don't reach the next test.
        EngineLoop.ResetWorld();
    }

    // In the game's own process, on a new player's data.
    static void Fresh()
    {
        EngineLoop.ResetWorld();
        AndroidDevice.Reset();
        AY_ShareHelper.AddAction(null);
        // The share helper object is created only when absent, so calling Fresh twice in one test
        // does not make a second one.
        if (GameObject.Find("AY_ShareHelper") == null) new GameObject("AY_ShareHelper", typeof(AY_ShareHelper));
        Program.Boot(HostRun.NewDataDir());
    }

    [Fact]
    public void TheQuestionnaireAndTheRatingAreAskedAfterTheListedPacksUntilDone()
    {
        Fresh();
        // Packs 2 and 3 ask for the questionnaire and the rating; pack 1 does not.
        Assert.Equal(new[] { false, true, true }, new[] { 1, 2, 3 }.Select(p => RateHelper.RequireShowQuestionnaire(p)));
        Assert.Equal(new[] { false, true, true }, new[] { 1, 2, 3 }.Select(p => RateHelper.RequireShowRate(p)));
        int hints = HintMgr.hintCount;
        // Finishing the questionnaire adds 10 hints and stops it being asked again; the rating's
        // email button ends the rating prompt and opens the support link.
        RateHelper.HandleQuestionnaireCmpl();
        Assert.Equal(hints + 10, HintMgr.hintCount);
        Assert.False(RateHelper.RequireShowQuestionnaire(3));
        RateHelper.HandleEmailBtnClickedWithRate();
        Assert.False(RateHelper.RequireShowRate(3));
        Assert.StartsWith("opened https://support.example/", AndroidDevice.Events.Last());

        // The second Fresh starts over on new data. qu_enable 0 turns the questionnaire off even
        // after pack 2, and the win screen's rate button ends the rating prompt and opens the
        // store.
        Fresh();
        AY_Data.SetInt("appparams", "qu_enable", 0);
        Assert.False(RateHelper.RequireShowQuestionnaire(2));
        RateHelper.HandleRateBtnClicked("btn_ToAppWin");
        Assert.False(RateHelper.RequireShowRate(2));
        Assert.Equal("opened market://details?id=com.example.wordgame", AndroidDevice.Events.Last());
    }

    [Fact]
    public void SharingOnTwitterWithoutItsAppShowsAnAlertAndGivesNothing()
    {
        Fresh();
        string results = "";
        // With the Twitter app missing, no share sheet opens. An alert shows instead, and only
        // after it is answered does the callback report failure and no reward.
        AndroidDevice.InstalledPackages.Remove("com.twitter.android");
        ShareHelper.ShareStage(ShareHelper.Platform.Twitter, 1, (success, reward) => results += success + "/" + reward);
        Assert.Null(AndroidDevice.PendingShare);
        Assert.Equal("Twitter: Please install the Twitter app and log in first. (ok = OK)", AndroidDevice.PendingAlert);
        AndroidDevice.AnswerAlert("ok");
        Assert.Equal("False/False", results);
    }

    [Fact]
    public void SharingATextureOrAStreamingAssetsImageSharesTheImageWithTheText()
    {
        Fresh();
        AY_Share.ShareWithTexture("Word game", "Play with me", "http://share.example/", new Texture2D(4, 4));
        // The texture is written to a numbered share_image PNG whose path rides along with the
        // title, text and link.
        Assert.Matches("^ShareAllContentFromExternal: Word game \\| Play with me\nhttp://share.example/ \\| .*share_image_\\d+\\.png \\| ", AndroidDevice.PendingShare);
        // Each share is answered before the next begins, so PendingShare then holds only the
        // streaming-assets share, which points at the file under streamingAssetsPath.
        AndroidDevice.AnswerShare(true);
        AY_Share.ShareWithStreamingAssets("Word game", "Play with me", "http://share.example/", "share.png");
        Assert.EndsWith(" | " + Path.Combine(Application.streamingAssetsPath, "share.png") + " | Choose to share...", AndroidDevice.PendingShare);
        AndroidDevice.AnswerShare(true);
    }
}
