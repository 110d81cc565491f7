/*
 * Drives the host against a local game server from HostRun.StartServer, whose BaseUrl becomes
 * GAME_SERVER_URL so that game requests reach it. The tests check the leaderboard, invite dialog
 * and logout screens in the printed output and, for the first test, the server's request log.
 * Tests run with no server pass null, which leaves Run's fallback URL in place. One test sets
 * GAME_SETTINGS_VIEW, which the child process inherits, and clears it in finally.
 */
using System;
using System.Linq;
using GameServer;
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using Xunit;

// Issue 12: Facebook friends (the sign-in stand-in's me 10000, friends 10001-10004, invitable 20001-20003).
public class FacebookTests
{
    /// <summary>
    /// Back three times and then Home, to leave a level for the home screen.
    /// </summary>
    static readonly string[] Home = { "tap btn_Back", "tap btn_Back", "tap btn_Back", "tap btn_Home" };

    // The screen printed after each command, by the command's text (the last one so named).
    static string After(string[] screens, string command)
    {
        // Picks the latest match when a command repeats; Last throws if there is none.
        return screens.Last(s => s.StartsWith(command + "\n"));
    }

    [Fact]
    public void TheLeaderBoardConnectsListsFriendsAndYouAndYourRowRisesAfterALevelUp()
    {
        using (Server server = HostRun.StartServer())
        {
            // Wins level 1 before the first leaderboard visit connects, then uses the cheat to
            // jump to level 8 (Item7), wins it and opens the leaderboard again.
            string[] s = HostRun.Run(HostRun.NewDataDir(), server.BaseUrl, new[] {
                "tap btn_MainLevel", "tap Item0", "tap Item0", "swipe 1 0", "swipe 2 1 0", "swipe 0 2 1" }.Concat(Home).Concat(new[] {
                "tap btn_LeaderBoard", "tap btn_Back", "tap btn_Setting", "tap btn_Cheat 30", "tap btn_CheatDialog",
                "type CheatCodeInput gotolevel8", "tap btn_RunCheat", "tap btn_CloseDialog", "tap btn_OutSetting",
                "tap btn_MainLevel", "tap Item0", "tap Item7", "swipe 1 0", "swipe 1 0 2", "swipe 2 0 1", "swipe 0 2 1" }).Concat(Home).Concat(new[] {
                "tap btn_LeaderBoard" }).ToArray()).Split("\n> ");
            string first = s.First(x => x.StartsWith("tap btn_LeaderBoard\n"));
            Assert.StartsWith("tap btn_LeaderBoard\n[LeaderBoardScreen LeaderBoardScreen]", first);
            // Rows are ranked by score, highest first, with you fifth at 10.
            Assert.Contains("rankText=\"1\"  FBName=\"Ben Carter\"  info=\"Score: 450\"  rankText=\"2\"  FBName=\"Dan Rivera\"  info=\"Score: 315\"  "
                + "rankText=\"3\"  FBName=\"Alice Moss\"  info=\"Score: 140\"  rankText=\"4\"  FBName=\"Chloe Park\"  info=\"Score: 70\"  "
                + "rankText=\"5\"  FBName=\"You\"  info=\"Score: 10\"", first);
            Assert.Contains("buttons: btn_Back btn_Invite", first);
            string last = After(s, "tap btn_LeaderBoard");
            // At 80 your row moves up from fifth to fourth, above the 70 that was fourth.
            Assert.Contains("rankText=\"3\"  FBName=\"Alice Moss\"  info=\"Score: 140\"  rankText=\"4\"  FBName=\"You\"  info=\"Score: 80\"  "
                + "rankText=\"5\"  FBName=\"Chloe Park\"", last);
            // level 1 was won before connecting: only the level-up made while connected is mirrored
            lock (server.Log)
            {
                Assert.Equal(new[] { "setlargedata 10000: {\"Level\":8} tag levelend" }, server.Log.Where(x => x.StartsWith("setlargedata")));
            }
        }
    }

