/*
 * Tests the shop, purchases and ads in two ways. In scripted host runs on new folders, every
 * purchase ends unpaid and ShopFailedDialog shows. In runs inside this process, Boot rebuilds the
 * world, opens the shop and records each HintMgr.onBuyResult feedback in s_Results, while
 * OpenIAB.FailNextPurchase or SucceedNextPurchase sets the store's next answer. Buy taps a shop
 * button and steps the engine until a new purchaseProduct call appears, then checks the loading
 * HUD and runs one more second. Dispose removes the listener and resets the world, so neither the
 * static list nor the listener carries over to the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OnePF;
using RalbeVex.Private;
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Issue 8: the shop, purchases that fail unpaid, restore, remove ads and the ad banner.
public class ShopTests : IDisposable
{
    /// <summary>
    /// The whole dialog block, so one Contains checks its title text and both buttons together.
    /// </summary>
    const string Failed = "[ShopFailedDialog ShopFailedDialog]\n  texts: ShopFailed1=\"The purchase did not go through.\"\n  buttons: btn_StoreTryAgain btn_CloseDialog";
    /// <summary>
    /// Opens pack 1 and then its first level.
    /// </summary>
    static readonly string[] ToTheBoard = { "tap btn_MainLevel", "tap Item0", "tap Item0" };

    static string Run(params string[] commands)
    {
        // Carriage returns are stripped so the multi-line expectations match whatever line endings
        // the run prints.
        return HostRun.Run(HostRun.NewDataDir(), null, commands).Replace("\r", "");
    }

    [Fact]
    public void HintsBoughtFromHomeFailUnpaidAndAgainOnTryAgain()
    {
        string output = Run("tap btn_Shop", "tap btn_Buy1", "tap btn_StoreTryAgain", "tap btn_CloseDialog", "tap btn_CloseDialog");
        string shop = HostRun.After(output, "tap btn_Shop");
        Assert.Contains("Title1=\"10 HINTS\"  hint_1=\"$0.99\"  Title2=\"25 HINTS\"  hint_2=\"$1.99\"", shop);
        Assert.Contains("Title6=\"REMOVE ADS\"  noads=\"$2.99\"\n  buttons: btn_Buy1 btn_Buy2 btn_Buy3 btn_Buy4 btn_Buy5 btn_NoAds btn_CloseDialog", shop);
        Assert.Contains(Failed, HostRun.After(output, "tap btn_Buy1"));
        string again = HostRun.After(output, "tap btn_StoreTryAgain");
        Assert.Contains(Failed, again);
        // Try again must leave exactly one ShopFailedDialog, not stack a second one.
        Assert.Single(again.Split("[ShopFailedDialog").Skip(1));
        string home = HostRun.After(output, "tap btn_CloseDialog");
        // Nothing was paid, so Home still shows the 3 starting hints.
        Assert.Contains("HintCount=\"3\"", home);
        Assert.DoesNotContain("ShopDialog", home);
    }

    // Level 2 with no hints left; shared on both networks or not.
    static string OutOfHints(bool shared)
    {
        // Level 3 with no hints; shared marks both networks as used.
        return HostRun.DataDir("apprecorder", shared ? "{\"Level\":3,\"FBShare\":true,\"TwitterShare\":true}" : "{\"Level\":3}",
            "ay_item_recorder", "{\"hint\":0}");
    }

    [Fact]
    public void TheBoardsMoreHintsButtonLeadsToTheShop()
    {
        string[] board = { "tap btn_MainLevel", "tap Item0", "tap Item1", "tap btn_MoreHint" };
        string output = HostRun.Run(OutOfHints(false), null, board.Concat(new[] { "tap btn_Shop", "tap btn_Buy5" }).ToArray()).Replace("\r", "");
        Assert.Contains("buttons: btn_ShareF btn_ShareT btn_Shop btn_CloseDialog", HostRun.After(output, "tap btn_MoreHint"));
        Assert.Contains("[ShopDialog ShopDialog]", HostRun.After(output, "tap btn_Shop"));
        Assert.Contains(Failed, HostRun.After(output, "tap btn_Buy5"));
        // Once both networks have been shared, the more-hint button skips the share offer and
        // opens the shop directly.
        output = HostRun.Run(OutOfHints(true), null, board).Replace("\r", "");
        Assert.Contains("[ShopDialog ShopDialog]", HostRun.After(output, "tap btn_MoreHint"));
    }

    [Fact]
    public void RemovingAdsFailsUnpaid()
    {
        string output = Run("tap btn_Shop", "tap btn_NoAds");
        Assert.Contains(Failed, HostRun.After(output, "tap btn_NoAds"));
    }

    [Fact]
    public void RestoreFindsNothingAndTheAlertIsAnswered()
    {
        // The first btn_Restore opens the dialog and the second asks the store. The alert it
        // raises is answered, and none is left after that.
        string output = Run("tap btn_Setting", "tap btn_Restore", "tap btn_Restore", "alert ok");
        Assert.Contains("[RestoreDialog ResotrelDialog]\n  texts: Restore1=\"Restore your earlier purchases?\"\n  buttons: btn_Restore btn_CloseDialog",
            HostRun.After(output, "tap btn_Restore"));
        Assert.Contains("alert: Restore purchases: There is nothing to restore. (ok = OK)", HostRun.After(output, "tap btn_Restore"));
        Assert.DoesNotContain("alert:", HostRun.After(output, "alert ok"));
    }

    [Fact]
    public void TheBannersButtonOpensTheShop()
    {
        string output = Run(ToTheBoard.Concat(new[] { "tap btn_ADBanner" }).ToArray());
        // The banner canvas with its button comes up on the board.
        Assert.Contains("[RectTransform AYCanvas]\n  buttons: btn_ADBanner", HostRun.After(output, "tap Item0"));
        Assert.Contains("[ShopDialog ShopDialog]", HostRun.After(output, "tap btn_ADBanner"));
    }

    // In the game's own process; the store's answers other than "unpaid" are set by the test (OpenIAB.FailNextPurchase).

    static readonly List<int> s_Results = new List<int>();

    static void Boot()
    {
        EngineLoop.ResetWorld();
        AndroidDevice.Reset();
        // the SDK's helper and the billing plugin's event object are made once a process; a reset world may have destroyed them
        if (AY_Helper.GetInstance() == null)
        {
            new GameObject("AY_Helper", typeof(AY_Helper));
        }
        if (GameObject.Find("OpenIABEventManager") == null)
        {
            new GameObject("OpenIABEventManager", typeof(OpenIABEventManager));
        }
        Program.Boot(HostRun.NewDataDir());
        // Opens the shop so Buy can find its buttons under ShopDialog.
        Program.Execute("tap btn_Shop");
        s_Results.Clear();
        // Removing before adding keeps exactly one subscription even if an earlier test left one
        // behind.
        HintMgr.onBuyResult.RemoveListener(OnBuyResult);
        HintMgr.onBuyResult.AddListener(OnBuyResult);
    }

    public void Dispose()
    {
        HintMgr.onBuyResult.RemoveListener(OnBuyResult);
        EngineLoop.ResetWorld();
    }

    static void OnBuyResult(int feedback, int count)
    {
        // Only the feedback code is kept; the count is ignored.
        s_Results.Add(feedback);
    }

    // Taps a shop button: the loading HUD is up while the store works.
    static void Buy(string button, int storeErrorCode = 0)
    {
        // Sets the store's answer before the tap, so the purchase the tap starts receives it.
        OpenIAB.FailNextPurchase(storeErrorCode);
        // The existing call count is taken first, so the loop waits only for the purchaseProduct
        // call this tap causes.
        int calls = OpenIAB.Calls.Count;
        PointerInput.Tap(AY_ViewManager.main.GetDialog("ShopDialog").transform.Find(button).gameObject);
        while (!OpenIAB.Calls.Skip(calls).Any(c => c.StartsWith("purchaseProduct")))
        {
            EngineLoop.Step();
        }
        // The loading HUD must be up while the store is still working; the next second of frames
        // lets the answer arrive.
        Assert.Contains("[LoadingHud LoadingHud]", Program.ScreenText());
        EngineLoop.RunSeconds(1);
    }

    [Fact]
    public void FailedIsOfferedAgainWhileCancelledAndNoAccountAreLeftAlone()
    {
        Boot();
        Buy("btn_Buy1");
        Assert.Equal("ShopFailedDialog", AY_ViewManager.main.GetCurrDialogName());
        Program.Execute("tap btn_CloseDialog");
        Buy("btn_Buy2", OpenIAB_Android.IABHELPER_USER_CANCELLED);
        Assert.Equal("ShopDialog", AY_ViewManager.main.GetCurrDialogName());
        Buy("btn_Buy3", OpenIAB_Android.BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE);
        Assert.Equal("ShopDialog", AY_ViewManager.main.GetCurrDialogName());
        Assert.Equal("Google account: Please add a Google account to make purchases. (ok = Add account, cancel = Cancel)", AndroidDevice.PendingAlert);
        Program.Execute("alert cancel");
        Assert.DoesNotContain("[LoadingHud", Program.ScreenText());
        // The default failure gives feedback 1 and ShopFailedDialog. A user cancel and billing
        // being unavailable each give 2 and leave the shop open; the latter also raises the
        // account alert, and cancelling it takes the HUD down.
        Assert.Equal(new[] { 1, 2, 2 }, s_Results);
        Assert.Equal(3, HintMgr.hintCount);
    }

    [Fact]
    public void ABillingSuccessIsRefusedByTheReceiptCheckAndAddsNothing()
    {
        Boot();
        foreach (string sku in new[] { "hint_2", "noads" })
        {
            // The store reports success with a purchase record for this SKU, yet the game's
            // receipt check must still end in ShopFailedDialog with feedback 1.
            OpenIAB.SucceedNextPurchase(new Purchase { ItemType = "inapp", Sku = sku, PurchaseTime = 1765000000000, Signature = Convert.ToBase64String(new byte[256]),
                OriginalJson = "{\"productId\":\"" + sku + "\",\"purchaseState\":0}" });
            Program.Execute("tap " + (sku == "noads" ? "btn_NoAds" : "btn_Buy2"));
            Assert.Equal("ShopFailedDialog", AY_ViewManager.main.GetCurrDialogName());
            Program.Execute("tap btn_CloseDialog");
        }
        Assert.Equal(new[] { 1, 1 }, s_Results);
        Assert.Equal(3, HintMgr.hintCount);
        // Neither SKU granted anything: hints stay at 3 and ads are not removed.
        Assert.False(AY_AdsUtils.IsRemoveAds());
    }

    // What BuyItem does once a purchase is verified: the goods' dest_item gets its dest_count.
    [Fact]
    public void DeliveredHintGoodsAddTheirDestCount()
    {
        Boot();
        // hint_2's dest_count of 25 on top of the 3 starting hints makes 28; half a second lets
        // the reward message show.
        AY_ItemMgr.ReceiveItem(AY_ItemMgr.GetDestItemByID("hint_2"), AY_ItemMgr.GetGoodCountByID("hint_2"), null, AY_ItemMgr.GET_ITEM_SOURCE_PURCHASE);
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(28, HintMgr.hintCount);
        Assert.Contains("Message=\"+25 hints\"", Program.ScreenText());
    }

    // The store says the entitled "noads" is owned already: the player takes it (result 0), the ads stop.
    [Fact]
    public void AnOwnedRemoveAdsIsDeliveredAndStopsBannerAndInterstitials()
    {
        Boot();
        // Hiding and then showing the banner makes sure it is on screen before the purchase.
        AY_AdsUtils.HideADBanner();
        AY_AdsUtils.ShowADBanner(true, "default");
        Assert.Contains("[RectTransform AYCanvas]\n  buttons: btn_ADBanner", Program.ScreenText());
        GameObject bannerBG = GameObject.Find("AY_ADBannerBG");
        Assert.True(bannerBG.activeSelf);

        Buy("btn_NoAds", 7);
        Assert.Equal("Purchase: This item is free. Get it now? (ok = OK, cancel = Cancel)", AndroidDevice.PendingAlert);
        // Accepting the alert delivers the item: feedback 0, every dialog closed, ads removed.
        Program.Execute("alert ok");
        Assert.DoesNotContain("[LoadingHud", Program.ScreenText());
        Assert.Equal(new[] { 0 }, s_Results);
        Assert.Equal("", AY_ViewManager.main.GetCurrDialogName());
        Assert.True(AY_AdsUtils.IsRemoveAds());
        Assert.False(AY_AdsUtils.IsADBannerAlreadyShow());
        Assert.DoesNotContain("btn_ADBanner", Program.ScreenText());
        Assert.False(bannerBG.activeSelf);
        // The banner and its background are gone, and IsADBannerWillShow now refuses the banner as
        // well.
        Assert.False(AY_AdsUtils.IsADBannerWillShow(ADBannerMode.show, 240, "default"));
        // After 61 seconds ShowInterstitial still refuses, and AppLovin shows nothing new.
        EngineLoop.RunSeconds(61);
        int shown = AppLovin.ShownAds.Count;
        Assert.False(AY_AdsUtils.ShowInterstitial("level_win"));
        Assert.Equal(shown, AppLovin.ShownAds.Count);
    }
}
