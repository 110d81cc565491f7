/*
 * Shows the remove-ads offer and buys the "noads" product. OnLoad fills the price label from the
 * IAP data and subscribes OnBuyResult to HintMgr.onBuyResult, and OnUnload removes that listener.
 * A button tap disables input, shows the loading HUD and starts the purchase one frame later.
 * OnBuyResult undoes both, then closes this dialog on result 0 or opens ShopFailedDialog on result
 * 1.
 */
#region

using System;
using RalbeVex.Public;
using SYVORIX.UIFrame;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#endregion

public class RemoveAdsDialog : AY_DialogView
{
    [SerializeField]
    private Text m_RemoveAdsTxt;

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        if (m_RemoveAdsTxt)
        {
            var priceLocal = AY_IAPMgr.GetIapData("noads", "localized_price");
            // A null or empty localized price shows the placeholder "$--" instead of a blank
            // label.
            m_RemoveAdsTxt.text = string.IsNullOrEmpty(priceLocal) ? "$--" : priceLocal;
        }
        HintMgr.onBuyResult.AddListener(OnBuyResult);
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_BuyNoAds", OnBtnBuyNoAdsClick);
        base.InitButton();
    }

    public override void OnUnload()
    {
        HintMgr.onBuyResult.RemoveListener(OnBuyResult);
        base.OnUnload();
    }

    private void OnBuyResult(int feedback, int buyId)
    {
        viewManager.SetEnable();
        AY_ViewManager.SetLoadingHud(false);
        switch (feedback)
        {
            case 0:
                // Closes only when this dialog is the current one, so a result that arrives while
                // another dialog is on top leaves the stack alone.
                if (viewManager.GetCurrDialogName().Equals(name)) viewManager.CloseDialog(name, AY_Tween.Hash("name", DIALOG_CLOSE));
                break;
            case 1:
                if (viewManager.GetCurrDialogName().Equals(name) || viewManager.GetCurrDialogName().Equals("ShopFailedDialog"))
                    viewManager.PopupDialogByDef("ShopFailedDialog", buyId);
                break;
            case 2:
                break;
        }
    }

    private int GetShopFailedDlgCount()
    {
        var views = viewManager.GetCurrViews();
        var sum = 0;
        for (var i = 0; i < views.Length; i++)
        {
            if (views[i].viewName == "ShopFailedDialog")
                sum++;
        }
        return sum;
    }

    private void OnBtnBuyNoAdsClick()
    {
        var goodsId = "noads";
        viewManager.SetDisable();
        AY_ViewManager.SetLoadingHud(true);
        GameUtils.WaitForFramesDo(1, () => HintMgr.BuyHint(goodsId));
    }
}
