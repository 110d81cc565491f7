// Stand-in for the OpenIAB billing plugin (OnePF, OpenIABEventManager): billing is supported, nothing is owned, every purchase fails unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
    public enum OptionsVerifyMode
    {
        VERIFY_EVERYTHING,
        VERIFY_SKIP,
        VERIFY_ONLY_KNOWN
    }

    public enum SearchStrategy
    {
        INSTALLER,
        BEST_FIT,
        INSTALLER_THEN_BEST_FIT
    }

    public class Options
    {
        public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
        public OptionsVerifyMode verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
        public SearchStrategy storeSearchStrategy = SearchStrategy.INSTALLER;
        public bool checkInventory = true;
        public string[] availableStoreNames = new string[0];
        public string[] prefferedStoreNames = new string[0];
    }

    public class OpenIAB_Android
    {
        public const string STORE_GOOGLE = "com.google.play";
        public const string STORE_AMAZON = "com.amazon.apps";
        public const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;
        public const int BILLING_RESPONSE_RESULT_ERROR = 6;
        public const int IABHELPER_USER_CANCELLED = -1005;
    }

    public class OpenIAB_iOS
    {
        public const string STORE = "appstore";
    }

    public class Purchase
    {
        public string ItemType { get; set; }
        public string Sku { get; set; }
        public long PurchaseTime { get; set; }
        public long CancelTime { get; set; }
        public string OriginalJson { get; set; }
        public string Signature { get; set; }
        public string Receipt { get; set; }

        public string Serialize()
        {
            return string.Format("{{\"itemType\":\"{0}\",\"sku\":\"{1}\",\"purchaseTime\":{2},\"originalJson\":\"{3}\",\"signature\":\"{4}\"}}",
                ItemType, Sku, PurchaseTime, (OriginalJson ?? "").Replace("\\", "\\\\").Replace("\"", "\\\""), Signature);
        }
    }

    public class SkuDetails
    {
        public string Sku { get; set; }
        public string Price { get; set; }
        public string PriceValue { get; set; }
        public string Description { get; set; }
    }

    public class Inventory
    {
        readonly List<Purchase> purchases;
        readonly List<SkuDetails> skus;

        public Inventory(List<Purchase> purchases, List<SkuDetails> skus)
        {
            this.purchases = purchases;
            this.skus = skus;
        }

        public List<Purchase> GetAllPurchases()
        {
            return new List<Purchase>(purchases);
        }

        public List<SkuDetails> GetAllAvailableSkus()
        {
            return new List<SkuDetails>(skus);
        }

        public Purchase GetPurchase(string sku)
        {
            return purchases.Find(p => p.Sku == sku);
        }
    }

    public static class OpenIAB
    {
        // every call made to the store ("purchaseProduct hint_1", ...), for the host and tests
        public static readonly List<string> Calls = new List<string>();
        // what the user owns at the store: nothing, until a test's purchase succeeds
        public static readonly List<Purchase> Owned = new List<Purchase>();
        // sku -> store sku, as mapped by the app
        static readonly Dictionary<string, string> mappedSkus = new Dictionary<string, string>();
        static Purchase nextPurchase;
        static int nextErrorCode;

        // Tests only: the next purchase call succeeds with this purchase (receipt checks still apply).
        public static void SucceedNextPurchase(Purchase purchase)
        {
            nextPurchase = purchase;
        }

        // Tests only: the next purchase that does not succeed fails with this store error code instead of unpaid.
        public static void FailNextPurchase(int errorCode)
        {
            nextErrorCode = errorCode;
        }

        public static void enableDebugLogging(bool enabled)
        {
            // Only recorded in Calls; in OpenIAB this switches on the plugin's debug logging.
            Calls.Add("enableDebugLogging " + enabled);
        }

        public static void mapSku(string sku, string storeName, string storeSku)
        {
            Calls.Add("mapSku " + sku + " " + storeName + " " + storeSku);
            // Only the sku is used as the key and storeName is just logged, so mapping the same
            // sku for a second store replaces the first; OpenIAB keeps a separate mapping for each
            // store.
            mappedSkus[sku] = storeSku;
        }

        public static void init(Options options)
        {
            // The options are never read, and billingSupportedEvent is always posted for a later
            // frame; OpenIAB connects to the store using these options and can raise
            // billingNotSupportedEvent instead.
            Calls.Add("init");
            OpenIABEventManager.Post(() => OpenIABEventManager.billingSupportedEvent?.Invoke());
        }

        public static void queryInventory(string[] skus)
        {
            Calls.Add("queryInventory");
            List<SkuDetails> details = new List<SkuDetails>();
            foreach (string sku in skus)
            {
                if (mappedSkus.ContainsKey(sku))
                {
                    // the stand-in store knows no prices: the app keeps its own
                    details.Add(new SkuDetails { Sku = sku, Price = null, PriceValue = string.Empty, Description = string.Empty });
                }
            }
            Inventory inventory = new Inventory(new List<Purchase>(Owned), details);
            OpenIABEventManager.Post(() => OpenIABEventManager.queryInventorySucceededEvent?.Invoke(inventory));
        }

        public static void purchaseProduct(string sku, string developerPayload = "")
        {
            // The developerPayload is ignored here; OpenIAB passes it on to the store with the
            // purchase request.
            Calls.Add("purchaseProduct " + sku);
            Buy(sku);
        }

        public static void purchaseSubscription(string sku, string developerPayload = "")
        {
            Calls.Add("purchaseSubscription " + sku);
            Buy(sku);
        }

        static void Buy(string sku)
        {
            Purchase purchase = nextPurchase;
            nextPurchase = null;
            if (purchase != null)
            {
                Owned.Add(purchase);
                OpenIABEventManager.Post(() => OpenIABEventManager.purchaseSucceededEvent?.Invoke(purchase));
            }
            else if (nextErrorCode != 0)
            {
                int code = nextErrorCode;
                nextErrorCode = 0;
                OpenIABEventManager.Post(() => OpenIABEventManager.purchaseFailedEvent?.Invoke(code, "Store error " + code + ": " + sku));
            }
            else
            {
                OpenIABEventManager.Post(() => OpenIABEventManager.purchaseFailedEvent?.Invoke(OpenIAB_Android.BILLING_RESPONSE_RESULT_ERROR, "Payment declined: " + sku + " was not paid"));
            }
        }

        public static void consumeProduct(Purchase purchase)
        {
            Calls.Add("consumeProduct " + purchase.Sku);
            Owned.Remove(purchase);
            OpenIABEventManager.Post(() => OpenIABEventManager.consumePurchaseSucceededEvent?.Invoke(purchase));
        }

        public static void restoreTransactions()
        {
            Calls.Add("restoreTransactions");
            foreach (Purchase purchase in Owned)
            {
                string sku = purchase.Sku;
                OpenIABEventManager.Post(() => OpenIABEventManager.transactionRestoredEvent?.Invoke(sku));
            }
            OpenIABEventManager.Post(() => OpenIABEventManager.restoreSucceededEvent?.Invoke());
        }
    }
}

public class OpenIABEventManager : MonoBehaviour
{
    public static Action billingSupportedEvent;
    public static Action<string> billingNotSupportedEvent;
    public static Action<OnePF.Inventory> queryInventorySucceededEvent;
    public static Action<string> queryInventoryFailedEvent;
    public static Action<OnePF.Purchase> purchaseSucceededEvent;
    public static Action<int, string> purchaseFailedEvent;
    public static Action<OnePF.Purchase> consumePurchaseSucceededEvent;
    public static Action<string> consumePurchaseFailedEvent;
    public static Action<string> transactionRestoredEvent;
    public static Action restoreSucceededEvent;
    public static Action<string> restoreFailedEvent;
    public static Action openIABDestroyedEvent;

    static readonly Queue<Action> pending = new Queue<Action>();

    // the store answers on a later frame, never inside the call
    internal static void Post(Action raise)
    {
        pending.Enqueue(raise);
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        for (int n = pending.Count; n > 0; n--)
        {
            pending.Dequeue()();
        }
    }
}
