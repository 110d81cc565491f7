/*
 * The create button sets closeDetail to 1 before NormalClose, so whoever handles the close can
 * tell which button closed the dialog.
 */
using SYVORIX.UIFrame;

// 解开朋友的谜题后：btn_CreateYourOwn 以 closeDetail 1 关闭（去自建谜题），btn_CloseDialog 以 0 关闭（回首页）
public class FinishCreatePuzzleDialog : AY_DialogView
{
    protected override void InitButton()
    {
        BtnActions.Add("btn_CreateYourOwn", BtnCreateYourOwn);
        base.InitButton();
    }

    void BtnCreateYourOwn()
    {
        closeDetail = 1;
        NormalClose();
    }
}
