/*
 * Stretches the dialog over its parent and closes it normally when the btn_AndroidBack button
 * fires.
 */
#region

using SYVORIX.UIFrame;

#endregion

public class SizeMentionDialog : AY_DialogView
{
    public override void OnInit()
    {
        AY_ViewUtil.TransformFullParent(rectTransform);
        base.OnInit();
    }

    #region InitButton

    protected override void InitButton()
    {
        BtnActions.Add("btn_AndroidBack", NormalClose);
        base.InitButton();
    }
    #endregion
}
