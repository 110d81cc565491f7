/*
 * Drives the redeem flow from settings through HostRun. Codes are typed and sent to a test Server
 * or a bare HttpListener, and each test checks the alert, hint count, progress, remove-ads flag or
 * server log. Redeem builds the whole command list. ServerLog reads the log under a lock on the
 * list, and SysData reads the saved sys.json. One test gives the server its own redeem table file.
 * Another switches the settings view with an environment variable and clears it in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using GameServer;
using Xunit;

public class RedeemTests
{
    /// <summary>
    /// The alert for a failed answer with no message, an empty body, or no server at all.
    /// </summary>
    const string NetAlert = "alert: Redeem failed: Could not reach the server. Please check your network and try again.";

    static string ServerLog(Server server)
    {
        // Joined while holding a lock on the list, so any writer locking the same list waits until
        // the read ends.
        lock (server.Log)
        {
            return string.Join("\n", server.Log);
        }
    }

    // Home → Settings → Redeem, then each code typed and sent, the alert answered; back home, then the extra commands.
    static string Redeem(string dataDir, string serverUrl, string[] codes, params string[] after)
    {
        List<string> commands = new List<string> { "tap btn_Setting", "tap btn_Redeem" };
        // Each code adds a type, a send and an alert answer. For codes X and Y the run is Setting,
        // Redeem, the three for X, the three for Y, Back, OutSetting, then the extras.
        foreach (string code in codes)
        {
            commands.AddRange(new[] { "type CodeInputField " + code, "tap btn_ExcuteRedeem", "alert ok" });
        }
        commands.AddRange(new[] { "tap btn_Back", "tap btn_OutSetting" });
        commands.AddRange(after);
        return HostRun.Run(dataDir, serverUrl, commands.ToArray());
    }

    static string SysData(string dataDir)
    {
        return File.ReadAllText(Path.Combine(dataDir, "ay_data", "sys.json"));
    }

    [Fact]
    public void AHintsCodeRaisesTheHintCount()
    {
        using (Server server = HostRun.StartServer())
        {
            string output = Redeem(HostRun.NewDataDir(), server.BaseUrl, new[] { "hi-nts5!" });
            // Before settings open, the count is the starting 3.
            Assert.Contains("HintCount=\"3\"", output.Substring(0, output.IndexOf("> tap btn_Setting")));
            // "hi-nts5!" is shown as HINTS5: the characters that are neither letters nor digits
            // are dropped, and the rest is upper-cased.
            Assert.Contains("Text=\"HINTS5\"", HostRun.After(output, "type CodeInputField"));
            Assert.Contains("alert: Redeem succeeded: You got 5 hints!", HostRun.After(output, "tap btn_ExcuteRedeem"));
            // Three starting hints plus five from the code give 8.
            Assert.Contains("HintCount=\"8\"", HostRun.After(output, "tap btn_OutSetting"));
            Assert.Contains("fetchredeem HINTS5 ", ServerLog(server));
        }
    }

    [Fact]
    public void ARestoreLevelCodeMovesTheProgress()
    {
        using (Server server = HostRun.StartServer())
        {
            string dir = HostRun.NewDataDir();
            string before = HostRun.Run(dir, server.BaseUrl, "tap btn_MainLevel");
            Assert.Contains("buttons: btn_Home Item0 Item3", before);
            string output = Redeem(dir, server.BaseUrl, new[] { "LEVEL25" }, "tap btn_MainLevel");
            Assert.Contains("alert: Redeem succeeded: Your progress is restored to level 25.", HostRun.After(output, "tap btn_ExcuteRedeem"));
            string after = HostRun.After(output, "tap btn_MainLevel");
            // After LEVEL25 the list reads 5/5 and shows items 0 to 3, where before only Item0 and
            // Item3 were listed.
            Assert.Contains("m_ProgressText=\"5/5\"", after);
            Assert.Contains("buttons: btn_Home Item0 Item1 Item2 Item3", after);
        }
    }

    [Fact]
    public void AnEmptyCodeAsksNothing()
    {
        using (Server server = HostRun.StartServer())
        {
            // Sending an empty field shows no alert, calls no server and leaves the redeem buttons
            // in place.
            string output = HostRun.Run(HostRun.NewDataDir(), server.BaseUrl, "tap btn_Setting", "tap btn_Redeem", "tap btn_ExcuteRedeem");
            string after = HostRun.After(output, "tap btn_ExcuteRedeem");
            Assert.Contains("buttons: btn_ExcuteRedeem btn_Back", after);
            Assert.DoesNotContain("alert:", after);
            Assert.DoesNotContain("fetchredeem", ServerLog(server));
        }
    }

    [Fact]
    public void AnUnknownCodeIsRefusedAndTheRunIsTracked()
    {
        using (Server server = HostRun.StartServer())
        {
            // wait 30 then pause let analytics go out: the log holds install, open, a batch ending
            // in redeem, and close.
            string output = Redeem(HostRun.NewDataDir(), server.BaseUrl, new[] { "WRONG1" }, "wait 30", "pause");
            Assert.Contains("alert: Redeem failed: Invalid code", HostRun.After(output, "tap btn_ExcuteRedeem"));
            Assert.Contains("HintCount=\"3\"", HostRun.After(output, "tap btn_OutSetting"));
            string log = ServerLog(server);
            Assert.Contains("fetchredeem WRONG1 ", log);
            Assert.Contains("gta: 1 events: install", log);
            Assert.Contains("gta: 1 events: open", log);
            Assert.Matches("gta: \\d+ events: [a-z_,]*redeem", log);
            Assert.Contains("gta: 1 events: close", log);
        }
    }

    [Fact]
    public void AFailedAnswerWithoutMessageAnEmptyAnswerOrNoServerShowTheNetworkAlert()
    {
        int port = HostRun.FreePort();
        List<string> asked = new List<string>();
        using (HttpListener listener = new HttpListener())
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    // Paths are added under a lock because the listener loop runs on another
                    // thread through Task.Run.
                    lock (asked) asked.Add(ctx.Request.Url.AbsolutePath);
                    string asks = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // A body with EMPTY gets an empty answer; any other body gets result 0 with no
                    // message. Both lead to the network alert.
                    byte[] answer = Encoding.UTF8.GetBytes(asks.Contains("EMPTY") ? "" : "{\"result\":0}");
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                }
            });
            string output = Redeem(HostRun.NewDataDir(), "http://127.0.0.1:" + port, new[] { "HINTS5", "EMPTY" });
            Assert.Contains(NetAlert, HostRun.After(output, "tap btn_ExcuteRedeem"));
            // The first code's alert is found before EMPTY is typed, so both answers raised it.
            Assert.Contains(NetAlert, output.Substring(0, output.IndexOf("> type CodeInputField EMPTY")));
            Assert.Contains("HintCount=\"3\"", HostRun.After(output, "tap btn_OutSetting"));
            lock (asked) Assert.Contains("/r/", asked);
        }
        // With a null server url the redeem fails the same way and the hints stay at 3.
        string offline = Redeem(HostRun.NewDataDir(), null, new[] { "HINTS5" });
        Assert.Contains(NetAlert, HostRun.After(offline, "tap btn_ExcuteRedeem"));
        Assert.Contains("HintCount=\"3\"", HostRun.After(offline, "tap btn_OutSetting"));
    }

    [Fact]
    public void SuperRemovesAdsAndUnknownActionsAreLeftToTheGame()
    {
        string file = Path.Combine(HostRun.NewDataDir(), "redeem.json");
        // ODD has an empty complete_msg and an unknown first action, dance. The game shows the
        // default message and still applies restore_level 12. SUPER sets is_removeads.
        File.WriteAllText(file, "{\"SUPER\":{\"complete_msg\":\"Super!\",\"actions\":[{\"action\":\"super\"}]},"
            + "\"ODD\":{\"complete_msg\":\"\",\"actions\":[{\"action\":\"dance\",\"value\":3},{\"action\":\"restore_level\",\"value\":12}]}}");
        using (Server server = HostRun.StartServer(file))
        {
            string dir = HostRun.NewDataDir();
            string output = Redeem(dir, server.BaseUrl, new[] { "ODD", "SUPER" });
            Assert.Contains("alert: Redeem succeeded: Your reward has been added.", output);
            Assert.Contains("alert: Redeem succeeded: Super!", HostRun.After(output, "tap btn_ExcuteRedeem"));
            Assert.Contains("\"is_removeads\":1", SysData(dir));
            Assert.Contains("\"Level\":12", File.ReadAllText(Path.Combine(dir, "ay_data", "apprecorder.json")));
        }
    }

    // RedeemDialog opens only from SettingDialog: the start runs as the build whose Home opens that one.
    [Fact]
    public void TheRedeemDialogRedeemsACode()
    {
        using (Server server = HostRun.StartServer())
        {
            // Set before the run so the build with the settings dialog is used. The finally block
            // clears it so later tests get the default view.
            Environment.SetEnvironmentVariable("GAME_SETTINGS_VIEW", "Dialog");
            try
            {
                string[] s = HostRun.Run(HostRun.NewDataDir(), server.BaseUrl, "tap btn_Setting", "tap btn_Redeem",
                    "type CodeInputField hints5", "tap btn_ExcuteRedeem", "alert ok", "tap btn_CloseDialog", "tap btn_OutSetting").Split("\n> ");
                Assert.Contains("[RedeemDialog RedeemDialog]", s[2]);
                // The alert line also names its button: ok = OK.
                Assert.Contains("alert: Redeem succeeded: You got 5 hints! (ok = OK)", s[4]);
                // s[6] follows btn_CloseDialog, so the redeem dialog has closed there.
                Assert.DoesNotContain("RedeemDialog", s[6]);
                Assert.Contains("HintCount=\"8\"", s[7]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_SETTINGS_VIEW", null);
            }
        }
    }
}
