// Stand-in for the Facebook Unity SDK (namespace Facebook.Unity): signs in one local user whose friends come from facebook_friends.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public class FBUser
    {
        public string Id;
        public string Name;

        public string PictureUrl
        {
            get { return "https://graph.example/" + Id + "/picture"; }
        }
    }

    public class FBAppRequest
    {
        public string Title;
        public string Message;
        public List<string> To;
    }

    public static class FB
    {
        // where the user and friends are read from (copied beside the build)
        public static string FriendsFile = Path.Combine(AppContext.BaseDirectory, "facebook_friends.json");
        // every invite sent, for the host and tests
        public static readonly List<FBAppRequest> SentRequests = new List<FBAppRequest>();

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }
        public static FBUser Me { get; private set; }
        public static List<FBUser> Friends { get; private set; }
        public static List<FBUser> InvitableFriends { get; private set; }

        // the SDK keeps its session between runs
        static string SessionFile
        {
            get { return Path.Combine(Application.persistentDataPath, "facebook_session"); }
        }

        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            IsLoggedIn = File.Exists(SessionFile) && Load();
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void LogIn(Action<bool> callback)
        {
            // Unlike the SDK, no login dialog is shown: login succeeds exactly when Init has run
            // and the friends file exists, and the user id is then written to the session file.
            IsLoggedIn = IsInitialized && Load();
            if (IsLoggedIn)
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(SessionFile, Me.Id);
            }
            if (callback != null)
            {
                callback(IsLoggedIn);
            }
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
            File.Delete(SessionFile);
        }

        public static void AppRequest(string message, IEnumerable<string> to, string title, Action<bool> callback)
        {
            // The SDK shows a request dialog the user can cancel; here a request counts as sent
            // whenever someone is logged in.
            bool sent = IsLoggedIn;
            if (sent)
            {
                SentRequests.Add(new FBAppRequest { Title = title, Message = message, To = new List<string>(to) });
            }
            if (callback != null)
            {
                callback(sent);
            }
        }

        static bool Load()
        {
            if (!File.Exists(FriendsFile))
            {
                return false;
            }
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FriendsFile)))
            {
                JsonElement root = doc.RootElement;
                Me = ReadUser(root.GetProperty("me"));
                Friends = ReadUsers(root.GetProperty("friends"));
                InvitableFriends = ReadUsers(root.GetProperty("invitable_friends"));
            }
            return true;
        }

        static List<FBUser> ReadUsers(JsonElement array)
        {
            List<FBUser> users = new List<FBUser>();
            foreach (JsonElement e in array.EnumerateArray())
            {
                users.Add(ReadUser(e));
            }
            return users;
        }

        static FBUser ReadUser(JsonElement e)
        {
            return new FBUser { Id = e.GetProperty("id").GetString(), Name = e.GetProperty("name").GetString() };
        }
    }
}