    [Fact]
    public void InvitingFromTheLeaderBoardSendsToTheFriendsTicked()
    {
        using (Server server = HostRun.StartServer())
        {
            // The toggle taps go: 1 on, 3 on, 3 off, 1 off, 2 on, 3 on. So s[6] has none ticked
            // and the final state has 2 and 3 ticked. s[2] is the dialog and s[9] follows the
            // invite.
            string[] s = HostRun.Run(HostRun.NewDataDir(), server.BaseUrl, "tap btn_LeaderBoard", "tap btn_Invite",
                "tap selectToggle#1", "tap selectToggle#3", "tap selectToggle#3", "tap selectToggle#1", "tap selectToggle#2",
                "tap selectToggle#3", "tap btn_DoInvite").Split("\n> ");
            // With nothing ticked yet, the send button is absent.
            Assert.Contains("[InviteDialog InviteDialog]\n  texts: FBName=\"Eva Lindqvist\"  FBName=\"Farid Haddad\"  FBName=\"Grace O'Neill\"\n"
                + "  buttons: selectToggle#1-3 btn_CloseDialog\n", s[2]);
            Assert.Contains("buttons: selectToggle#1-3 btn_DoInvite btn_CloseDialog", s[3]);
            Assert.Contains("buttons: selectToggle#1-3 btn_DoInvite btn_CloseDialog", s[5]);
            // All unticked again, so btn_DoInvite is hidden once more.
            Assert.Contains("buttons: selectToggle#1-3 btn_CloseDialog", s[6]);
            Assert.Contains("buttons: selectToggle#1-3 btn_DoInvite btn_CloseDialog", s[8]);
            Assert.StartsWith("tap btn_DoInvite\n[LeaderBoardScreen LeaderBoardScreen]", s[9]);
            Assert.Contains("[HintMessage Hint]\n  texts: Message=\"Invitation sent!\"", s[9]);
            // ticked at the end: Farid Haddad and Grace O'Neill
            Assert.EndsWith("\" to 20002 20003", s[9]);
            Assert.DoesNotContain("InviteDialog", s[9]);
        }
    }

    [Fact]
    public void WithNoInvitableFriendsTheInviteDialogSaysSo()
    {
        // s[6] follows btn_Invite; the test flag is set from the cheat dialog beforehand.
        string[] s = HostRun.Run(HostRun.NewDataDir(), null, "tap btn_Setting", "tap btn_Cheat 30", "tap btn_CheatDialog",
            "tap _non_invitable_friends_test", "tap btn_CloseDialog", "tap btn_Invite").Split("\n> ");
        Assert.Contains("[InviteDialog InviteDialog]\n  texts: m_NonInvitableText=\"All your friends are already playing!\"\n"
            + "  buttons: btn_CloseDialog\n", s[6]);
    }

    // The settings view with the logout button is the dialog one: the start runs as that build.
    [Fact]
    public void LoggingOutFromTheSettingDialogHidesTheLogoutButton()
    {
        // ProcessStartInfo copies this process's environment, so the host started by Run sees the
        // variable.
        Environment.SetEnvironmentVariable("GAME_SETTINGS_VIEW", "Dialog");
        try
        {
            // s[1] is the settings dialog before connecting. Inviting connects, so s[3] shows the
            // logout button, s[4] is the logout dialog and s[5] follows the logout.
            string[] s = HostRun.Run(HostRun.NewDataDir(), null, "tap btn_Setting", "tap btn_Invite", "tap btn_CloseDialog",
                "tap btn_Logout", "tap btn_LogoutFB").Split("\n> ");
            Assert.Contains("[SettingDialog SettingDialog]", s[1]);
            Assert.DoesNotContain("btn_Logout", s[1]);
            Assert.Contains("btn_Logout", s[3]);
            Assert.Contains("[LogoutDialog LogoutDialog]\n  buttons: btn_LogoutFB btn_CloseDialog", s[4]);
            Assert.DoesNotContain("LogoutDialog", s[5]);
            Assert.Contains("[SettingDialog SettingDialog]", s[5]);
            // The first line is skipped because the echoed command "tap btn_LogoutFB" itself
            // contains btn_Logout.
            Assert.DoesNotContain("btn_Logout", s[5].Substring(s[5].IndexOf('\n')));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_SETTINGS_VIEW", null);
        }
    }
}
