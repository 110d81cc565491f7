/*
 * Lists the player's invitable Facebook friends as selectable rows and sends an invite to the rows
 * the player ticked. OnLoad shows the loading overlay and subscribes SetDoInviteBtn to the view
 * manager's "SetDoInviteBtn" event. When the enter transition ends, UpdateInvitePanel hides the
 * overlay, builds one row per friend and sets the button state. DoInvite collects the selected ids
 * into inviteIDs, clears the selections and closes the dialog. Invite then sends those ids with a
 * localized title and message, and input stays locked until the callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.UI;

public class InviteDialog : AY_DialogView
{

    public RectTransform InvitePool;

    public GameObject InvitePrefab;

    public GameObject Invitebtn;
    public GameObject InviteMask;

    [SerializeField] Text m_NonInvitableText;

    /// <summary>
    /// Filled by DoInvite and read by Invite. It is cleared at the start of each DoInvite so ids
    /// from an earlier send are not sent again.
    /// </summary>
    private List<string> inviteIDs = new List<string>();
    /// <summary>
    /// Rows built by UpdateInvitePanel. SetDoInviteBtn and DoInvite scan this list for isSelected.
    /// </summary>
    List<U_InvitePrefab> AllInvitePrefabs = new List<U_InvitePrefab>();
    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        AY_ViewUtil.TransformFullParent(rectTransform);
        AY_ViewManager.SetLoadingHud(true);
        // Any code that raises this event name makes the dialog recompute whether the invite
        // button or its mask is shown.
        viewManager.AddListener("SetDoInviteBtn", SetDoInviteBtn);
        m_NonInvitableText.gameObject.SetActive(false);
        m_NonInvitableText.text = AY_Localization.GetText("NonInvitableFriends");
        
	}

    public override void OnEnterEnd()
    {
        base.OnEnterEnd();
        UpdateInvitePanel();
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_DoInvite", BtnDoInvite);
        base.InitButton();
    }

    void BtnDoInvite()
    {
        DoInvite();
    }
        
    void UpdateInvitePanel(){
        AllInvitePrefabs.Clear();

        AY_ViewManager.main.SetEnable();
        AY_ViewManager.SetLoadingHud(false);

        // Copies the dictionary values into an array, so the row count is fixed before the loop
        // starts.
        FBFriend[] friendList = AY_Facebook.fbInvitableFriends.Values.ToArray();

        // A player test flag forces an empty list, which shows the non-invitable message and
        // builds no rows.
        if (GameApp.player._non_invitable_friends_test)
        {

            friendList = new FBFriend[] { };
        }

        if (friendList.Length < 1)
        {
            m_NonInvitableText.gameObject.SetActive(true);
        }
        else
        {
            m_NonInvitableText.gameObject.SetActive(false);
        }
        U_InvitePrefab invitePrefab = null;
        int count = friendList.Length;
        for (int i = 0; i < count; i++){
            invitePrefab = UnityEngine.Object.Instantiate(InvitePrefab).GetComponent<U_InvitePrefab>();
            U_InvitePrefab.Init(invitePrefab);
            invitePrefab.transform.SetParent(InvitePool, true);
            invitePrefab.transform.localScale = Vector3.one;
            U_InvitePrefab.Update(invitePrefab, friendList[i]);
            AllInvitePrefabs.Add(invitePrefab);
        }
        InvitePool.anchoredPosition = new Vector2(InvitePool.sizeDelta.x, 0.0f);

        SetDoInviteBtn();
    }

    public void SetDoInviteBtn ()
    {
        // Returns at the first selected row. For example, with ten rows and only row 3 selected,
        // the loop stops at i = 3 and shows the button; with none selected it falls through to the
        // mask.
        for (int i = 0; i < AllInvitePrefabs.Count; i++)
        {
            if(AllInvitePrefabs[i].isSelected == true)
            {
                InviteMask.SetActive(false);
                Invitebtn.SetActive(true);
                return;
            }
        }
        InviteMask.SetActive(true);
        Invitebtn.SetActive(false);
    }

	public void DoInvite()
    {
        inviteIDs.Clear();

        for (int i = 0; i < AllInvitePrefabs.Count; i++)
        {
            if (AllInvitePrefabs[i].isSelected == true)
            {
                inviteIDs.Add(AllInvitePrefabs[i].aFriend.fbId);
                U_InviteToggle.SetSelected(AllInvitePrefabs[i].selectToggle, false);
            }
        }

        // inviteIDs already holds the ids by this point, so clearing the toggles and closing the
        // dialog before sending does not change what Invite sends.
        AY_ViewManager.main.CloseCurrDialogByDef();
        Invite();
	}

    void Invite()
    {
        AY_ViewManager.main.SetDisable();
        AY_ViewManager.SetLoadingHud(true);

        // The localized title is formatted with the player's own Facebook name as its argument.
        AY_Facebook.InviteFriends(string.Format(AY_Localization.GetText("FBInviteTitle"),AY_Facebook.me.name), AY_Localization.GetText("FBInviteMessage"), inviteIDs, (success) =>
        {
            AY_ViewManager.main.SetEnable();
            AY_ViewManager.SetLoadingHud(false);

            // On failure, the callback only releases the overlay and the input lock; no message is
            // shown.
            if(success == true){
                AY_ViewManager.ShowMessage("Hint", AY_Localization.GetText("FacebookSend"));

            }
            
        });
    }
}
