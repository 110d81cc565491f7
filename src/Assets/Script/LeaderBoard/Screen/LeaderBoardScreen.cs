/*
 * Lists leaderboard entries on a scrolling pool. Entering the screen disables input, shows the
 * loading display and requests the "Level" board. UpdateLBPool re-enables input and, if this
 * screen is still current, creates one row per entry up to 50.
 */
using System.Collections.Generic;
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;

public class LeaderBoardScreen : AY_ScreenView
{
    public RectTransform LBPool;
    public GameObject LBPrefab;

    private List<U_LBPrefab> AllLBs = new List<U_LBPrefab>();

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        AY_ViewManager.SetLoadingHud(true, 8, false);
    }

    public override void OnEnterEnd()
    {
        base.OnEnterEnd();

        UpdateLB();
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_Back", BtnBack);
        BtnActions.Add("btn_Invite", BtnInvite);

        BtnActions.Add("btn_AndroidBack", BtnBack);

        base.InitButton();
    }

    private static void BtnInvite()
    {
        FBHelper.ShowInviteDlg();
    }

    private static void BtnBack()
    {
        AY_ViewManager.main.GotoScreenBack("HomeScreen");
    }

    public void UpdateLB()
    {
        AllLBs.Clear();

        AY_ViewManager.main.SetDisable();
        AY_ViewManager.SetLoadingHud(true, 8, false);

        // The saved level minus one is sent with the request, so a missing record (default 1)
        // sends 0.
        int recordLevel = AY_Data.GetInt("apprecorder", "Level", 1) - 1;
        AY_Api.GetNewLeaderBoards("Level", UpdateLBPool, true, recordLevel);
    }

    public void UpdateLBPool(List<FBFriend> ret)
    {
        AY_ViewManager.main.SetEnable();
        AY_ViewManager.SetLoadingHud(false, 8, false);

        if (viewManager.GetCurrScreen() == this)
        {
            // At most 50 entries are shown, ranked from 1 in the order received.
            int useLen = ret.Count > 50 ? 50 : ret.Count;

            for (int i = 0; i < useLen; i++)
            {
                U_LBPrefab prefab = null;
                {
                    prefab = GameObject.Instantiate(LBPrefab).GetComponent<U_LBPrefab>();
                }
                prefab.transform.SetParent(LBPool, true);
                prefab.transform.localScale = Vector3.one;
                AllLBs.Add(prefab);
                U_LBPrefab.Update(prefab, ret[i], i + 1);
            }
        }
    }
}
