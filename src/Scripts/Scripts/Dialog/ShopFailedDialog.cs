/*
 * Offers a retry after a failed purchase. It copies HintMgr.BuyFailedGoodsId in OnInit. The retry
 * button closes this dialog, locks main-view input, shows the loading HUD and calls
 * HintMgr.TryBuyAgain with that id one frame later.
 */
#region

using RalbeVex.Public;
using SYVORIX.UIFrame;

#endregion

public class ShopFailedDialog : AY_DialogView
{
    private string goodsId;

    public override void OnInit()
    {
        AY_ViewUtil.TransformFullParent(rectTransform);
        goodsId = HintMgr.BuyFailedGoodsId;
        base.OnInit();
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_StoreTryAgain", BtnStoreTryAgain);
        base.InitButton();
    }

    private void BtnStoreTryAgain()
    {
        viewManager.CloseCurrDialog(AY_EffectType.None);
        AY_ViewManager.main.SetDisable();
        AY_ViewManager.SetLoadingHud(true);
        GameUtils.WaitForFramesDo(1, () => HintMgr.TryBuyAgain(goodsId));
    }
}
