using System.IO;
using GameServer;
using Xunit;

// Issue 4: outside services: the game's server (analytics, redeem) and ads, through their stand-ins.
public class OutsideServicesTests
{
    [Fact]
    public void AnAnalyticsBatchReachesTheServer()
    {
        using (Server server = HostRun.StartServer())
        {
            string dir = HostRun.NewDataDir();
            // The 31 s wait gives the pending analytics batch time to reach the server before the
            // run ends.
            HostRun.Run(dir, server.BaseUrl, "tap btn_MainLevel", "back", "wait 31");
            Assert.Contains(server.Log, l => l.StartsWith("gta: ") && l.Contains("start_click"));
            // Once delivered, the event must be gone from the cached queue.
            Assert.DoesNotContain("start_click", File.ReadAllText(Path.Combine(dir, "cache", "gta_log_list")));
        }
    }

    // Through the start, in a fresh process: the ads' state (loaded, showing, skipped until) is static and outlives in-process tests.
    [Fact]
    public void InterstitialsWaitOutASkipAndEndWithRemoveAds()
    {
        using (Server server = HostRun.StartServer())
        {
            string dir = HostRun.DataDir("apprecorder", "{\"Level\":5}"), data = Path.Combine(dir, "ay_data");
            // the failed purchase holds interstitials back for 60 s: none after level 5, one after level 6
            string played = HostRun.Run(dir, server.BaseUrl, "tap btn_MainLevel", "tap Item0", "tap Item4", "tap btn_ADBanner", "tap btn_Buy1",
                "tap btn_CloseDialog", "tap btn_CloseDialog", "swipe 1 0", "swipe 1 2", "swipe 2 1 0", "tap btn_AfterWinSub", "wait 61",
                "swipe 2 1", "swipe 2 0", "swipe 1 2 0", "swipe 2 0 1");
            Assert.Contains("[WinSubLevelDialog", HostRun.After(played, "swipe 2 0 1"));
            // A count of one: level 5's win fell inside the 60 s hold, and level 6's win, after
            // wait 61, showed the only interstitial.
            Assert.Contains("\"ad_as_show_count\":1", File.ReadAllText(Path.Combine(data, "sys.json")));

            // ads removed by a redeemed code: no banner on the board, no interstitial after the win
            played = HostRun.Run(dir, server.BaseUrl, "tap btn_Setting", "tap btn_Redeem", "type CodeInputField NOADS", "tap btn_ExcuteRedeem",
                "alert ok", "tap btn_Back", "tap btn_OutSetting", "tap btn_MainLevel", "tap Item0", "tap Item6",
                "swipe 2 1", "swipe 2 0 1", "swipe 0 2 1", "swipe 1 2 0");
            Assert.Contains("alert: Redeem succeeded: Ads are removed.", HostRun.After(played, "tap btn_ExcuteRedeem"));
            // The board printed right after the level opens; its buttons must not list the banner.
            string board = HostRun.After(played, "tap Item6");
            Assert.Contains("[PlayGroundScreen PlayGroundScreen]", board);
            Assert.DoesNotContain("btn_ADBanner", board);
            Assert.Contains("[WinSubLevelDialog", HostRun.After(played, "swipe 1 2 0"));
            Assert.Contains("\"is_removeads\":1", File.ReadAllText(Path.Combine(data, "sys.json")));
            // Still one: the win after the redeem added no show.
            Assert.Contains("\"ad_as_show_count\":1", File.ReadAllText(Path.Combine(data, "sys.json")));
        }
    }
}
