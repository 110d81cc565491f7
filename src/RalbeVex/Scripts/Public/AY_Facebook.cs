/*
 * Wraps the Facebook calls and caches the logged-in user and two friend maps as FBFriend objects.
 * LoadUser fills them after a successful init or login, and Logout empties them. Other code reads
 * these statics directly. IsConnected needs both an SDK login and a loaded user, so the callbacks
 * report that state rather than the raw SDK result.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using RalbeVex.Private;

namespace RalbeVex.Public
{
    public static class AY_Facebook
    {
        private const string logTag = "facebook";

        /// <summary>
        /// Null until a user is loaded, and again after Logout.
        /// </summary>
        public static FBFriend me;
        // friends who play the game, by id
        public static Dictionary<string, FBFriend> fbFriends = new Dictionary<string, FBFriend>();
        // friends who may be invited, by id
        public static Dictionary<string, FBFriend> fbInvitableFriends = new Dictionary<string, FBFriend>();

        public static void Init(Action<bool> callback)
        {
            FB.Init(() =>
            {
                if (FB.IsLoggedIn)
                {
                    // Loads the user only when the SDK already holds a login at init.
                    LoadUser();
                }
                AY_DebugForAY.Log(logTag, "Init, connected: " + IsConnected());
                if (callback != null)
                {
                    callback(IsConnected());
                }
            });
        }

        public static void Login(Action<bool> callback)
        {
            FB.LogIn((success) =>
            {
                if (success)
                {
                    LoadUser();
                }
                AY_DebugForAY.Log(logTag, "Login: " + success);
                if (callback != null)
                {
                    callback(IsConnected());
                }
            });
        }

        public static void Logout()
        {
            FB.LogOut();
            me = null;
            // Cleared in place, so callers holding these dictionaries see them empty.
            fbFriends.Clear();
            fbInvitableFriends.Clear();
        }

        public static bool IsConnected()
        {
            return FB.IsLoggedIn && me != null;
        }

        public static void CheckConnect(Action<bool> callback)
        {
            if (!FB.IsInitialized)
            {
                // Before the SDK is initialised the answer comes from Init's callback; after that
                // it comes at once from the cached state.
                Init(callback);
            }
            else if (callback != null)
            {
                callback(IsConnected());
            }
        }

        public static string GetUserId()
        {
            return IsConnected() ? me.fbId : null;
        }

        public static void InviteFriends(string title, string message, List<string> ids, Action<bool> callback)
        {
            FB.AppRequest(message, ids, title, (sent) =>
            {
                AY_DebugForAY.Log(logTag, "InviteFriends " + string.Join(",", ids) + ": " + sent);
                if (callback != null)
                {
                    callback(sent);
                }
            });
        }

        private static void LoadUser()
        {
            me = ToFriend(FB.Me);
            // LoadUser assigns new dictionaries, so references to the old ones keep the old
            // friends.
            fbFriends = ToFriends(FB.Friends);
            fbInvitableFriends = ToFriends(FB.InvitableFriends);
        }

        private static Dictionary<string, FBFriend> ToFriends(List<FBUser> users)
        {
            Dictionary<string, FBFriend> friends = new Dictionary<string, FBFriend>();
            foreach (FBUser user in users)
            {
                // A repeated id keeps the last user.
                friends[user.Id] = ToFriend(user);
            }
            return friends;
        }

        private static FBFriend ToFriend(FBUser user)
        {
            FBFriend friend = new FBFriend();
            friend.fbId = user.Id;
            friend.name = user.Name;
            friend.picUrl = user.PictureUrl;
            return friend;
        }
    }
}
