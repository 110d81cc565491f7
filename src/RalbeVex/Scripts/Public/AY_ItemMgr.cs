/*
 * Keeps the player's item counts, the goods catalogue and the validity periods of subscription
 * items. On first use, the static constructor parses the goods resource into a map from goods id
 * to Goods and a list of destination item ids without repeats, then loads the subscription
 * recorder from its file. Item counts live in the AY_Data record "ay_item_recorder". BuyItem
 * either hands IAP goods to AY_IAPMgr or swaps source items for destination items through
 * ConsumeItem and ReceiveItem, which on success write the new count at once and report it to
 * AY_GTA. The internal subscription setters edit the recorder in memory and then write the whole
 * recorder back to its file.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using DebugLog = UnityEngine.Debug;
using System.Security.Cryptography;
using SimpleJSON;
using RalbeVex.Private;

namespace RalbeVex.Public {
    public static class AY_ItemMgr {

        /// <summary>
        /// Parsed goods catalogue keyed by goods id; each entry carries is_iap and the source/dest
        /// item ids and counts read by the static constructor.
        /// </summary>
        private static JSONNode jsonNodeItem;
        private const string itemFilePath = "Data/goods";

        /// <summary>
        /// AY_Data record that holds every item count keyed by item id; GetItemCount, SetItemCount
        /// and TransferItemData all use it.
        /// </summary>
        private const string ITEM_RECORDER = "ay_item_recorder";
        private const string SUBSCRIPTION_ITEM_RECORDER_FILE = "subscription_item_recorder";
        /// <summary>
        /// JSON object keyed by item id, each holding a validity_periods array of objects with
        /// purchase_time and expired_time in UTC seconds; both validity checks treat an
        /// expired_time of 0 as never expiring.
        /// </summary>
        private static JSONNode subscriptionItemRecorder;
        public const string KEY_VALIDITY_PERIODS = "validity_periods";
        public const string KEY_ITEM_EXPIRED_TIME = "expired_time";
        public const string KEY_PURCHASE_TIME = "purchase_time";

        private const string SOURCE_ITEM = "source_item";
        private const string DEST_ITEM = "dest_item";
        private const string SOURCE_COUNT = "source_count";
        private const string DEST_COUNT = "dest_count";

        /// <summary>
        /// Dispatched by ReceiveItem with a JSON payload of item_id, item_count and item_source.
        /// </summary>
        public const string EVENT_RECEIVE_ITEM = "event_receive_item";

        /// <summary>
        /// Source codes passed to ReceiveItem, which forwards them to AY_GTA.TrackeventItemGot and
        /// the receive event; in this class BuyItem uses PURCHASE and EXCHANGE, ResoreItem uses
        /// RESTORE, and GIVEN is ReceiveItem's default.
        /// </summary>
        public const int GET_ITEM_SOURCE_PURCHASE = 1;
        public const int GET_ITEM_SOURCE_RESTORE = 2;
        public const int GET_ITEM_SOURCE_GIVEN = 3;
        public const int GET_ITEM_SOURCE_EXCHANGE = 4;
        public const int GET_ITEM_SOURCE_REDEEM = 5;
        public const int GET_ITEM_REWARD_AD = 6;
        public const int GET_ITEM_SOURCE_PASS_LEVEL = 101;
        public const int GET_ITEM_SOURCE_DAILY_PUZZLE = 102;
        public const int GET_ITEM_SOURCE_QU_REWARD = 103;
        public const int GET_ITEM_SOURCE_COME_BACK = 104;
        public const int GET_ITEM_SOURCE_COINS_FIRST_WEEK = 105;
        public const int GET_ITEM_SOURCE_COINS_MULTI_STAR = 106;
        public const int GET_ITEM_SOURCE_COINS_SINGLE_STAR = 107;
        public const int GET_ITEM_SOURCE_COINS_SPECIAL_EACH = 108;
        public const int GET_ITEM_SOURCE_COINS_LUCKY1 = 109;
        public const int GET_ITEM_SOURCE_COINS_LUCKY2 = 110;
        public const int GET_ITEM_SOURCE_COINS_EXTRA_WORDS = 111;
        public const int GET_ITEM_SOURCE_FB_SYNC = 112;
        public const int GET_ITEM_SOURCE_FB_LIKE = 113;
        public const int GET_ITEM_SOURCE_FB_SHARE = 114;
        public const int GET_ITEM_SOURCE_NOTIFICATION = 115;
        public const int GET_ITEM_SOURCE_TUTORIAL_CMPL = 116;
        public const int GET_ITEM_SOURCE_INIT_FIXED = 117;

        /// <summary>
        /// The type cannot be used until this finishes, so an is_iap value that int.Parse rejects
        /// makes the type initializer fail.
        /// </summary>
        static AY_ItemMgr()
        {
            allItemIds = new List<string>();
            jsonNodeItem = JSONNode.Parse(AY_File.ReadFromResources(itemFilePath));
            goodsDic = new Dictionary<string, Goods>();
            foreach (string key in jsonNodeItem.Keys)
            {
                Goods goods = new Goods();
                goods.goodsId = key;
                goods.isIAP = int.Parse(jsonNodeItem[key]["is_iap"].Value);
                goods.sourceItem = jsonNodeItem[key][SOURCE_ITEM].Value;
                goods.destItem = jsonNodeItem[key][DEST_ITEM].Value;
                // TryParse leaves the field at its default 0 when a count is missing or not a
                // number, so such goods cost or grant nothing.
                int count;
                if (int.TryParse(jsonNodeItem[key][SOURCE_COUNT].Value, out count))
                {
                    goods.sourceCount = count;
                }

                if (int.TryParse(jsonNodeItem[key][DEST_COUNT].Value, out count))
                {
                    goods.destCount = count;
                }

                // Several goods can grant the same item, for example two coin packs; the item id
                // is listed once, at its first appearance.
                if (!allItemIds.Contains(goods.destItem))
                {
                    allItemIds.Add(goods.destItem);
                }

                goodsDic.Add(key, goods);
            }

            // Every setter indexes into this recorder directly, so it is loaded here before any of
            // them can run.
            string ss = AY_File.ReadFromFile(SUBSCRIPTION_ITEM_RECORDER_FILE);
            subscriptionItemRecorder = AY_Utils.GetJsonMap(ss, true);
        }

        /// <summary>
        /// desired to use in iap subscription item validation. 
        /// </summary>
        public static bool GetSubScriptionItemValidity(string itemId)
        {
            return GetSubScriptionItemValidity(itemId, AY_Utils.GetUtcDtSec());
        }

        /// <summary>
        /// desired to use in iap subscription item validation. 
        /// </summary>
        public static bool GetSubScriptionItemValidity(string itemId, int utcSeconds)
        {
            // True when any period started at or before utcSeconds and has not yet ended at it.
            // Example: with purchase 1000 and expiry 2000, t=1500 gives true and t=2500 gives
            // false; with expiry 0, any t of 1000 or more gives true.
            if (subscriptionItemRecorder != null && subscriptionItemRecorder[itemId][KEY_VALIDITY_PERIODS] != null)
            {
                foreach (JSONNode node in subscriptionItemRecorder[itemId][KEY_VALIDITY_PERIODS].Childs)
                {
                    if (node[KEY_PURCHASE_TIME] != null && node[KEY_ITEM_EXPIRED_TIME] != null)
                    {
                        if (node[KEY_PURCHASE_TIME].AsInt <= utcSeconds)
                        {
                            if(utcSeconds <= node[KEY_ITEM_EXPIRED_TIME].AsInt || node[KEY_ITEM_EXPIRED_TIME].AsInt == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// for comparatively short-termed item that is incapable with iap subscription time conversions,
        /// be cautious about what purpose are you using this api for.
        /// </summary>
        public static bool GetSubScriptionItemExpiredValidity(string itemId)
        {
            // Passes AY_Utils.GetTodayFirstUtcSec() rather than the current second that
            // GetSubScriptionItemValidity uses.
            return GetSubScriptionItemExpiredValidity(itemId, AY_Utils.GetTodayFirstUtcSec());
        }

        /// <summary>
        /// for comparatively short-termed item that is incapable with iap subscription time conversions,
        /// be cautious about what purpose are you using this api for.
        /// </summary>
        public static bool GetSubScriptionItemExpiredValidity(string itemId, int utcSeconds)
        {
            // Unlike GetSubScriptionItemValidity, this check ignores purchase_time. Example: a
            // period with purchase 6000 and expiry 8000 makes t=5000 true, because only the expiry
            // is compared.
            if (subscriptionItemRecorder != null && subscriptionItemRecorder[itemId][KEY_VALIDITY_PERIODS] != null)
            {
                foreach (JSONNode node in subscriptionItemRecorder[itemId][KEY_VALIDITY_PERIODS].Childs)
                {
                    if (node[KEY_ITEM_EXPIRED_TIME] != null)
                    {
                        if (utcSeconds <= node[KEY_ITEM_EXPIRED_TIME].AsInt || node[KEY_ITEM_EXPIRED_TIME].AsInt == 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Debug purpose only
        /// </summary>
        public static string GetSubScriptionItemValidityString()
        {
            // Returns the raw recorder text, then a newline, then a copy in which every non-zero
            // time is rendered with the "u" format; parsing the copy from text leaves the stored
            // recorder's integers untouched.
            string ssiv = string.Empty;
            if (subscriptionItemRecorder != null)
            {
                ssiv += subscriptionItemRecorder.ToString();
                JSONNode node = JSONNode.Parse(subscriptionItemRecorder.ToString());
                foreach (string key in node.Keys)
                {
                    foreach (JSONNode childNode in node[key][KEY_VALIDITY_PERIODS].Childs)
                    {
                        if (childNode[KEY_PURCHASE_TIME] != null && childNode[KEY_ITEM_EXPIRED_TIME] != null)
                        {
                            if(childNode[KEY_PURCHASE_TIME].AsInt != 0)
                            {
                                childNode[KEY_PURCHASE_TIME] = AY_Utils.GetReadableTime(childNode[KEY_PURCHASE_TIME].AsInt).ToString("u");
                            }

                            if(childNode[KEY_ITEM_EXPIRED_TIME].AsInt != 0)
                            {
                                childNode[KEY_ITEM_EXPIRED_TIME] = AY_Utils.GetReadableTime(childNode[KEY_ITEM_EXPIRED_TIME].AsInt).ToString("u");
                            }
                        }
                    }
                }

                ssiv = ssiv + "\n" + node.ToString();
            }

            return ssiv;
        }

        public static void RestoreSubScriptionItems(Action<int> callback)
        {
            AY_IAPMgr.RestoreSubScriptionItems(callback);
        }

        //utcSeconds
        internal static void SetSubScriptionItemValidity(string itemId, JSONNode validityTime, bool saveNow = true)
        {
            // Replaces the whole period array for the item. With saveNow false the change stays in
            // memory until the next save, which any of the other setters triggers.
            subscriptionItemRecorder[itemId][KEY_VALIDITY_PERIODS] = validityTime;
            if(saveNow)
            {
                SaveSubScriptionItemRecorder();
            }
        }

        //utcSeconds
        internal static void AddSubScriptionItemValidity(string itemId, JSONNode vailidityPeriod)
        {
            // The first period for an item needs an empty array before Add can append to it; the
            // recorder is saved after every append.
            if (subscriptionItemRecorder[itemId][KEY_VALIDITY_PERIODS] == null)
            {
                subscriptionItemRecorder[itemId][KEY_VALIDITY_PERIODS] = JSONNode.Parse("[]");
            }

            subscriptionItemRecorder[itemId][KEY_VALIDITY_PERIODS].Add(vailidityPeriod);
            SaveSubScriptionItemRecorder();
        }

        internal static void SetAllSubscriptionItem(JSONNode subScriptionItems)
        {
            // Replaces the whole recorder, dropping any item that subScriptionItems lacks.
            subscriptionItemRecorder = subScriptionItems;
            SaveSubScriptionItemRecorder();
        }

        internal static void DeleteAllSubScriptionItem()
        {
            subscriptionItemRecorder = JSONNode.Parse("{}");
            SaveSubScriptionItemRecorder();
        }

        public static void InitGTAWithItemInfo()
        {
            // Builds {"items": {itemId: count}} over every catalogue destination item and hands it
            // to AY_GTA.Init.
            JSONNode itemNode = JSONNode.Parse("{}");
            foreach(string itemId in allItemIds)
            {
                itemNode["items"][itemId].AsInt = GetItemCount(itemId);
            }

            AY_GTA.Init(itemNode);
        }

        public static void TransferItemData(string oldItemRecorder, params string[] itemIds)
        {
            // -1 marks a missing entry. A count is copied only when the old record has a value of
            // 0 or more and the current record has none. Example: old coins=50 and no current
            // coins gives 50; if the current record already has 10, it stays 10.
            int defaultCount = -1;
            foreach (string itemId in itemIds)
            {
                int oldCount = AY_Data.GetInt(oldItemRecorder, itemId, defaultCount);
                int curCount = AY_Data.GetInt(ITEM_RECORDER, itemId, defaultCount);
                if(oldCount != defaultCount && oldCount >= 0 && curCount == defaultCount)
                {
                    SetItemCount(itemId, oldCount, true);
                }
            }
        }

        public static int GetItemCount(string itemId)
        {
            // When the recorder has no entry, the count falls back to "appparams" key
            // iap_vd_<itemId>, then to 0. Example: no "hint" entry and iap_vd_hint=3 gives 3;
            // after the first SetItemCount the recorder value always wins.
            return AY_Data.GetInt(ITEM_RECORDER, itemId, AY_Data.GetInt("appparams", string.Format("iap_vd_{0}", itemId), 0));
        }

        /// <summary>
        /// Returns the amount a goods entry grants, not the player's count; unknown ids return def.
        /// </summary>
        public static int GetGoodCountByID(string goodsId, int def = 0)
        {
            if (goodsDic.ContainsKey(goodsId))
            {
                return goodsDic[goodsId].destCount;
            }

            return def;
        }

        public static string GetDestItemByID(string goodsId)
        {
            if (goodsDic.ContainsKey(goodsId))
            {
                    return goodsDic[goodsId].destItem;
            }
            return null;
        }

        public static void SetItemCount(string itemId, int count, bool saveNow = true)
        {
            AY_Data.SetInt(ITEM_RECORDER, itemId, count, saveNow);
        }

        /// <summary>
        /// The callback gets 1 for an unknown goods id. For IAP goods it gets the purchase result
        /// code. For exchange goods it gets 11 when the source count is too low and 0 after a
        /// successful swap. Only isIAP == 1 takes the purchase path; any other value is treated as
        /// an exchange.
        /// </summary>
        public static void BuyItem(string goodsId, Action<int> callback, string developerPayload = "")
        {
            AY_DebugForAY.Log("iap", "AY_ItemMgr BuyItem: goodsId " + goodsId);
            if (!goodsDic.ContainsKey(goodsId))
            {
                if (callback != null)
                {
                    callback(1);
                }
                return ;
            }

            Goods goods = goodsDic[goodsId];
            if (goods.isIAP == 1)
            {
                AY_IAPMgr.Purchase(goods.goodsId, (int ret) =>
                {
                    // Subscription goods grant no item count here, and a non-zero ret grants
                    // nothing; the callback still receives ret.
                    if (AY_IAPMgr.GetIapConstData(goods.goodsId, "iap_type") != "subscription" && ret == 0)
                    {
                        ReceiveItem(goods.destItem, goods.destCount, null, GET_ITEM_SOURCE_PURCHASE);
                    }

                    if (callback != null)
                    {
                        callback(ret);
                    }
                    return;
                }, developerPayload);
            }
            else
            {
                int itemCount = GetItemCount(goods.sourceItem);
                if (itemCount < goods.sourceCount)
                {
                    if (callback != null)
                    {
                        callback(11);
                    }
                }
                else
                {
                    // Consume runs before receive. With a sourceCount of 0 the shortfall check
                    // passes and ConsumeItem returns early, so the destination items are granted
                    // for free.
                    ConsumeItem(goods.sourceItem, goods.sourceCount, null);
                    ReceiveItem(goods.destItem, goods.destCount, null, GET_ITEM_SOURCE_EXCHANGE);
                    if (callback != null)
                    {
                        callback(0);
                    }
                }
            }
        }
        
        /// <summary>
        /// A count of 0 or less, or a count above what the player holds, reports false and leaves
        /// the count unchanged. Example: holding 5, consuming 3 stores 2 and reports true, while
        /// consuming 6 reports false and leaves 5.
        /// </summary>
        public static void ConsumeItem(string itemId, int count, Action<bool> callback, string levelStatus = "", string itemUseTag = "")
        {
            if (count <= 0)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            int itemCount = GetItemCount(itemId);
            if (itemCount < count)
            {
                if (callback != null)
                {
                    callback(false);
                }
            }
            else
            {
                SetItemCount(itemId, itemCount - count);
                AY_GTA.TrackeventItemUse(itemId, count, levelStatus, itemUseTag);
                if (callback != null)
                {
                    callback(true);
                }
            }
        }

        public static void ReceiveItem(string itemId, int count, Action<bool> callback, int source = GET_ITEM_SOURCE_GIVEN)
        {
            AY_DebugForAY.Log("iap", string.Format("AY_ItemMgr ReceiveItem itemId:{0} count{1}", itemId, count));
            if (count <= 0)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            // The count is saved before tracking and event dispatch, so listeners of
            // EVENT_RECEIVE_ITEM already read the new count through GetItemCount.
            SetItemCount(itemId, GetItemCount(itemId) + count);
            AY_GTA.TrackeventItemGot(itemId, count, source);

            JSONNode data = JSONNode.Parse("{}");
            data["item_id"] = itemId;
            data["item_count"].AsInt = count;
            data["item_source"].AsInt = source;
            
            AY_EventDispatcher.Instance.Dispatch(EVENT_RECEIVE_ITEM, data);
            if (callback != null)
            {
                callback(true);
            }
        }

        /// <summary>
        /// Returns true when the goods were handled. Entitled goods are granted only while their
        /// item count is 0 or less, so repeated restores do not stack them, yet the method still
        /// returns true. Consumable and non-IAP goods are granted on every call. Unknown ids and
        /// other IAP types return false.
        /// </summary>
        static internal bool ResoreItem(string goodsId)
        {
            AY_DebugForAY.Log("iap", "AY_ItemMgr ResoreItem: goodsId " + goodsId);
            if (!goodsDic.ContainsKey(goodsId))
            {
                return false;
            }

            Goods goods = goodsDic[goodsId];
            if (goods.isIAP > 0)
            {
                string iapType = AY_IAPMgr.GetIapType(goodsId);
                if (iapType == "entitled")
                {
                    if (GetItemCount(goods.destItem) <= 0)
                    {
                        ReceiveItem(goods.destItem, goods.destCount, null, GET_ITEM_SOURCE_RESTORE);
                    }

                    return true;
                }
                else if (iapType == "consumable")
                {
                    ReceiveItem(goods.destItem, goods.destCount, null, GET_ITEM_SOURCE_RESTORE);
                    return true;
                }

                return false;
            }
            else
            {
                ReceiveItem(goods.destItem, goods.destCount, null, GET_ITEM_SOURCE_RESTORE);
                return true;
            }
        }

        public static void Restore(Action<int> callback)
        {
            AY_IAPMgr.Restore(callback);
        }



        private static string GetItemDefaultKey(string itemId)
        {
            return string.Format("iap_vd_{0}", itemId);
        }

        /// <summary>
        /// Logs the readable form first, then writes the entire recorder as JSON text to its file,
        /// replacing the previous contents.
        /// </summary>
        private static void SaveSubScriptionItemRecorder()
        {
            UnityEngine.Debug.Log("SaveSubScriptionItemRecorder:\n" + AY_ItemMgr.GetSubScriptionItemValidityString());
            AY_File.WriteToFile(SUBSCRIPTION_ITEM_RECORDER_FILE, subscriptionItemRecorder.ToString());
        }
        /// <summary>
        /// Catalogue built once by the static constructor; BuyItem, ResoreItem and the lookups only
        /// read it.
        /// </summary>
        static Dictionary<string, Goods> goodsDic;

        /// <summary>
        /// One catalogue entry. isIAP holds is_iap as read; the counts are 0 when absent.
        /// </summary>
        private class Goods
        {
            public string goodsId;
            public int isIAP;
            public string sourceItem;
            public string destItem;
            public int sourceCount;
            public int destCount;

        }

        /// <summary>
        /// Destination item ids in order of first appearance in the catalogue; InitGTAWithItemInfo
        /// reports a count for each.
        /// </summary>
        private static List<string> allItemIds;
    }
}
