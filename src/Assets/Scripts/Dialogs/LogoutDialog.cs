/*
 * Confirmation dialog with one button, which closes the dialog and then disconnects Facebook
 * through FBHelper. The layout is stretched to its parent before base initialization runs.
 */
using UnityEngine;
using SYVORIX.UIFrame;
using RalbeVex.Public;

public class LogoutDialog : AY_DialogView
{

    public override void OnInit()
    {
        AY_ViewUtil.TransformFullParent(rectTransform);
        base.OnInit();
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_LogoutFB", BtnLogoutFB);
        base.InitButton();
    }

    static void BtnLogoutFB()
    {
        AY_ViewManager.main.CloseCurrDialogByDef();
        FBHelper.DisConnectFB();


    }

}
