using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GameServer;
using System.Text;
using System.Threading.Tasks;

// Runs the README's start (the host) on a data folder with typed commands, as a player would, and returns what it printed.
public static class HostRun
{
    // What the last run wrote to stderr (the engine's logs and exceptions).
    public static string LastErrors { get; private set; }

    // The data folders of this test run, removed when it ends.
    static readonly string Root = Path.Combine(Path.GetTempPath(), "wordgame-tests-" + Environment.ProcessId);

    static HostRun()
    {
        // A folder still held open makes Delete throw IOException; it is then left behind rather
        // than failing the exit.
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
    }

    public static string NewDataDir()
    {
        string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // A data folder as the game leaves it after its first run, with the given saved categories (name, JSON, ...).
    public static string DataDir(params string[] categoryAndJson)
    {
        string dir = NewDataDir();
        Directory.CreateDirectory(Path.Combine(dir, "ay_data"));
        File.WriteAllText(Path.Combine(dir, "ay_data", "eventrecorder.json"), "{\"FirstRun\":true}");
        // Arguments come in (category, JSON) pairs; an odd count makes the last index read past
        // the end and throw.
        for (int i = 0; i < categoryAndJson.Length; i += 2)
        {
            File.WriteAllText(Path.Combine(dir, "ay_data", categoryAndJson[i] + ".json"), categoryAndJson[i + 1]);
        }
        return dir;
    }

    // Days since the daily puzzles began in a DailyDataDir's saved gameparams: today has a puzzle on any date.
    public const int DaysSinceDailyBegin = 3;

    // A DataDir whose saved gameparams dp_begin is DaysSinceDailyBegin days ago, with the given saved categories.
    public static string DailyDataDir(params string[] categoryAndJson)
    {
        string begun = "{\"dp_begin\":\"" + DateTime.Today.AddDays(-DaysSinceDailyBegin).ToString("yyyy-MM-dd") + "\"}";
        return DataDir(new[] { "gameparams", begun }.Concat(categoryAndJson).ToArray());
    }

    // What the game saved in a category ("" when nothing).
    public static string Saved(string dir, string category)
    {
        string file = Path.Combine(dir, "ay_data", category + ".json");
        return File.Exists(file) ? File.ReadAllText(file) : "";
    }

    public static int FreePort()
    {
        // Port 0 lets the system pick a free port; it is read, then released for the Server to
        // bind.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // The game's server stand-in, started on a free port of this machine.
    public static Server StartServer(string redeemFile = null)
    {
        Server server = new Server(FreePort(), redeemFile);
        server.Start();
        return server;
    }

    public static string Run(string dataDir, string serverUrl, params string[] commands)
    {
        ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" \"" + dataDir + "\"");
        psi.WorkingDirectory = AppContext.BaseDirectory;
        psi.RedirectStandardInput = true;
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        psi.UseShellExecute = false;
        // Port 9 on loopback, so runs without a server never reach a real game server URL.
        psi.Environment["GAME_SERVER_URL"] = serverUrl ?? "http://127.0.0.1:9";
        using (Process p = Process.Start(psi))
        {
            StringBuilder errors = new StringBuilder();
            p.ErrorDataReceived += (s, e) => { lock (errors) errors.AppendLine(e.Data); };
            p.BeginErrorReadLine();
            // Output and errors are read while commands are written, so a full pipe cannot stall
            // the host before it reads the next command.
            Task<string> output = p.StandardOutput.ReadToEndAsync();
            foreach (string c in commands)
            {
                p.StandardInput.WriteLine(c);
            }
            p.StandardInput.WriteLine("quit");
            // Closing input after "quit" ends the host even if it waits for more lines.
            p.StandardInput.Close();
            if (!p.WaitForExit(120000))
            {
                p.Kill(true);
                throw new TimeoutException("the host did not end within 120 s");
            }
            // The wait without a timeout also lets the asynchronous stderr handlers finish, so
            // LastErrors is complete.
            p.WaitForExit();
            LastErrors = errors.ToString();
            return output.Result;
        }
    }

    // The part of the output printed after the last command that starts with the given text.
    public static string After(string output, string command)
    {
        // Ordinal search for the echoed "> command"; when the command never ran, this gives "".
        int i = output.LastIndexOf("> " + command, StringComparison.Ordinal);
        return i < 0 ? "" : output.Substring(i);
    }
}
