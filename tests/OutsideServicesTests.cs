using System;
using System.IO;
using GameServer;
using OnePF;
using RalbeVex.Private;
using RalbeVex.Public;
using UnityEngine;
using Xunit;

// Issue 4: outside services: the game's server (puzzles, analytics, redeem), billing and ads, through their stand-ins.
public class OutsideServicesTests
{
    // A new player's data folder and the SDK started on it as GameApp's Awake starts it.
    static void Fresh()
    {
        Application.persistentDataPath = HostRun.NewDataDir();
        // the SDK's network helper lives as long as the process; a reset world may have destroyed it
        if (AY_Helper.GetInstance() == null)
        {
            new GameObject("AY_Helper", typeof(AY_Helper));
        }
        AY_RalbeVex.Init();
    }

    // The server stand-in on a free port, with the game's hosts pointed at it.
    static void WithServer(Action<Server> test)
    {
        using (Server server = HostRun.StartServer())
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.BaseUrl);
            try
            {
                test(server);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
            }
        }
    }

    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 1200 && !done(); i++)
        {
            EngineLoop.Step();
        }
        Assert.True(done());
    }

    [Fact]
    public void ACreatedPuzzleIsFetchedAndPassedFromTheServer()
    {
        WithServer(server =>
        {
            Fresh();
            string puzzle = "{\"queue\":\"TAB\",\"words\":[\"AT\",\"BAT\",\"TAB\"]}";
            string id = null, fetched = null;
            int ret = -1;
            bool? passed = null;
            AY_Puzzle.CreatePuzzle(puzzle, x => id = x ?? "");
            Until(() => id != null);
            Assert.NotEqual("", id);
            AY_Puzzle.FetchPuzzle(id, (r, p) => { ret = r; fetched = p; });
            Until(() => ret >= 0);
            Assert.Equal(0, ret);
            Assert.Equal(new[] { "AT", "BAT", "TAB" }, new LevelInfo(fetched).words);
            AY_Puzzle.PassPuzzle(id, ok => passed = ok);
            Until(() => passed != null);
            Assert.True(passed);
            Assert.Contains("passpuzzle " + id + " passes: 1", server.Log);

            ret = -1;
            AY_Puzzle.FetchPuzzle("ZZZZ", (r, p) => { ret = r; fetched = p; });
            Until(() => ret >= 0);
            Assert.Equal(1, ret);
            Assert.Null(fetched);
        });
    }

    [Fact]
    public void AnAnalyticsBatchReachesTheServer()
    {
        WithServer(server =>
        {
            string dir = HostRun.NewDataDir();
            HostRun.Run(dir, server.BaseUrl, "tap btn_MainLevel", "back", "wait 31");
            Assert.Contains(server.Log, l => l.StartsWith("gta: ") && l.Contains("start_click"));
            Assert.DoesNotContain("start_click", File.ReadAllText(Path.Combine(dir, "cache", "gta_log_list")));
        });
    }

    [Fact]
    public void APurchaseAnswersFailedAndAddsNothing()
    {
        Fresh();
        if (GameObject.Find("OpenIABEventManager") == null)
        {
            new GameObject("OpenIABEventManager", typeof(OpenIABEventManager));
        }
        EngineLoop.RunSeconds(1);
        int hints = AY_ItemMgr.GetItemCount("hint");
        foreach (string goods in new[] { "hint_1", "noads" })
        {
            int ret = -1;
            AY_ItemMgr.BuyItem(goods, r => ret = r);
            Until(() => ret >= 0);
            Assert.Equal(AY_IAPMgr.PURCHASE_RESULT_FAILED, ret);
            Assert.Contains("purchaseProduct " + goods, OpenIAB.Calls);
        }
        Assert.Equal(hints, AY_ItemMgr.GetItemCount("hint"));
        Assert.False(AY_AdsUtils.IsRemoveAds());
    }

    // Through the start, in a fresh process: the ads' state (loaded, showing, skipped until) is static and outlives in-process tests.
    [Fact]
    public void InterstitialsWaitOutASkipAndEndWithRemoveAds()
    {
        WithServer(server =>
        {
            string dir = HostRun.DataDir("apprecorder", "{\"Level\":5}"), data = Path.Combine(dir, "ay_data");
            // the failed purchase holds interstitials back for 60 s: none after level 5, one after level 6
            string played = HostRun.Run(dir, server.BaseUrl, "tap btn_MainLevel", "tap Item0", "tap Item4", "tap btn_ADBanner", "tap btn_Buy1",
                "tap btn_CloseDialog", "tap btn_CloseDialog", "swipe 1 0", "swipe 1 2", "swipe 2 1 0", "tap btn_AfterWinSub", "wait 61",
                "swipe 2 1", "swipe 2 0", "swipe 1 2 0", "swipe 2 0 1");
            Assert.Contains("[WinSubLevelDialog", HostRun.After(played, "swipe 2 0 1"));
            Assert.Contains("\"ad_as_show_count\":1", File.ReadAllText(Path.Combine(data, "sys.json")));

            played = HostRun.Run(dir, server.BaseUrl, "tap btn_Setting", "tap btn_Redeem", "type CodeInputField NOADS", "tap btn_ExcuteRedeem",
                "alert ok", "tap btn_Back", "tap btn_OutSetting", "tap btn_MainLevel", "tap Item0", "tap Item6",
                "swipe 2 1", "swipe 2 0 1", "swipe 0 2 1", "swipe 1 2 0");
            Assert.Contains("[WinSubLevelDialog", HostRun.After(played, "swipe 1 2 0"));
            Assert.Contains("\"is_removeads\":1", File.ReadAllText(Path.Combine(data, "sys.json")));
            Assert.Contains("\"ad_as_show_count\":1", File.ReadAllText(Path.Combine(data, "sys.json")));
        });
    }
}
