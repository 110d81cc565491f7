/*
 * Runs the hint shop: five hint packs and a no-ads item, priced from IAP data. OnInit writes
 * prices and titles into one of two label sets, chosen by AY_Utils.GetTargetType(), and hides the
 * other set. OnLoad subscribes OnBuyResult to HintMgr.onBuyResult until OnUnload. Each buy button
 * maps to a goods id, disables input and shows the loading HUD, then calls HintMgr.BuyHint a frame
 * later. OnBuyResult re-enables input, then closes the shop on success or opens ShopFailedDialog
 * on failure.
 */
#region

using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ShopDialog : AY_DialogView
{
    public GameObject m_TitleText;
    /// <summary>
    /// Price labels for target type 3 and for the other targets; each label's GameObject name is
    /// the IAP product key that UpdatePriceTag looks up.
    /// </summary>
    public Text[] PriceTagAmazon;
    public Text[] PriceTagIosAndGoogle;
    /// <summary>
    /// Titles are indexed in step with whichever price array is shown, so this array must be at
    /// least as long as that one.
    /// </summary>
    public Text[] PriceTitle;

    public override void OnInit()
    {
        UpdatePriceTag();
        AY_GTA.TrackeventShopView(null);
        base.OnInit();
        AY_ViewUtil.TransformFullParent(rectTransform);
    }

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        HintMgr.onBuyResult.AddListener(OnBuyResult);
    }

    public override void OnUnload()
    {
        HintMgr.onBuyResult.RemoveListener(OnBuyResult);
        base.OnUnload();
    }

    #region InitButton
    protected override void InitButton()
    {
        BtnActions.Add("btn_Buy1", BtnBuy1);
        BtnActions.Add("btn_Buy2", BtnBuy2);
        BtnActions.Add("btn_Buy3", BtnBuy3);
        BtnActions.Add("btn_Buy4", BtnBuy4);
        BtnActions.Add("btn_Buy5", BtnBuy5);
        BtnActions.Add("btn_NoAds", BtnNoAds);
        base.InitButton();
    }

    #endregion
    private void SetShopTitle()
    {
    }

    private void BtnNoAds()
    {
        AY_GTA.TrackeventShopClick("btn_NoAds");
        BuyNoAds();
    }

    private void BtnBuy5()
    {
        AY_GTA.TrackeventShopClick("btn_Buy5");
        if (AY_Utils.GetTargetType() == 3)
        {
            BuyHint(10);
        }
        else
        {
            BuyHint(ConvertIapIdx(10));
        }
    }

    private void BtnBuy4()
    {
        AY_GTA.TrackeventShopClick("btn_Buy4");
        if (AY_Utils.GetTargetType() == 3)
        {
            BuyHint(9);
        }
        else
        {
            BuyHint(ConvertIapIdx(9));
        }
    }

    private void BtnBuy3()
    {
        AY_GTA.TrackeventShopClick("btn_Buy3");
        if (AY_Utils.GetTargetType() == 3)
        {
            BuyHint(8);
        }
        else
        {
            BuyHint(ConvertIapIdx(8));
        }
   }

    private void BtnBuy2()
    {
        AY_GTA.TrackeventShopClick("btn_Buy2");
        if (AY_Utils.GetTargetType() == 3)
        {
            BuyHint(7);
        }
        else
        {
            BuyHint(ConvertIapIdx(7));
        }
    }

    private void BtnBuy1()
    {
        AY_GTA.TrackeventShopClick("btn_Buy1");
        if (AY_Utils.GetTargetType() == 3)
        {
            BuyHint(6);
        }
        else
        {
            BuyHint(ConvertIapIdx(6));
        }
    }
    /// <summary>
    /// Maps the target-type-3 hint indices 6 to 10 onto 1 to 5 for the other targets; any other
    /// value passes through. Example: btn_Buy3 on a non-3 target gives ConvertIapIdx(8) = 3, and
    /// BuyHint builds the goods id "hint_3"; on target 3 it stays "hint_8".
    /// </summary>
    private int ConvertIapIdx(int amazonIdx)
    {
        switch (amazonIdx)
        {
            case 10:
                return 5;   
            case 9:
                return 4;   
            case 8:
                return 3;   
            case 7:
                return 2;   
            case 6:
                return 1;   
            default:
                return amazonIdx;
        }  
    }
    #region

    private void UpdatePriceTag()
    {
        if (AY_Utils.GetTargetType() == 3)
        {
            for (int i = 0; i < PriceTagAmazon.Length; i++)
            {
                // Product data is keyed by the label's GameObject name; a missing price shows
                // "$--" and a missing title shows "--".
                var priceLocal = AY_IAPMgr.GetIapData(PriceTagAmazon[i].name, "localized_price");
                var priceLocaltitle = AY_IAPMgr.GetIapData(PriceTagAmazon[i].name, "local_title");
                PriceTagAmazon[i].text = string.IsNullOrEmpty(priceLocal) ? "$--" : priceLocal;
                PriceTitle[i].text = string.IsNullOrEmpty(priceLocaltitle) ? "--" : priceLocaltitle;
            }
            foreach (var element in PriceTagIosAndGoogle)
            {
                element.gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < PriceTagIosAndGoogle.Length; i++)
            {
                var priceLocal = AY_IAPMgr.GetIapData(PriceTagIosAndGoogle[i].name, "localized_price");
                var priceLocaltitle = AY_IAPMgr.GetIapData(PriceTagIosAndGoogle[i].name, "local_title");
                PriceTagIosAndGoogle[i].text = string.IsNullOrEmpty(priceLocal) ? "$--" : priceLocal;
                // Only this branch upper-cases the store title; the target-3 branch shows it as
                // returned.
                PriceTitle[i].text = string.IsNullOrEmpty(priceLocaltitle) ? "--" : priceLocaltitle.ToUpper();
            }
            foreach (var element in PriceTagAmazon)
            {
                element.gameObject.SetActive(false);
            }
        }
    }

    #endregion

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

    private void OnBuyResult(int feedback, int buyId)
    {
        // Runs for every feedback value, undoing the SetDisable and loading HUD that BuyHint and
        // BuyNoAds turned on.
        viewManager.SetEnable();
        AY_ViewManager.SetLoadingHud(false);
        switch (feedback)
        {
            case 0:
                if (viewManager.GetCurrDialogName().Equals(name)) viewManager.CloseDialog(name, AY_Tween.Hash("name", DIALOG_CLOSE));
                break;
            case 1:
                // On failure, ShopFailedDialog opens with buyId if this shop or an earlier
                // ShopFailedDialog is on top; otherwise no dialog appears.
                if (viewManager.GetCurrDialogName().Equals(name) || viewManager.GetCurrDialogName().Equals("ShopFailedDialog"))
                    viewManager.PopupDialogByDef("ShopFailedDialog", buyId);
                break;
            // Feedback 2 only restores input and hides the HUD.
            case 2:
                break;
        }
    }

    private void BuyHint(int type)
    {
        var goodsId = "hint_" + type;

        viewManager.SetDisable();
        AY_ViewManager.SetLoadingHud(true);
        // The purchase call is deferred one frame, after input is disabled and the HUD is turned
        // on.
        GameUtils.WaitForFramesDo(1, () => HintMgr.BuyHint(goodsId));
    }

    private void BuyNoAds()
    {
        var goodsId = "noads";
        viewManager.SetDisable();
        AY_ViewManager.SetLoadingHud(true);
        GameUtils.WaitForFramesDo(1, () => HintMgr.BuyHint(goodsId));
    }
}
