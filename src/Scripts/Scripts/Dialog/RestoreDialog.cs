/*
 * Stretches the dialog over its parent. On the restore button it locks input, shows the loading
 * HUD and runs AY_ItemMgr.Restore a frame later. The callback unlocks input and closes the dialog
 * only when it reports 0.
 */
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;

public class RestoreDialog : AY_DialogView
{
    public override void OnInit()
    {
        AY_ViewUtil.TransformFullParent(rectTransform);
        base.OnInit();
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_Restore", BtnRestore);
        base.InitButton();
    }

    private void BtnRestore()
    {
        AY_ViewManager.SetLoadingHud(true);
        viewManager.SetDisable();
        WaitForFramesDo(1, () =>
        {
            AY_ItemMgr.Restore(success =>
            {
                viewManager.SetEnable();
                AY_ViewManager.SetLoadingHud(false);

                if (success == 0)
                {
                    NormalClose();
                }
            });
        });
    }

}
