/*
 * Manages in-app purchases through OpenIAB: it loads product definitions from a bundled iap.json,
 * maps each product key to the current store's product ID, and starts billing. It then turns
 * OpenIAB events into result codes for the caller. A purchase sets shared static state (busy flag,
 * pending key, payload and callback), which the success or failure event handlers read and clear
 * before starting the next queued request. Inventory queries run as coroutines that wait on the
 * updatingPrice flag. Their results refresh prices and subscription periods and re-deliver
 * consumables that were paid for but never recorded in the persisted delivered-purchase log.
 * Entitled items are restored through restoreTransactions on target type 1 and through an
 * inventory query on the others.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SimpleJSON;
using OnePF;

using RalbeVex.Private;

namespace RalbeVex.Public
{
	public class AY_IAPMgr {
		/// <summary>
		/// When true, Purchase shows a three-button simulator dialog instead of calling the store.
		/// The simulated Restore path runs when this is set or in the editor.
		/// </summary>
		public static bool isTestMode = false;
		public const string logTag = "iap";
		/// <summary>
		/// Result codes passed to purchase callbacks; each callback is invoked once with one of
		/// these.
		/// </summary>
		public const int PURCHASE_RESULT_SUCCESSED = 0;
		public const int PURCHASE_RESULT_FAILED = 1;
		public const int PURCHASE_RESULT_CANCELED = 2;
		public const int PURCHASE_RESULT_BUSYING = 3;
		public const int PURCHASE_RESULT_ALREADY_DELIVERED = 4;
		public const int PURCHASE_RESULT_BILLING_UNAVAILABLE = 5;

		/// <summary>
		/// Result codes for entitled-item restore; they are passed both to the restore callback and
		/// to NotificationRestoreResult, which picks the dialog text from them.
		/// </summary>
		public const int ENTITLED_RESTORE_SUCCESSED = 0;
		public const int ENTITLED_RESTORE_FAILED = 1;
		public const int ENTITLED_RESTORE_NOTHING = 2;
		public const int ENTITLED_RESTORE_ACCOUNT_ERROR = 3;

		/// <summary>
		/// Subscription restore codes; RestoreSubScriptionItemsEnumerator reports only SUCCESSED or
		/// FAILED.
		/// </summary>
		public const int SUBSCRIPTION_RESTORE_SUCCESSED = 0;
		public const int SUBSCRIPTION_RESTORE_FAILED = 1;
		public const int SUBSCRIPTION_RESTORE_BUSYING = 2;
		public const int SUBSCRIPTION_RESTORE_ACCOUNT_ERROR = 3;
		public const int SUBSCRIPTION_RESTORE_NETWORK_ERROR = 4;

		/// <summary>
		/// Values of the iap_type field in iap.json; both GetIapType overloads treat a missing or
		/// empty type as consumable.
		/// </summary>
		public const string IAP_TYPE_CONSUMABLE = "consumable";
		public const string IAP_TYPE_ENTITLED = "entitled";
		public const string IAP_TYPE_SUBSCRIPTION = "subscription";
		/// <summary>
		/// Compared against Purchase.ItemType so that subscription purchases on target type 3 are
		/// resolved through the parent_id_amazon field instead of by key.
		/// </summary>
		public const string ITEM_TYPE_SUBS = "subs";

		/// <summary>
		/// Field names inside each iap.json entry; KEY_ITEM_ID holds the item category used for
		/// subscription validity records.
		/// </summary>
		public const string KEY_IAP_TYPE = "iap_type";
		public const string KEY_ITEM_ID = "var_name";
		public const string KEY_PARENT_ID_AMAZON = "parent_id_amazon";
		public const string KEY_SUBSCRIPTION_PERIOD = "subscription_period";

		// 驗證是否購買完成中 (服務端認證)
		private static bool verifyReceiptProcessing = false;

		/// <summary>
		/// Set only at the end of Init on a device; in the editor Init returns early and this stays
		/// false, so RestAllUnConsumableProduct does nothing there.
		/// </summary>
		private static bool isInitialized = false;
		/// <summary>
		/// Set to true only by OnBillingSupported; UpdatePrice refuses to query while it is false.
		/// </summary>
		private static bool isBillingAvailable = false; 		// isBillingAvailable true表示 Google Play上可用，可讀取inventory
		/// <summary>
		/// Prevents InitOpenIAB from starting a second setup; it is cleared only when OpenIAB
		/// reports billing supported or not supported.
		/// </summary>
		private static bool setupBusying = false; 			// initialization的過程中，是否有人要求重新讀取
		private static OnePF.Options options = null; 		// openIAB options
		/// <summary>
		/// Latest inventory from a successful query; null until the first success. A failed query
		/// leaves the previous value in place.
		/// </summary>
		private static Inventory inventory = null;
		/// <summary>
		/// Single slot for the in-flight purchase's callback; handlers null it right after invoking
		/// it so it fires once.
		/// </summary>
		private static Action<int> callbackPurchase; 		// 購買callback
		private static Action<int> callbackRestore; 			// 回復callback
		/// <summary>
		/// Key and payload of the purchase in flight, read back by the event handlers because
		/// OpenIAB events carry no payload; the Amazon success path also takes the key from here.
		/// </summary>
		private static string purchasingIapKey;
		private static string purchasingDeveloperPayload;

		/// <summary>
		/// True from queryInventory until the success or failure event; every inventory coroutine
		/// uses WaitWhile on it before reading the inventory.
		/// </summary>
		private static bool updatingPrice = false;
		private static bool purchaseBusying = false; 		// 是否正在購買, 購買時market會交談會true
		private static bool restoreBusying = false; 			// 是否正在回復, 回復時market會交談會true

		/// <summary>
		/// A purchase request that arrived while another was busy; only the key and callback are
		/// kept, so a replayed request goes out with an empty developer payload.
		/// </summary>
		private class PurchaseProduct
		{
			public string iapKey { get; private set; }
			public Action<int> callback { get; private set; }

			public PurchaseProduct(string mIapKey, Action<int> mCallback) 
			{
				iapKey = mIapKey;
				callback = mCallback;
			}
		}

		/// <summary>
		/// FIFO queue drained one entry at a time by CheckPurchaseList.
		/// </summary>
		private static List<PurchaseProduct> purchaseProductList = new List<PurchaseProduct>();

		/// <summary>
		/// Set by MapSku to iap_id_apple, iap_id_google or iap_id_amazon according to the target
		/// type.
		/// </summary>
		private static string productIdField = string.Empty;				// 不同後台產品id的欄位
		/// <summary>
		/// Parsed product table from Resources Data/iap, keyed by iap key; every lookup helper here
		/// scans or indexes this node.
		/// </summary>
		private static JSONNode jsonNodeIAP = null;						// 讀取的iap.json
		/// <summary>
		/// JSON array of {purchase_time, iap_key} records persisted to delivered_iap.jsn, used to
		/// avoid granting the same store purchase twice.
		/// </summary>
		private static JSONNode deliveredIAPJson = null; 			// 已成功傳送的IAP
		private const string IAPFilePath = "Data/iap";
		private const string deliveredIAPPath = "/delivered_iap.jsn";
		/// <summary>
		/// Store-reported price and description per SKU, persisted under the "iap" data key;
		/// GetIapData prefers these over iap.json.
		/// </summary>
		private static JSONNode iapUpdateDatas = null;					// 可更新的 iap 資訊
		/// <summary>
		/// Counts entitled items actually restored in the current restore; zero makes the result
		/// ENTITLED_RESTORE_NOTHING.
		/// </summary>
		private static int restoreItemCount = 0;							// 回復購買成功的物品數量
		/// <summary>
		/// Base64 public key, used both as the Google store key for OpenIAB and for client-side
		/// signature checks.
		/// </summary>
		private static string googlePublicKey = string.Empty;				// google 驗證署名

		/// <summary>
		/// Loads product data and the delivered log first, so lookups work in the editor too, where
		/// the method returns before any OpenIAB setup. On a device it creates the
		/// OpenIABEventManager object if it is missing, subscribes the handlers, maps SKUs and only
		/// then initialises OpenIAB, so the store IDs are mapped before init runs.
		/// </summary>
		public static void Init()
		{
			googlePublicKey = AY_Data.GetString("appcfg", "google_key", string.Empty);
			jsonNodeIAP = JSONNode.Parse(AY_File.ReadFromResources(IAPFilePath));

			iapUpdateDatas = AY_Data.GetJsonNode(logTag);
			AY_DebugForAY.Log(logTag, "AY_IAPMgr: iapUpdateDatas\n" + iapUpdateDatas.ToString());
			var deliveredFileText = AY_File.ReadFromFile(deliveredIAPPath);
			deliveredIAPJson = AY_Utils.GetJsonArray(deliveredFileText, true);

			if (AY_Utils.isEditor()) {
				return;
			}
				
			if(GameObject.Find(typeof(OpenIABEventManager).ToString()) == null) {
				new GameObject("OpenIABEventManager", typeof(OpenIABEventManager));
			}

			// Handlers are registered before InitOpenIAB so the billingSupported event that
			// follows init has a listener.
			AddEvent();
			MapSku();
			InitOpenIAB();

			// OpenIAB.init會在 Android platform頻繁發生產品失效再重新取得的情形，這樣會導致購買流程被取消。
			// 為避免這一情形，需要在程式從背景回到前景時檢查是否在購買中，若不是才call OpenIAB.init。
			Action<bool> OnPause = (pauseStatus) => {
				// Runs only on resume for target type 2, and re-initialises only when no setup is
				// running and billing has not become available.
				if (!pauseStatus) {
					if (AY_Utils.GetTargetType() == 2) {
						if (!setupBusying && !isBillingAvailable) {							// init存活的時間過久導致? 重新init
							InitOpenIAB();
						}
					}
				}
			};
			// Two pause listeners: the one above retries billing setup, and OnSystemCall refreshes
			// the inventory.
			AY_Helper.AddOnSystem(OnPause);
			AY_Helper.AddOnSystem(OnSystemCall);

			isInitialized = true;
		}

		public static bool IsPurchaseBusying()
		{
			return purchaseBusying;
		}

		/// <summary>
		/// Returns null before Init has loaded iap.json.
		/// </summary>
		public static IEnumerable<string> GetAllIapKeys()
		{
			if (jsonNodeIAP == null) {
				return null;
			}

			return jsonNodeIAP.Keys;
		}

		public static string GetIapType(string iapKey)
		{
			// Example: a key whose entry has no iap_type, or an unknown key, yields "consumable".
			var iapType = GetIapConstData(iapKey, KEY_IAP_TYPE);

			if (string.IsNullOrEmpty(iapType)) {
				iapType = IAP_TYPE_CONSUMABLE;
			}

			return iapType;
		}

		public static string GetIapType(Purchase p)
		{
			var iapType = string.Empty;

			// Amazon subscription purchases report a SKU that is matched against parent_id_amazon
			// instead of being used as the key directly.
			if (AY_Utils.GetTargetType() == 3 && p.ItemType == ITEM_TYPE_SUBS) {
				iapType = FindIapValueAccordPair(KEY_PARENT_ID_AMAZON, p.Sku, KEY_IAP_TYPE);
			} else {
				iapType = GetIapConstData(p.Sku, KEY_IAP_TYPE);
			}

			if (string.IsNullOrEmpty(iapType)) {
				iapType = IAP_TYPE_CONSUMABLE;
			}

			return iapType;
		}

		// 在json文件中搜尋特定資料並回傳相對應的iap值
		public static string FindIapValueAccordPair(string accordKey, string accordValue, string destKey)
		{
			// Linear scan where the first entry whose accordKey equals accordValue wins; an empty
			// string comes back if nothing matches or the match lacks destKey.
			foreach(var key in jsonNodeIAP.Keys) {
				var node = jsonNodeIAP[key];
				if (node[accordKey] != null && node[accordKey].Value == accordValue) {
					if (node[destKey] != null) {
						return node[destKey].Value;
					}
				}
			}
			return string.Empty;
		}

		// 取得iap.json各個category資料 (ex: "test1": {"iap_price": 30})
		public static string GetIapConstData(string iapKey, string category = null)
		{
			// With a category, returns that field's string value; without one, returns the whole
			// entry serialised as JSON. Both return an empty string when the data is absent.
			string iapData = string.Empty;
			if (category != null) {
				if (jsonNodeIAP != null && jsonNodeIAP[iapKey][category] != null) {
					iapData = jsonNodeIAP[iapKey][category].Value;
				}
			} else {
				if (jsonNodeIAP != null && jsonNodeIAP[iapKey] != null) {
					iapData = jsonNodeIAP[iapKey].ToString();
				}
			}

			return iapData;
		}

		// 取得iap.json各個category資料 (優先取得iap_update.json)
		public static string GetIapData(string iapKey, string category)
		{
			// 若沒有更新過json，取得產品資訊會為空值。
			if (iapUpdateDatas == null || iapUpdateDatas[iapKey][category] == null)
			{
				// Reached when no store data exists for this key and field, so the bundled
				// iap.json value is used; null means neither source has it. Example: "price" comes
				// from the last inventory query if there was one, otherwise from iap.json.
				if (jsonNodeIAP[iapKey][category] == null) {
					return null;
				} else {
					return jsonNodeIAP[iapKey][category].Value;
				}
			} else {
				return iapUpdateDatas[iapKey][category].Value;
			}
		}

		/// <summary>
		/// Starts an asynchronous inventory query for every key in iap.json. When billing is
		/// unavailable, updatingPrice stays false, so callers waiting on it continue at once with
		/// whatever inventory they already have.
		/// </summary>
		public static void UpdatePrice()
		{
			AY_DebugForAY.Log(logTag, "AY_Iap UpdatePrice");

			if (updatingPrice || !isBillingAvailable) {
				AY_DebugForAY.LogError(logTag, "AY_Iap previous update_price isn't finished. isBillingAwaiable: " + isBillingAvailable);
				return;
			}

			updatingPrice = true;
			OpenIAB.queryInventory(jsonNodeIAP.Keys.ToArray());		// 要求openIAB查詢產品供詢問使用者
		}

		public static void Purchase(string iapKey, Action<int> callback, string developerPayload = "")
		{
			// The simulator keeps its own busy flag and queue handling, so test mode also
			// serialises purchases.
			if (isTestMode) {
				PurchaseSimulator(iapKey, callback, developerPayload);
				return;
			}

			// 購買過程中無法執行，否則市場交談會要求reset
			if (purchaseBusying) {
				AY_DebugForAY.Log(logTag, "AY_Iap Previous purchase isn't finished.");
				purchaseProductList.Add(new PurchaseProduct(iapKey, callback));
				return;
			}

			AY_DebugForAY.Log(logTag, "AY_Iap Purchase: " + iapKey);
			purchaseBusying = true;
			AY_AdsUtils.SkipInterstitial(60f);
			purchasingIapKey = iapKey;
			purchasingDeveloperPayload = developerPayload;

			callbackPurchase = callback;
			AY_GTA.TrackeventIapBegin(iapKey, GetItemInfo(iapKey), "purchase", developerPayload);

			// Subscriptions need OpenIAB's separate purchaseSubscription call; everything else,
			// including entitled items, goes through purchaseProduct.
			if (GetIapType(iapKey) == IAP_TYPE_SUBSCRIPTION) {
				OpenIAB.purchaseSubscription(iapKey);
			} else {
				OpenIAB.purchaseProduct(iapKey);
			}
		}

		// 模擬購買流程
		private static void PurchaseSimulator(string iapKey, Action<int> callback, string developerPayload = "")
		{
			// 購買過程中無法執行，否則市場交談會要求reset
			if (purchaseBusying) {
				AY_DebugForAY.Log(logTag, "AY_Iap Previous purchase isn't finished.");
				purchaseProductList.Add(new PurchaseProduct(iapKey, callback));
				return;
			}

			// Mirrors the real flow: the busy flag is set, and each dialog button invokes the
			// callback, clears the flag and drains the queue. Only Success calls Deliver.
			AY_DebugForAY.Log(logTag, "AY_Iap Purchase: " + iapKey);
			purchaseBusying = true;

			purchasingIapKey = iapKey;
			callbackPurchase = callback;
			AY_GTA.TrackeventIapBegin(iapKey, GetItemInfo(iapKey), "purchase", developerPayload);

			Action ClickTrue = () => {
				if (callbackPurchase != null) {
					callbackPurchase(PURCHASE_RESULT_SUCCESSED);
					callbackPurchase = null;
				}
				Deliver(iapKey);
				AY_GTA.TrackeventIapEnd(iapKey, GetItemInfo(iapKey), 0, "purchase", "simulator click true", developerPayload, "");

				purchaseBusying = false;
				CheckPurchaseList();
			};

			Action ClickFalse = () => {
				if (callbackPurchase != null) {
					callbackPurchase(PURCHASE_RESULT_FAILED);
					callbackPurchase = null;
				}
				AY_GTA.TrackeventIapEnd(iapKey, GetItemInfo(iapKey), 0, "purchase", "", "simulator click false", developerPayload);

				purchaseBusying = false;
				CheckPurchaseList();
			};

			Action ClickCancel = () => {
				if (callbackPurchase != null) {
					callbackPurchase(PURCHASE_RESULT_CANCELED);
					callbackPurchase = null;
				}
				AY_GTA.TrackeventIapEnd(iapKey, GetItemInfo(iapKey), 0, "purchase", "", "simulator click cancel", developerPayload);

				purchaseBusying = false;
				CheckPurchaseList();
			};

			AY_Utils.OpenAlertDialog("Purchase simulator", "purchase " + iapKey, "Success", "Fail", "Cancel", ClickTrue, ClickFalse, ClickCancel);
		}

		// 重設所有不可消耗性產品, for iAP產品測試用
		public static void RestAllUnConsumableProduct()
		{
			// Runs only on target type 2 after Init with a loaded inventory, and consumes every
			// owned purchase whatever its type, so entitled items become purchasable again.
			if (!isInitialized || inventory == null || AY_Utils.GetTargetType() != 2) {
				return;
			}

			List<Purchase> purchaseList = inventory.GetAllPurchases();
			foreach (Purchase purchase in purchaseList)                                                                               
			{
				OpenIAB.consumeProduct(purchase);
			}
		}

		// 將買過的不可消耗品重新購買
		public static void Restore(Action<int> callback)
		{
			// The simulated restore calls ResoreItem and Deliver for every entitled key in
			// iap.json and reports success without contacting any store.
			if (isTestMode || AY_Utils.isEditor()) {
				AY_Utils.OpenAlertDialog("Restore simulator", "Restore all unconsumable products? ", "Success", "Failed", () => {
					if (jsonNodeIAP != null) {
						foreach (var iapKey in jsonNodeIAP.Keys) {
							if (GetIapType(iapKey) == IAP_TYPE_ENTITLED) {
								AY_ItemMgr.ResoreItem(iapKey);
								Deliver(iapKey);
							}
						}
					}
					if (callback != null) {
						callback(ENTITLED_RESTORE_SUCCESSED);
					}
				}, () => {
					if (callback != null) {
						callback(ENTITLED_RESTORE_FAILED);
					}
				});
				return;
			}

			// Target type 1 uses the store's transaction restore with results arriving through
			// events; every other target re-reads the inventory.
			if (AY_Utils.GetTargetType() == 1) {
				RestoreForIOS(callback);
			} else {
				RestoreFromQueryInventory(callback);
			}

			AY_AdsUtils.SkipInterstitial(60f);
		}

		private static void ConsumeProduct(Purchase purchase)
		{
			OpenIAB.consumeProduct(purchase);
		}

		// AY_IAPMgr.Restore() ============================================================================
		private static void RestoreForIOS(Action<int> callback)
		{
			// Only one restore runs at a time; a second request fails at once instead of queuing.
			// The count is reset here and increased by OnTransactionRestored, then reported by
			// OnRestoreSucceeded or OnRestoreFailed.
			if (restoreBusying) {
				AY_DebugForAY.Log(logTag, "AY_Iap Previous restore isn't finished.");
				callback(ENTITLED_RESTORE_FAILED);
				return;
			}

			AY_DebugForAY.Log(logTag, "AY_Iap Restore");
			restoreBusying = true;
			restoreItemCount = 0;
			callbackRestore = callback;
			OpenIAB.restoreTransactions();
			AY_GTA.TrackeventIapRestoreBegin();
		}

		// AY_IAPMgr.Restore() ============================================================================
		private static void RestoreFromQueryInventory(Action<int> callback)
		{
			AY_Helper.GetInstance().StartCoroutine(QueryInventoryForRestore(callback));
		}

		/// <summary>
		/// Refreshes the inventory only if none is loaded, waits for the query to finish, then
		/// restores each entitled purchase for which ResoreItem returns true.
		/// </summary>
		private static IEnumerator QueryInventoryForRestore(Action<int> callback)
		{
			// restore需要重新取得Inventory
			AY_DebugForAY.Log(logTag, "AY_Iap RestoreFromQueryInventory");
			AY_GTA.TrackeventIapRestoreBegin();
			int restoreResultStatus = ENTITLED_RESTORE_FAILED;

			// 商品取得失敗時重新取得
			if (inventory == null) {
				UpdatePrice();
				AY_GTA.TrackeventIapUpdate();
				yield return new WaitWhile(() => {
					return updatingPrice;
				});
			}

			if (inventory != null) {
				restoreItemCount = 0;
				foreach (Purchase purchase in inventory.GetAllPurchases()) {
					string iapKey = purchase.Sku;
					if (GetIapType(purchase) == IAP_TYPE_ENTITLED && AY_ItemMgr.ResoreItem(iapKey)) {
						restoreItemCount++;
						Deliver(iapKey);
					}
				}
				// Example: two entitled purchases of which ResoreItem accepts one gives a count of
				// 1 and SUCCESSED; a count of 0 gives NOTHING.
				restoreResultStatus = restoreItemCount <= 0  ? ENTITLED_RESTORE_NOTHING : ENTITLED_RESTORE_SUCCESSED;
			} else {
				// Without an inventory, billing that is available means the query failed (FAILED);
				// billing that is unavailable is reported as an account problem, and
				// NotificationRestoreResult then offers to add a Google account.
				restoreResultStatus = isBillingAvailable ? ENTITLED_RESTORE_FAILED : ENTITLED_RESTORE_ACCOUNT_ERROR;
			}

			callback(restoreResultStatus);
			NotificationRestoreResult(restoreResultStatus);
			AY_GTA.TrackeventIapRestoreEnd(restoreResultStatus == ENTITLED_RESTORE_SUCCESSED, restoreResultStatus.ToString());
		}

		// OnSystem.pause event
		private static void OnSystemCall(bool pauseStatus)
		{
			// On resume, the busy check is repeated after the 0.5 delay because a purchase or
			// query may have started meanwhile. The query runs if none has been recorded or the
			// last one was over 600 seconds ago; iap_update_time is written by
			// OnQueryInventorySucceeded.
			if (!pauseStatus) {
				// 不能在購買過程中, 避免thread同時鎖住
				if (!purchaseBusying && !updatingPrice) {
					Action delayCall = () => {
						// app回到前台時，每十分鐘update一次iap
						if (!purchaseBusying && !updatingPrice) {
							var updateUTCTimeStr = AY_Data.GetString("sys", "iap_update_time", string.Empty);
							if (string.IsNullOrEmpty(updateUTCTimeStr) 
								|| (DateTime.UtcNow - DateTime.Parse(updateUTCTimeStr)).TotalSeconds > 600) 
							{
								QueryInventoryForStart();
							}
						}
					};
					AY_Helper.PerformWithDelay(0.5f, delayCall);
				}
			}
		}

		// 傳送產品。若為移除廣告產品，則記錄並隱藏橫幅廣告
		private static void Deliver(string iapKey)
		{
			// The only effect here is the remove-ads flag; granting the item itself happens
			// through AY_ItemMgr in the calling paths. The flag is written only when it is not
			// already 1, and the banner is hidden every time.
			if (jsonNodeIAP[iapKey]["is_removeads"] != null && jsonNodeIAP[iapKey]["is_removeads"].AsInt == 1) {
				if (AY_Data.GetInt("sys", "is_removeads", 0) != 1) {
					AY_Data.SetInt("sys", "is_removeads", 1, true);
				}
				AY_AdsUtils.HideADBanner();
			}
		}

		// 檢查購買是否已經完成過了
		private static bool IsPurchaseDelivered(string purchaseTime, string iapKey)
		{
			// A record matches only when both purchase time and key are equal, so two purchases of
			// the same SKU at different times are tracked separately; the time is compared in the
			// same string form that AddPurchaseDelivered stored.
			if (deliveredIAPJson == null || deliveredIAPJson.Count <= 0) {
				return false;
			}

			foreach (JSONNode pair in deliveredIAPJson.Childs) {
				if (pair["purchase_time"].Value == purchaseTime && pair["iap_key"].Value == iapKey) {
					return true;
				}
			}

			return false;
		}

		private static void AddPurchaseDelivered(string purchaseTime, string iapKey)
		{
			// Reloads the log if it was not loaded, appends one record and rewrites the whole
			// file. It does not check for duplicates, so callers test IsPurchaseDelivered first
			// where that matters.
			if (deliveredIAPJson == null) {
				var deliveredFileText = AY_File.ReadFromFile(deliveredIAPPath);
				deliveredIAPJson = AY_Utils.GetJsonArray(deliveredFileText, true);
			}

			var jsonNode = JSONNode.Parse("{}");
			jsonNode["purchase_time"] = purchaseTime == null ? string.Empty : purchaseTime;
			jsonNode["iap_key"] = iapKey == null ? string.Empty : iapKey;
			deliveredIAPJson.Add(jsonNode);

			AY_File.WriteToFile(deliveredIAPPath, deliveredIAPJson.ToString(), true);
		}

		// 取得iapKey並回傳 (使用productId進行搜尋)
		private static string GetiapKeyFromKey(string key, string value)
		{
			// Returns the first key whose field equals value, or an empty string. Example: an
			// Apple SKU missing from iap.json yields "", which GetIapType treats as consumable, so
			// OnTransactionRestored skips it.
			string iapKey = string.Empty;
			foreach (var iap in jsonNodeIAP.Keys) {
				if (jsonNodeIAP[iap][key] != null && jsonNodeIAP[iap][key].Value == value) {
					return iap;
				}
			}
			return iapKey;
		}

		// 購買中若有新的purchase，會先暫時存在purchaseProductList中，等這次購買結束後再檢查是否有東西要購買
		private static void CheckPurchaseList()
		{
			// Purchase runs before RemoveAt because purchaseBusying has already been cleared by
			// the caller, so the head entry starts at once instead of being queued again, and then
			// the head is removed.
			if (purchaseProductList != null && purchaseProductList.Count > 0) {
				Purchase(purchaseProductList[0].iapKey, purchaseProductList[0].callback);
				purchaseProductList.RemoveAt(0);
			}
		}

		private static void GotoAddGoogleAccount()
		{
			// Offers to open the account screen; the cancel button has no action.
			Action GoToAddGoogleAccount = () => {
				AY_Android.GotoAddGoogleAccount();
			};
			AY_Utils.OpenAlertDialog(AY_LocalizationForAY.GetText("google_add_count_title"), AY_LocalizationForAY.GetText("google_add_count_msg"),
				AY_LocalizationForAY.GetText("google_add_count_login"), AY_LocalizationForAY.GetText("btn_cancel"), GoToAddGoogleAccount, null);
		}

		// OpenIAB事件 ============================================================================
		// if market supported, query inventory
		private static void OnBillingSupported()
		{
			// Both flags are set before the query because UpdatePrice rejects calls while billing
			// is unavailable.
			setupBusying = false;
			isBillingAvailable = true;

			QueryInventoryForStart();

			AY_DebugForAY.Log(logTag, "AY_Iap OnBillingSupported");
		}

		// 啟動遊戲時，查詢是否有未傳送的產品
		private static void QueryInventoryForStart()
		{
			AY_Helper.GetInstance().StartCoroutine(QueryInventoryForStartEnumerator());
		}

		/// <summary>
		/// Runs after billing setup and on resume. After the inventory query it consumes Amazon
		/// non-consumables, then grants every consumable purchase still in the inventory that is
		/// missing from the delivered log, oldest first, logs it as delivered and consumes it.
		/// </summary>
		private static IEnumerator QueryInventoryForStartEnumerator()
		{
			UpdatePrice();
			yield return new WaitWhile(() => {
				return updatingPrice;
			});

			if (inventory != null) {
				// Amazon: 消耗非消耗性產品的購買紀錄
				if (AY_Utils.GetTargetType() == 3) {
					List<Purchase> purchaseList = inventory.GetAllPurchases();
					foreach (Purchase purchase in purchaseList)                                                                               
						if (GetIapType(purchase) != IAP_TYPE_CONSUMABLE) {
							ConsumeProduct(purchase);
						}
				}

				var restoreConsumableCounter = 0;

				if (AY_Utils.GetTargetType() == 2 || AY_Utils.GetTargetType() == 3) {
					// 尚未傳送的產品一定要為consumable產品
					// 先將已購買同類型consumable產品放入列表中
					var consumablePurchaseList = new List<Purchase> ();
					foreach (Purchase purchase in inventory.GetAllPurchases()) {
						var iapKey = GetIapType(purchase);

						if (iapKey == IAP_TYPE_CONSUMABLE) {
							consumablePurchaseList.Add (purchase);
						}
					}

					// 依順序傳送itemid, 避免購買時間錯亂
					consumablePurchaseList.Sort(delegate(Purchase x, Purchase y) {
						return x.PurchaseTime.CompareTo(y.PurchaseTime);
					});

					// Every consumable is consumed whether or not it was delivered now; purchases
					// already in the log are only consumed, not granted again.
					foreach (Purchase purchase in consumablePurchaseList) {
						// 檢查是否已經傳送過, 若無再傳送
						if (!IsPurchaseDelivered (purchase.PurchaseTime.ToString(), purchase.Sku)) {
							restoreConsumableCounter++;
							AY_ItemMgr.ResoreItem (purchase.Sku);
							AddPurchaseDelivered (purchase.PurchaseTime.ToString(), purchase.Sku);
							Deliver (purchase.Sku);

							var data = string.Empty;

							// The raw receipt sent to tracking is OriginalJson on target type 2
							// and the serialised purchase on target type 3.
							if (AY_Utils.GetTargetType() == 2) {
								data = purchase.OriginalJson;
							} else if (AY_Utils.GetTargetType() == 3) {
								data = purchase.Serialize();
							}
							AY_GTA.TrackeventIapRestoreDone(purchase.Sku, true, true, data);
						}

						ConsumeProduct (purchase);
					}
				}

				// 有補送產品時提示使用者
				if (restoreConsumableCounter > 0) {
					AY_Utils.OpenAlertDialog(AY_LocalizationForAY.GetText("purchase_arrive_title"), AY_LocalizationForAY.GetText("purchase_arrive_msg"), 
						AY_LocalizationForAY.GetText("btn_ok"));
				}

			}
		}

		/// <summary>
		/// isBillingAvailable is left unchanged, so on target type 2 the resume handler in Init
		/// retries setup later.
		/// </summary>
		private static void OnBillingNotSupported(string error)
		{
			setupBusying = false;
			AY_DebugForAY.Log(logTag, "AY_Iap OnBillingNotSupported: " + error);
		}

		/// <summary>
		/// Stores the inventory and replaces each available SKU's update entry with a fresh object,
		/// so fields from older queries are dropped. It then persists these along with the update
		/// time and rebuilds subscription validity from current subscription purchases.
		/// </summary>
		private static void OnQueryInventorySucceeded(Inventory inventory)
		{
			AY_DebugForAY.Log(logTag, "AY_Iap Query inventory succeeded: " + inventory);
			AY_IAPMgr.inventory = inventory;

			foreach (SkuDetails skuDetails in inventory.GetAllAvailableSkus()) {
				iapUpdateDatas[skuDetails.Sku] = JSONNode.Parse("{}");
				if (skuDetails.Price != null) {
					string price = skuDetails.Price;
					iapUpdateDatas[skuDetails.Sku]["localized_price"] = price;
				}

				iapUpdateDatas[skuDetails.Sku]["price"] = skuDetails.PriceValue;
				iapUpdateDatas[skuDetails.Sku]["description"] = skuDetails.Description;
			}

			AY_Data.SetJsonNode(logTag, iapUpdateDatas);
			AY_Data.SetString("sys", "iap_update_time", DateTime.UtcNow.ToString());

			// 取得subscription資料
			var subscriptionItemData = JSONNode.Parse("{}");

			// Builds {category: {validity_periods: [{purchase_time, expired_time}, ...]}}, with
			// the category taken from var_name (through the parent_id_amazon match on target type
			// 3); purchases without a category are skipped.
			foreach (Purchase purchase in inventory.GetAllPurchases()) {
				var iapType = GetIapType(purchase);
				if (iapType == IAP_TYPE_SUBSCRIPTION) {
					var parentId = string.Empty;

					if (AY_Utils.GetTargetType() == 3) {
						parentId = FindIapValueAccordPair(KEY_PARENT_ID_AMAZON, purchase.Sku, KEY_ITEM_ID);
					} else {
						parentId = GetIapConstData(purchase.Sku, KEY_ITEM_ID);
					}

					if (!string.IsNullOrEmpty(parentId)) {
						if (subscriptionItemData[parentId]["validity_periods"] == null) {
							subscriptionItemData[parentId]["validity_periods"] = JSONNode.Parse("[]");
						}

						// 轉換成utc sec
						var purchaseItem = JSONNode.Parse("{}");
						// Times arrive in milliseconds and are stored as whole seconds, for
						// example 90500 ms becomes 90; CancelTime supplies the expiry.
						purchaseItem["purchase_time"].AsInt = (int)(purchase.PurchaseTime / 1000);
						purchaseItem["expired_time"].AsInt = (int)(purchase.CancelTime / 1000);
						subscriptionItemData[parentId]["validity_periods"].Add(purchaseItem);
					}
				}
			}

			AY_ItemMgr.SetAllSubscriptionItem(subscriptionItemData);
			// Cleared last so coroutines waiting on this flag resume only after inventory, prices
			// and subscriptions are all updated.
			updatingPrice = false;
		}

		private static void OnQueryInventoryFailed(string error)
		{
			AY_DebugForAY.Log(logTag, "AY_Iap OnQueryInventoryFailed: " + error);
			// The earlier inventory stays loaded, so callers that check inventory for null may
			// still see old data after a failed query.
			updatingPrice = false;
		}

		// 購買成功: 依平台處理並傳送產品
		private static void OnPurchaseSucceeded(Purchase purchase)
		{
			// Delivery runs only for target types 2 and 3; for any other target this only clears
			// the purchase state. The busy flag is cleared before draining the queue so the next
			// request can start.
			AY_DebugForAY.Log(logTag, "AY_Iap OnPurchaseSucceeded: " + purchase.Serialize());

			if (AY_Utils.GetTargetType() == 2) {
				OnPurchaseSucceededGoogle(purchase, callbackPurchase);
			} else if (AY_Utils.GetTargetType() == 3) {
				OnPurchaseSucceededAmazon(purchase, callbackPurchase);
			}

			purchaseBusying = false;
			callbackPurchase = null;
			CheckPurchaseList();
		}

		/// <summary>
		/// Verifies the Google signature synchronously; VerifyResult invokes the caller's callback
		/// with success or failure and, on success, records subscription validity and delivers.
		/// Consumables are consumed afterwards, and the purchase is logged as delivered unless
		/// already present, so QueryInventoryForStart will not grant it again.
		/// </summary>
		private static void OnPurchaseSucceededGoogle(Purchase purchase, Action<int> action)
		{
			string iapKey = purchase.Sku;

			Action<bool> VerifyResult = (isSuccess) => {
				if (isSuccess) {
					// 訂閱型產品記錄有效期間
					if (GetIapType(iapKey) == IAP_TYPE_SUBSCRIPTION) {
						var category = GetIapConstData(iapKey, KEY_ITEM_ID);

						var itemData = JSONNode.Parse("{}");
						itemData["purchase_time"].AsInt = (int)(purchase.PurchaseTime / 1000);
						// A new subscription starts with expiry 0; the next successful inventory
						// query replaces its periods via SetAllSubscriptionItem.
						itemData["expired_time"].AsInt = (int)(0);
						AY_ItemMgr.AddSubScriptionItemValidity(category, itemData);
					}

					if (action != null) {
						action(PURCHASE_RESULT_SUCCESSED);
					}

					// 傳送道具
					Deliver(iapKey);
					AY_GTA.TrackeventIapEnd(iapKey, GetItemInfo(iapKey), 1, "purchase", purchase.OriginalJson, "", purchasingDeveloperPayload);
				} else {
					if (action != null) {
						action(PURCHASE_RESULT_FAILED);
					}

					AY_GTA.TrackeventIapEnd(iapKey, GetItemInfo(iapKey), 0, "purchase", jsonNodeIAP[purchasingIapKey].ToString(), "verify failed", purchasingDeveloperPayload);
				}

				return;
			};

			IapPurchaseVerifyGoogle(purchase, VerifyResult);

			// 消耗性產品購買完成後就馬上消耗
			if (GetIapType(purchase.Sku) == IAP_TYPE_CONSUMABLE) {
				ConsumeProduct(purchase);
			}

			if (!IsPurchaseDelivered(purchase.PurchaseTime.ToString(), iapKey)) {
				AddPurchaseDelivered(purchase.PurchaseTime.ToString(), iapKey);
			}
		}

		private static void OnPurchaseSucceededAmazon(Purchase purchase, Action<int> action)
		{
			// Amazon 由 purchasingIapKey 取得 iapKey
			var iapKey = purchasingIapKey;

			// 訂閱型產品記錄有效期間
			if (GetIapType(iapKey) == IAP_TYPE_SUBSCRIPTION) {
				var category = GetIapConstData(iapKey, KEY_ITEM_ID);

				var itemData = JSONNode.Parse("{}");
				itemData["purchase_time"].AsInt = (int)(purchase.PurchaseTime / 1000);
				itemData["expired_time"].AsInt = (int)(0);
				AY_ItemMgr.AddSubScriptionItemValidity(category, itemData);
			}

			if (action != null) {
				action(PURCHASE_RESULT_SUCCESSED);
			}

			Deliver(iapKey);

			AddPurchaseDelivered(purchase.PurchaseTime.ToString(), iapKey);
			ConsumeProduct(purchase);
			AY_GTA.TrackeventIapEnd(purchasingIapKey, GetItemInfo(iapKey), 1, "purchase", purchase.OriginalJson, "", purchasingDeveloperPayload);
		}

		/// <summary>
		/// Sorts the failure into cancel, already owned, billing unavailable or generic failure,
		/// reports the matching result code and tracks it. Every branch ends by clearing
		/// purchaseBusying and starting the next queued purchase.
		/// </summary>
		private static void OnPurchaseFailed(int errorCode, string errorMessage)
		{
			AY_DebugForAY.Log(logTag, "AY_Iap OnPurchaseFailed: " + errorCode + " " + errorMessage);

			// Cancellation is detected differently per target: by message text containing "cancel"
			// on type 1, by the IAB helper's user-cancel code on type 2, and by code 6 on type 3.
			if ((AY_Utils.GetTargetType() == 1 && errorMessage.ToLower().Contains("cancel"))
				|| (AY_Utils.GetTargetType() == 2 && errorCode == OpenIAB_Android.IABHELPER_USER_CANCELLED)
				|| (AY_Utils.GetTargetType() == 3 && errorCode == 6))
			{
				if (callbackPurchase != null) {
					callbackPurchase(PURCHASE_RESULT_CANCELED);
					callbackPurchase = null;
				}
				AY_GTA.TrackeventIapEnd(purchasingIapKey, GetItemInfo(purchasingIapKey), 0, "purchase", jsonNodeIAP[purchasingIapKey].ToString(), errorMessage, purchasingDeveloperPayload);
			} else {
				// 若已擁有該產品，無法重複購買
				if ((AY_Utils.GetTargetType() == 2 || AY_Utils.GetTargetType() == 3)
					&& errorCode == 7) 
				{
					// 已有消耗性商品，系統要求先行消耗。此時重新消耗已傳送的產品
					if (GetIapType(purchasingIapKey) == IAP_TYPE_CONSUMABLE) {
						if (callbackPurchase != null) {
							callbackPurchase(PURCHASE_RESULT_FAILED);
							callbackPurchase = null;
						}
						AY_Helper.GetInstance().StartCoroutine(QueryInventoryForConsume());
						AY_GTA.TrackeventIapEnd(purchasingIapKey, GetItemInfo(purchasingIapKey), 0, "purchase", jsonNodeIAP[purchasingIapKey].ToString(), errorMessage, purchasingDeveloperPayload);
					} 
					// 非消耗性產品已擁有，詢問是否直接傳送
					else {
						// For an owned non-consumable the user may take it without paying again;
						// OK reports SUCCESSED and delivers, and Cancel reports CANCELED.
						Action ClickOk = () => {
							if (callbackPurchase != null) {
								callbackPurchase(PURCHASE_RESULT_SUCCESSED);
								callbackPurchase = null;
							}

							AY_GTA.TrackeventIapRestoreDone(purchasingIapKey, false, false, "Item already have");

							Deliver(purchasingIapKey);
						};

						Action ClickCancel = () => {
							if (callbackPurchase != null) {
								callbackPurchase(PURCHASE_RESULT_CANCELED);
								callbackPurchase = null;
							}

							AY_GTA.TrackeventIapEnd(purchasingIapKey, GetItemInfo(purchasingIapKey), 0, "purchase", jsonNodeIAP[purchasingIapKey].ToString(), errorMessage, purchasingDeveloperPayload);
						};

						AY_Utils.OpenAlertDialog(AY_LocalizationForAY.GetText("free_purchase_title"), AY_LocalizationForAY.GetText("free_purchase_msg"),
							AY_LocalizationForAY.GetText("btn_ok"), AY_LocalizationForAY.GetText("btn_cancel"), ClickOk, ClickCancel);
					}
				} else if (AY_Utils.GetTargetType() == 2 
						&& errorCode == OpenIAB_Android.BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE) 
				{
					// Google play未登入，無法購買任何物品。
					if (callbackPurchase != null) {
						callbackPurchase(PURCHASE_RESULT_BILLING_UNAVAILABLE);
						callbackPurchase = null;
					}
					GotoAddGoogleAccount();
					AY_GTA.TrackeventIapEnd(purchasingIapKey, GetItemInfo(purchasingIapKey), 0, "purchase", jsonNodeIAP[purchasingIapKey].ToString(), errorMessage, purchasingDeveloperPayload);
				} else {
					if (callbackPurchase != null) {
						callbackPurchase(PURCHASE_RESULT_FAILED);
						callbackPurchase = null;
					}
					AY_GTA.TrackeventIapEnd(purchasingIapKey, GetItemInfo(purchasingIapKey), 0, "purchase", jsonNodeIAP[purchasingIapKey].ToString(), errorMessage, purchasingDeveloperPayload);
				}
			}
			purchaseBusying = false;
			CheckPurchaseList();
		}

		/// <summary>
		/// Consumes only purchases already in the delivered log, so an ungranted consumable stays
		/// in the inventory for QueryInventoryForStart to deliver. On target type 3 every purchase
		/// type is considered.
		/// </summary>
		private static IEnumerator QueryInventoryForConsume()
		{
			UpdatePrice();
			yield return new WaitWhile(() => {
				return updatingPrice;
			});

			if (inventory != null) {
				foreach (Purchase purchase in inventory.GetAllPurchases()) {
					if (GetIapType(purchase) == IAP_TYPE_CONSUMABLE || AY_Utils.GetTargetType() == 3) {
						// 只消耗已傳送過的產品
						if (IsPurchaseDelivered(purchase.PurchaseTime.ToString(), purchase.Sku)) {
							ConsumeProduct(purchase);
						}
					}
				}
			}
		}

		private static void OnConsumePurchaseSucceeded(Purchase purchase)
		{
			// Consume results are only logged; delivery state is kept in the delivered log rather
			// than decided here.
			AY_DebugForAY.Log(logTag, "AY_Iap OnConsumePurchaseSucceeded: " + purchase);
		}

		private static void OnConsumePurchaseFailed(string error)
		{
			AY_DebugForAY.Log(logTag, "AY_Iap OnConsumePurchaseFailed: " + error);
		}

		// Apple Store專屬對未傳送的產品, 重新傳送產品 (回復購買)
		private static void OnTransactionRestored(string sku)
		{
			// Maps the Apple SKU back to an iap key; only entitled items that ResoreItem accepts
			// are delivered and counted toward the restore result.
			AY_DebugForAY.Log(logTag, "AY_Iap Transaction restored: " + sku);

			var iapKey = GetiapKeyFromKey("iap_id_apple", sku);
			if (GetIapType(iapKey) == IAP_TYPE_ENTITLED && AY_ItemMgr.ResoreItem(iapKey)) {
				Deliver(iapKey);
				restoreItemCount++;
				AY_GTA.TrackeventIapRestoreDone(iapKey, false, false, string.Empty);
			}
		}

		private static void OnRestoreSucceeded()
		{
			AY_DebugForAY.Log(logTag, "AY_Iap OnRestoreSucceeded");
			// Starts as ENTITLED_RESTORE_SUCCESSED (0) and becomes NOTHING when no transaction was
			// counted.
			int restoreResultStatus = 0;

			if (restoreItemCount <= 0) {
				restoreResultStatus = AY_IAPMgr.ENTITLED_RESTORE_NOTHING;
			}

			if (callbackRestore != null) {
				callbackRestore(restoreResultStatus);
				callbackRestore = null;
			}

			NotificationRestoreResult(restoreResultStatus);

			restoreBusying = false;
			AY_GTA.TrackeventIapRestoreEnd(true, string.Empty);
		}

		private static void OnRestoreFailed(string error)
		{
			AY_DebugForAY.Log(logTag, "AY_Iap OnRestoreFailed: " + error);
			// The callback is cleared and restoreBusying reset so a later restore can begin.
			if (callbackRestore != null) {
				callbackRestore(ENTITLED_RESTORE_FAILED);
			}
			callbackRestore = null;

			// show alert
			NotificationRestoreResult(ENTITLED_RESTORE_FAILED);
			AY_GTA.TrackeventIapRestoreEnd(false, error);

			restoreBusying = false;
		}

		/// <summary>
		/// The inventory check is delayed by 0.5 so a purchase event that is already on its way can
		/// finish first and clear purchaseBusying.
		/// </summary>
		private static void OnOpenIABDestroyed()
		{
			// Only for Google Play Purchase
			// 購買中 OpenIAB 被清除時，重新查詢 inventory 判斷購買是否成功
			Action delayCall = () => {
				if (purchaseBusying && AY_Utils.GetTargetType() == 2) {
					AY_Helper.GetInstance().StartCoroutine(QueryInventoryForPurchase());
				}
			};
			AY_Helper.PerformWithDelay(0.5f, delayCall);
		}

		/// <summary>
		/// After the query, purchaseBusying is checked again because the normal event may have
		/// completed the purchase meanwhile. A found purchase missing from the delivered log is
		/// treated as a fresh success; anything else fails with code -1.
		/// </summary>
		private static IEnumerator QueryInventoryForPurchase()
		{
			UpdatePrice();
			yield return new WaitWhile(() => {
				return updatingPrice;
			});

			if (purchaseBusying) {
				if (inventory != null) {
					string iapKey = purchasingIapKey;
					var purchase = inventory.GetPurchase(iapKey);

					if (purchase != null && !IsPurchaseDelivered(purchase.PurchaseTime.ToString(), purchase.Sku)) {
						OnPurchaseSucceeded(purchase);
					} else {
						OnPurchaseFailed(-1, "No purchase in inventory!");
					}
				} else {
					OnPurchaseFailed(-1, "Query inventory failed!");
				}
			}
		}

		// 回復訂閱型產品
		public static void RestoreSubScriptionItems(Action<int> callback)
		{
			// Subscriptions themselves are refreshed as a side effect of
			// OnQueryInventorySucceeded; the callback only reports whether an inventory is loaded,
			// which may come from an earlier successful query.
			AY_Helper.GetInstance().StartCoroutine(RestoreSubScriptionItemsEnumerator(callback));
		}

		private static IEnumerator RestoreSubScriptionItemsEnumerator(Action<int> callback)
		{
			UpdatePrice();
			yield return new WaitWhile(() => {
				return updatingPrice;
			});
			if (callback != null) {
				callback(inventory == null ? SUBSCRIPTION_RESTORE_FAILED : SUBSCRIPTION_RESTORE_SUCCESSED);
			}
		}

		private static void NotificationRestoreResult(int statusCode)
		{
			// An account error gets a two-button dialog with a link to add an account. Every other
			// code gets a one-button dialog, and codes not matched below keep the failure message.
			if (statusCode == ENTITLED_RESTORE_ACCOUNT_ERROR) {
				Action GoToAddGoogleAccount = () => {
					AY_Android.GotoAddGoogleAccount();
				};
				AY_Utils.OpenAlertDialog(AY_LocalizationForAY.GetText("restore_title"), AY_LocalizationForAY.GetText("restore_msg_account_error"),
					AY_LocalizationForAY.GetText("google_add_count_login"), AY_LocalizationForAY.GetText("btn_cancel"), GoToAddGoogleAccount, null);
				return;
			} else {
				var message = AY_LocalizationForAY.GetText("restore_msg_fail");
				if (statusCode == ENTITLED_RESTORE_SUCCESSED) {
					message = AY_LocalizationForAY.GetText("restore_msg_success");
				} else if (statusCode == ENTITLED_RESTORE_FAILED) {
					message = AY_LocalizationForAY.GetText("restore_msg_fail");
				} else if (statusCode == ENTITLED_RESTORE_NOTHING) {
					message = AY_LocalizationForAY.GetText("restore_msg_nothing");
				}
				AY_Utils.OpenAlertDialog(AY_LocalizationForAY.GetText("restore_title"), message, AY_LocalizationForAY.GetText("btn_ok"));
			}
		}

		// 註冊 OpenIAB 事件
		private static void AddEvent()
		{
			// Market is ready for operation
			OpenIABEventManager.billingSupportedEvent += OnBillingSupported;

			// Failed to connect to Market
			OpenIABEventManager.billingNotSupportedEvent += OnBillingNotSupported;

			// Query inventory for items list and purchase state
			OpenIABEventManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;		// 該數據包含所有sku的info
			OpenIABEventManager.queryInventoryFailedEvent += OnQueryInventoryFailed;

			// Purchase
			OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceeded;
			// Both purchase events finish by clearing purchaseBusying and draining the queue, so a
			// request is never left stuck as busy once an event arrives.
			OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;

			// Consume purchase
			OpenIABEventManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
			OpenIABEventManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;

			// Only for Apple store
			// Restore purchased products
			OpenIABEventManager.transactionRestoredEvent += OnTransactionRestored;
			// restoreBusying is released by either of these two events, ending a RestoreForIOS
			// call.
			OpenIABEventManager.restoreSucceededEvent += OnRestoreSucceeded;
			OpenIABEventManager.restoreFailedEvent += OnRestoreFailed;

			// OpenIAB Cleanup
			OpenIABEventManager.openIABDestroyedEvent += OnOpenIABDestroyed;
		}

		// 對應skuId
		private static void MapSku()
		{
			// openIAB.MapSku用來mapping後台的skuId
			string store = OpenIAB_iOS.STORE;
			// Any target other than 2 or 3 falls back to the Apple store and field, the same as
			// type 1.
			if (AY_Utils.GetTargetType() == 1) {
				AY_DebugForAY.Log(logTag, "AY_Iap MapSku for apple store.");
				productIdField = "iap_id_apple";
				store = OpenIAB_iOS.STORE;
			} else if (AY_Utils.GetTargetType() == 2) {
				AY_DebugForAY.Log(logTag, "AY_Iap MapSku for google play.");
				productIdField = "iap_id_google";
				store = OpenIAB_Android.STORE_GOOGLE;

			} else if (AY_Utils.GetTargetType() == 3) {
				AY_DebugForAY.Log(logTag, "AY_Iap MapSku for amazon app store.");
				productIdField = "iap_id_amazon";
				store = OpenIAB_Android.STORE_AMAZON;
			} else {
				AY_DebugForAY.Log(logTag, "AY_Iap MapSku for apple store.");
				productIdField = "iap_id_apple";
				store = OpenIAB_iOS.STORE;
			}

			// Entries with a missing or empty store ID are not mapped, so OpenIAB cannot buy them
			// on this store.
			foreach (var iapKey in jsonNodeIAP.Keys) {
				if (jsonNodeIAP[iapKey][productIdField] != null && !string.IsNullOrEmpty(jsonNodeIAP[iapKey][productIdField].Value)) {
					OpenIAB.mapSku(iapKey, store, jsonNodeIAP[iapKey][productIdField].Value);
				}
			}
		}

		// initialize OpenIAB library
		private static void InitOpenIAB()
		{
			// A second call during setup returns at once; setupBusying stays true until a
			// billing-supported or not-supported event arrives.
			if (setupBusying) {
				return;
			}

			setupBusying = true;

			options = new Options();
			if (AY_Utils.GetTargetType() == 1) {
				options.prefferedStoreNames = new[] { OpenIAB_iOS.STORE };
				options.availableStoreNames = new[] { OpenIAB_iOS.STORE };
			} else if (AY_Utils.GetTargetType() == 2) {
				// Only the Google store receives the public key from Init; the other stores get no
				// key map.
				options.storeKeys = new Dictionary<string, string> { { OpenIAB_Android.STORE_GOOGLE, googlePublicKey } };
				options.prefferedStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE };
				options.availableStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE };
			} else if (AY_Utils.GetTargetType() == 3) {
				options.prefferedStoreNames = new[] { OpenIAB_Android.STORE_AMAZON };
				options.availableStoreNames = new[] { OpenIAB_Android.STORE_AMAZON };
			} else {
				options.prefferedStoreNames = new[] { OpenIAB_iOS.STORE };
				options.availableStoreNames = new[] { OpenIAB_iOS.STORE };
			}

			// Inventory is not queried during init; UpdatePrice requests it once
			// OnBillingSupported fires.
			options.checkInventory = false;
			options.verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
			options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;

			OpenIAB.enableDebugLogging(true);
			OpenIAB.init(options);
		}

		// 使用 productId 搜尋 key 值
		private static string GetKeyByProductId(string productId)
		{
			foreach (var iap in jsonNodeIAP.Keys) {
				if (jsonNodeIAP[iap][productIdField] != null && jsonNodeIAP[iap][productIdField].Value == productId) {
					return iap;
				}
			}

			return null;
		}

		private static JSONNode GetItemInfo(string iapKey)
		{
			// Builds tracking info from iap.json's localized_price, removing any leading $
			// characters, for example "$0.99" becomes "0.99". A null key yields an empty object.
			var jsonNode = JSONNode.Parse("{}");
			if (iapKey != null) {
				// 這邊要強制拿掉$ 符號
				if (jsonNodeIAP != null && jsonNodeIAP[iapKey] != null) {
					jsonNode["iap_price"] = jsonNodeIAP[iapKey]["localized_price"].Value.TrimStart('$');
				}
			}

			return jsonNode;
		}

		// 在 client 端檢查購買結果是否正確
		private static void IapPurchaseVerifyGoogle(Purchase purchase, Action<bool> action = null)
		{
			// A missing purchase, signature or receipt counts as failed verification. The key is
			// reloaded from app config if it is still empty.
			if (purchase == null || string.IsNullOrEmpty(purchase.Signature) || string.IsNullOrEmpty(purchase.OriginalJson)) {
				if (action != null) {
					action(false);
				}
				return;
			}

			if (string.IsNullOrEmpty(googlePublicKey)) {
				googlePublicKey = AY_Data.GetString("appcfg", "google_key", string.Empty);
			}

			// The receipt's UTF-8 bytes are checked against the base64-decoded signature and key
			// using 2048-bit PKCS#1 v1.5; Convert.FromBase64String throws FormatException if
			// either string is not valid base64.
			var receiptBase64Bytes = System.Text.Encoding.UTF8.GetBytes(purchase.OriginalJson);
			var signature = Convert.FromBase64String(purchase.Signature);
			var publicKey = Convert.FromBase64String(googlePublicKey);

			bool isSucceeded = AY_CryptUtil.VerifySignature_2048_Bit_PKCS1_v1_5(receiptBase64Bytes, signature, publicKey);

			if (action != null) {
				action(isSucceeded);
			}
		}

		private static void IapPurchaseVerifyIOS(Purchase purchase, Action<int> action = null)
		{
			if (purchase == null || string.IsNullOrEmpty(purchase.Receipt)) {
				if (action != null) {
					action(1);
				}
				return;
			}

			var isSandbox = AY_Data.GetInt("sys", "sandbox") > 0;
			var urlAddress = isSandbox ? "https://sandbox.itunes.apple.com/verifyReceipt" : "https://buy.itunes.apple.com/verifyReceipt";
			var jsonData = string.Format("{{\"receipt-data\": \"{0}\"}}", purchase.Receipt);

			AY_Helper.NetworkHelper(urlAddress, jsonData, (www) => {
				AY_DebugForAY.Log(logTag, "IapPurchaseVerifyIOS\n text: " + www.text + "\n error: " + www.error);

				int result = 1;

				if (string.IsNullOrEmpty(www.error)) {
					var jsonNode = JSONNode.Parse(www.text);

					if (jsonNode != null && jsonNode["status"] != null && jsonNode["status"].AsInt == 0 
						&& jsonNode["receipt"]["purchase_date_ms"] != null && jsonNode["receipt"]["product_id"] != null
						&& jsonNode["receipt"]["original_purchase_date_ms"] != null) 
					{
						var purchase_date_ms = jsonNode["receipt"]["purchase_date_ms"].Value;
						var original_purchase_date_ms = jsonNode["receipt"]["original_purchase_date_ms"].Value;
						long ticks = 0;
						long.TryParse(purchase_date_ms, out ticks);

						var shop_product_id = jsonNode["receipt"]["product_id"].Value;
						var iapKey = GetiapKeyFromKey("iap_id_apple", purchase.Sku);
						if (Mathf.Abs((float)(AY_Utils.GetUtcDtSec() - ticks/1000)) < 604800f && shop_product_id == GetIapConstData(iapKey, productIdField)) {
							if (purchase_date_ms == original_purchase_date_ms) {
								result = 0;
							} else {
								result = 2;
							}
						}
					}
				}

				if (action != null) {
					action(result);
				}
			});
		}
	}
}
