/*
 * Selectable invite checkbox. Init registers selection on pointer down and toggling on click with
 * the item's event trigger. SetSelected stores the state, swaps the sprite and dispatches
 * "SetDoInviteBtn" on every call, including the resets done when a row is filled again.
 */
using SYVORIX;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.UI;

public class U_InviteToggle : U_MonoSelectItem
{

    public bool isSelected=false;

    public Image mImage;
    public Sprite tog_selected;
    public Sprite tog_unselected;

    public static void Init(U_InviteToggle temp)
    {
        temp.Trigger.Add(temp.SelectThis, P_EventType.OnDown);
        temp.Trigger.Add(temp.OnClick, P_EventType.OnClick);
    }

    public void OnClick()
    {
        SetSelected(this, !isSelected);
        mImage.sprite = isSelected ? tog_selected : tog_unselected;
    }

    public static void SetSelected(U_InviteToggle temp, bool ifSelected)
    {
        temp.isSelected = ifSelected;
        temp.mImage.sprite = temp.isSelected ? temp.tog_selected : temp.tog_unselected;
        OnChangeInvitePrefabToggle();
    }

    public static void OnChangeInvitePrefabToggle()
    {
        AY_ViewManager.main.Dispatch("SetDoInviteBtn");
    }
}
