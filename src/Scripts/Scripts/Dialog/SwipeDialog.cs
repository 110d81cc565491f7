/// <summary>
/// Dialog that stretches over its parent when loaded and closes itself through CloseCurrDialogByDef
/// when btn_Enter is pressed.
/// </summary>
public class SwipeDialog : SYVORIX.UIFrame.AY_DialogView
{
    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        SYVORIX.UIFrame.AY_ViewUtil.TransformFullParent(rectTransform);
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_Enter", BtnEnter);
        base.InitButton();
    }

    private void BtnEnter()
    {
        viewManager.CloseCurrDialogByDef();
    }
}
