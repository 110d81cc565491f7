/*
 * Connect calls back true at once when already logged in and false with a hint when offline;
 * otherwise it logs in behind the loading HUD. Invite and leaderboard both go through Connect and
 * open their view only on success. onFBConnect fires only after a fresh successful login;
 * onFBDisconnect fires after every logout.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using RalbeVex.Public;
using SYVORIX.UIFrame;

public static class FBHelper
{
    public static UnityEvent onFBConnect = new UnityEvent();
    public static UnityEvent onFBDisconnect = new UnityEvent();

    public static class FBConnector
    {
        /// <summary>
        /// Unlike Connect, this never starts a login.
        /// </summary>
        public static bool CheckConnectedAndReach()
        {
            return AY_Facebook.IsConnected() && Application.internetReachability != NetworkReachability.NotReachable;
        }

        // logs the user in first where they aren't
        public static void Connect(Action<bool> callback)
        {
            if (AY_Facebook.IsConnected())
            {
                callback(true);
                return;
            }
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                AY_ViewManager.ShowMessage("Hint", AY_Localization.GetText("NetUnreachable"));
                callback(false);
                return;
            }
            AY_ViewManager.SetLoadingHud(true);
            // The HUD is hidden whatever the result, before the listeners and the callback run.
            AY_Facebook.Login((success) =>
            {
                AY_ViewManager.SetLoadingHud(false);
                if (success)
                {
                    onFBConnect.Invoke();
                }
                callback(success);
            });
        }
    }

    public static void DisConnectFB()
    {
        AY_Facebook.Logout();
        onFBDisconnect.Invoke();
    }

    public static void ShowInviteDlg()
    {
        FBConnector.Connect((success) =>
        {
            if (success)
            {
                AY_ViewManager.main.PopupDialogByDef("InviteDialog");
            }
        });
    }

    public static void ShowLeaderBoard()
    {
        FBConnector.Connect((success) =>
        {
            if (success)
            {
                AY_ViewManager.main.GotoScreenForward("LeaderBoardScreen");
            }
        });
    }
}
