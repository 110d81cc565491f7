/*
 * Talks to the game's server using Facebook ids. Each call builds a JSON object, and Post sends it
 * as one form field named after the action. Only answers whose result is 1 reach the callbacks;
 * failures give null and are logged. GetFBData trims ids with no data from the answer, the two
 * setters give no answer back, and the leaderboard call maps answer rows onto the friend objects
 * held by AY_Facebook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using RalbeVex.Private;

namespace RalbeVex.Public
{
    // the game's server calls keyed by Facebook ids
    public static class AY_Api
    {
        private const string logTag = "api";
        private const string serverUrl = "https://api.example/fb/";
        private const int timeout = 10;

        // callback gets {"response":{fbid:{key:value}}} (only ids with values), or null on failure
        public static void GetFBData(List<string> fbIds, List<string> keys, Action<string> callback)
        {
            JSONNode posJson = JSONNode.Parse("{}");
            posJson["fbids"] = ToJsonArray(fbIds);
            posJson["keys"] = ToJsonArray(keys);
            Post("getdata", posJson, (JSONNode json) =>
            {
                string ret = null;
                if (json != null)
                {
                    JSONNode retJson = JSONNode.Parse("{\"response\":{}}");
                    // Ids whose data is empty are dropped: {"a":{"k":"1"},"b":{}} becomes
                    // {"response":{"a":{"k":"1"}}}.
                    foreach (string fbId in json["data"].Keys)
                    {
                        if (json["data"][fbId].Count > 0)
                        {
                            retJson["response"][fbId] = json["data"][fbId];
                        }
                    }
                    ret = retJson.ToString();
                }
                if (callback != null)
                {
                    callback(ret);
                }
            });
        }

        public static void SetFBData(string fbId, Dictionary<string, string> data)
        {
            JSONNode posJson = JSONNode.Parse("{\"data\":{}}");
            posJson["fbid"] = fbId;
            foreach (KeyValuePair<string, string> pair in data)
            {
                posJson["data"][pair.Key] = pair.Value;
            }
            // No callback: the outcome only shows up as a log line from Post when it fails.
            Post("setdata", posJson, null);
        }

        public static void SetLargeFBData(string fbId, Dictionary<string, int> data, string tag, string extra)
        {
            JSONNode posJson = JSONNode.Parse("{\"data\":{}}");
            posJson["fbid"] = fbId;
            foreach (KeyValuePair<string, int> pair in data)
            {
                // Values go out as JSON numbers here, whereas SetFBData sends strings.
                posJson["data"][pair.Key].AsInt = pair.Value;
            }
            posJson["tag"] = tag;
            posJson["extra"] = extra;
            Post("setlargedata", posJson, null);
        }

        // the friends who have a value for key, plus me with the given value, highest first
        public static void GetNewLeaderBoards(string key, Action<List<FBFriend>> callback, bool includeMe, int value)
        {
            JSONNode posJson = JSONNode.Parse("{}");
            posJson["key"] = key;
            // Asks only for the ids currently in AY_Facebook.fbFriends.
            posJson["fbids"] = ToJsonArray(AY_Facebook.fbFriends.Keys);
            Post("leaderboard", posJson, (JSONNode json) =>
            {
                List<FBFriend> board = new List<FBFriend>();
                if (json != null)
                {
                    foreach (JSONNode row in json["rows"].Childs)
                    {
                        FBFriend friend;
                        // Rows for ids not among the loaded friends are skipped. The value is
                        // written into the shared friend object's property, so it stays there
                        // after the callback.
                        if (AY_Facebook.fbFriends.TryGetValue(row["fbid"].Value, out friend))
                        {
                            friend.property[key] = row["value"].AsInt.ToString();
                            board.Add(friend);
                        }
                    }
                }
                // On failure json is null, so the board holds only me, and only if includeMe is
                // set.
                if (includeMe && AY_Facebook.me != null)
                {
                    AY_Facebook.me.property[key] = value.ToString();
                    board.Add(AY_Facebook.me);
                }
                // Sorted by the int stored under key. OrderByDescending is stable, so with A=30,
                // me=50 and B=10 the order is me, A, B, and ties keep row order with me last.
                board = board.OrderByDescending(f => int.Parse(f.property[key])).ToList();
                if (callback != null)
                {
                    callback(board);
                }
            });
        }

        private static JSONNode ToJsonArray(IEnumerable<string> values)
        {
            JSONNode array = JSONNode.Parse("[]");
            foreach (string value in values)
            {
                array.Add(value);
            }
            return array;
        }

        // posts {field: posJson}; callback gets the answer when its result is 1, else null
        private static void Post(string field, JSONNode posJson, Action<JSONNode> callback)
        {
            WWWForm form = new WWWForm();
            form.AddField(field, posJson.ToString());
            AY_Helper.NetworkHelper(serverUrl, timeout, form, (WWW www) =>
            {
                JSONNode json = null;
                // A request that is not done is logged as TIMEOUT. A done request with an error,
                // an unparsable body or a result other than 1 leaves json null.
                if (www.isDone && string.IsNullOrEmpty(www.error))
                {
                    json = JSONNode.Parse(www.text);
                    if (json == null || json["result"] == null || json["result"].AsInt != 1)
                    {
                        json = null;
                    }
                }
                if (json == null)
                {
                    AY_DebugForAY.Log(logTag, field + " error: " + (www.isDone ? www.text + " E: " + www.error : "TIMEOUT"));
                }
                if (callback != null)
                {
                    callback(json);
                }
            });
        }
    }
}
