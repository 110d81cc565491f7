// Stand-in for the game's web server (api.example /p/ /r/, tracking.example /t/ /t2/, the AY_Api backend /fb/).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
    public class Server : IDisposable
    {
        // GameUtils.Base10To32: the game's puzzle id form
        private const string IdCode = "6B4ALXQ8CJYSNPTEUD73GMK9F5RWHZIV";
        private static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private HttpListener m_Listener;
        private int m_NextPuzzle = 1024;
        private Dictionary<string, string> m_Puzzles = new Dictionary<string, string>();
        private Dictionary<string, int> m_Passes = new Dictionary<string, int>();
        private JsonObject m_Redeem;
        private Dictionary<string, Dictionary<string, string>> m_UserData = new Dictionary<string, Dictionary<string, string>>();

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
        public List<string> Log { get; } = new List<string>();

        public Server(int port, string redeemFile = null)
        {
            Port = port;
            m_Redeem = (JsonObject)JsonNode.Parse(File.ReadAllText(redeemFile ?? Path.Combine(AppContext.BaseDirectory, "redeem.json")));
            JsonObject users = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")));
            foreach (KeyValuePair<string, JsonNode> user in users)
            {
                foreach (KeyValuePair<string, JsonNode> data in (JsonObject)user.Value)
                {
                    SetUserData(user.Key, data.Key, Str(data.Value));
                }
            }
        }

        public void Start()
        {
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(BaseUrl + "/");
            m_Listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            if (m_Listener == null)
                return;
            m_Listener.Close();
            m_Listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Write(string line)
        {
            lock (Log)
            {
                Log.Add(line);
            }
            Console.WriteLine(line);
        }

        private async Task Serve()
        {
            HttpListener listener = m_Listener;
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string path = ctx.Request.Url.AbsolutePath.TrimEnd('/') + "/";
                    string answer = null;
                    try
                    {
                        JsonNode reply = Answer(path, HttpUtility.ParseQueryString(body));
                        answer = reply == null ? null : reply.ToJsonString(JsonOut);
                    }
                    catch (Exception e)
                    {
                        Write(path + " bad request: " + e.Message);
                    }
                    ctx.Response.StatusCode = answer == null ? 400 : 200;
                    byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "{\"result\":0,\"error_msg\":\"Bad request\"}");
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch (Exception e)
                {
                    Write("request failed: " + e.Message);
                }
            }
        }

        // The reply for one request, or null if the form is not one the game sends.
        private JsonObject Answer(string path, NameValueCollection form)
        {
            switch (path)
            {
                case "/p/":
                    if (form["createpuzzle"] != null)
                        return CreatePuzzle(Parse(form["createpuzzle"]));
                    if (form["fetchpuzzle"] != null)
                        return FetchPuzzle(Parse(form["fetchpuzzle"]));
                    if (form["passpuzzle"] != null)
                        return PassPuzzle(Parse(form["passpuzzle"]));
                    break;
                case "/r/":
                    if (form["fetchredeem"] != null)
                        return FetchRedeem(Parse(form["fetchredeem"]));
                    break;
                case "/t/":
                case "/t2/":
                    if (form["data"] != null)
                        return Analytics(path, Parse(form["data"]));
                    break;
                case "/fb/":
                    foreach (string field in new[] { "getdata", "setdata", "setlargedata", "leaderboard" })
                    {
                        if (form[field] != null)
                            return UserApi(field, Parse(form[field]));
                    }
                    break;
            }
            Write(path + " unknown request: " + string.Join(",", form.AllKeys));
            return null;
        }

        private static JsonObject Parse(string json)
        {
            return (JsonObject)JsonNode.Parse(json);
        }

        // A value as the game's SimpleJSON reads it: strings unquoted, numbers as their text, missing as "".
        private static string Str(JsonNode node)
        {
            if (node == null)
                return "";
            return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        private static JsonObject Result(int result)
        {
            return new JsonObject { ["result"] = result };
        }

        private JsonObject CreatePuzzle(JsonObject req)
        {
            string id = "";
            for (int n = m_NextPuzzle++; n > 0; n /= 32)
                id = IdCode[n % 32] + id;
            m_Puzzles[id] = Str(req["puzzle"]);
            Write("createpuzzle " + id + " from " + Str(req["did"]) + ": " + m_Puzzles[id]);
            JsonObject res = Result(1);
            res["puzzle_id"] = id;
            return res;
        }

        private JsonObject FetchPuzzle(JsonObject req)
        {
            string id = Str(req["puzzle_id"]);
            string puzzle;
            bool found = m_Puzzles.TryGetValue(id, out puzzle);
            Write("fetchpuzzle " + id + (found ? " found" : " unknown"));
            if (!found)
                return Result(0);
            JsonObject res = Result(1);
            res["puzzle"] = puzzle;
            return res;
        }

        private JsonObject PassPuzzle(JsonObject req)
        {
            string id = Str(req["puzzle_id"]);
            if (!m_Puzzles.ContainsKey(id))
            {
                Write("passpuzzle " + id + " unknown");
                return Result(0);
            }
            int passes;
            m_Passes.TryGetValue(id, out passes);
            m_Passes[id] = ++passes;
            Write("passpuzzle " + id + " passes: " + passes);
            return Result(1);
        }

        private JsonObject FetchRedeem(JsonObject req)
        {
            string code = Str(req["redeem_id"]).Trim().ToUpperInvariant();
            JsonNode entry = m_Redeem[code];
            Write("fetchredeem " + code + " from " + Str(req["did"]) + (entry == null ? " refused" : " ok"));
            if (entry == null)
                return new JsonObject { ["result"] = 0, ["error_msg"] = "Invalid code" };
            JsonObject res = Result(1);
            res["redeem_data"] = new JsonObject
            {
                ["complete_msg"] = Str(entry["complete_msg"]),
                ["actions"] = entry["actions"].ToJsonString()
            };
            return res;
        }

        private JsonObject Analytics(string path, JsonObject req)
        {
            List<string> names = ((JsonArray)req["events"]).Select(e => Str(e["e"])).ToList();
            Write("gta" + (path == "/t2/" ? " (debug)" : "") + ": " + names.Count + " events: " + string.Join(",", names));
            return Result(1);
        }

        private void SetUserData(string fbid, string key, string value)
        {
            Dictionary<string, string> data;
            if (!m_UserData.TryGetValue(fbid, out data))
                m_UserData[fbid] = data = new Dictionary<string, string>();
            data[key] = value;
        }

        private string GetUserData(string fbid, string key)
        {
            Dictionary<string, string> data;
            string value;
            if (m_UserData.TryGetValue(fbid, out data) && data.TryGetValue(key, out value))
                return value;
            return null;
        }

        private JsonObject UserApi(string field, JsonObject req)
        {
            JsonObject res = Result(1);
            if (field == "setdata" || field == "setlargedata")
            {
                string fbid = Str(req["fbid"]);
                foreach (KeyValuePair<string, JsonNode> data in (JsonObject)req["data"])
                    SetUserData(fbid, data.Key, Str(data.Value));
                Write(field + " " + fbid + ": " + req["data"].ToJsonString() + (field == "setlargedata" ? " tag " + Str(req["tag"]) : ""));
            }
            else if (field == "getdata")
            {
                JsonObject all = new JsonObject();
                foreach (string fbid in ((JsonArray)req["fbids"]).Select(Str))
                {
                    JsonObject user = new JsonObject();
                    foreach (string key in ((JsonArray)req["keys"]).Select(Str))
                    {
                        string value = GetUserData(fbid, key);
                        if (value != null)
                            user[key] = value;
                    }
                    if (user.Count > 0)
                        all[fbid] = user;
                }
                res["data"] = all;
                Write("getdata " + req["fbids"].ToJsonString() + ": " + all.ToJsonString(JsonOut));
            }
            else
            {
                string key = Str(req["key"]);
                JsonArray rows = new JsonArray();
                List<KeyValuePair<string, int>> found = new List<KeyValuePair<string, int>>();
                foreach (string fbid in ((JsonArray)req["fbids"]).Select(Str))
                {
                    int value;
                    if (int.TryParse(GetUserData(fbid, key), out value))
                        found.Add(new KeyValuePair<string, int>(fbid, value));
                }
                foreach (KeyValuePair<string, int> row in found.OrderByDescending(r => r.Value))
                    rows.Add(new JsonObject { ["fbid"] = row.Key, ["value"] = row.Value });
                res["rows"] = rows;
                Write("leaderboard " + key + ": " + rows.ToJsonString());
            }
            return res;
        }
    }
}
