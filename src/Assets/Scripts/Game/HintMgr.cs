/*
 * Keeps the hint count in the item manager under the id "hint" and broadcasts changes through
 * static UnityEvents. Init subscribes OnReceiveItem to item-receive events. BuyHint buys through
 * the item manager, reports a result code and remembers the goods id on failure so TryBuyAgain can
 * retry it. IncreaseHint and DecreaseHint change the stored count and fire the matching event, and
 * a reward whose popup is deferred waits in a static field until ShowWinMainHintMessage shows it.
 */
using UnityEngine.UI;
using SimpleJSON;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SYVORIX.UIFrame;
using RalbeVex.Public;
using UnityEngine;
using UnityEngine.Events;

// 提示工具类
public class HintMgr
{
    public class HintIncreaseEvent : UnityEvent<int> { }
    public class HintDecreaseEvent : UnityEvent<int> { }
    /// <summary>
    /// Arguments are a result code (0 on success, 2 for purchase codes 2, 4 or 5, 1 for anything
    /// else) and a goods count, which is 0 on failure.
    /// </summary>
    public class BuyResultEvent : UnityEvent<int, int> { }

    public static HintIncreaseEvent onHintIncrease = new HintIncreaseEvent();   // 提示增加事件
    public static HintDecreaseEvent onHintDecrease = new HintDecreaseEvent();   // 提示减少事件
    public static BuyResultEvent onBuyResult = new BuyResultEvent();   // 购买提示表现事件

    public static string BuyFailedGoodsId
    {
        get
        {
            return buyFailedGoodsId;
        }
    }
    private static string buyFailedGoodsId;

    // 初始化
    public static void Init()
    {
        // Until this runs, the purchase and restore popups from OnReceiveItem are not shown.
        AY_EventDispatcher.Instance.AddListener("event_receive_item", OnReceiveItem);
    }

    private static string GetHintMsg(int count)
    {
        string msg = null;
        if (count <= 1)
        {
            msg = string.Format(AY_Localization.GetText("PlusHintsPop_Single"), count);
        }
        else
        {
            msg = string.Format(AY_Localization.GetText("PlusHintsPop_Plural"), count);
        }
        return msg;
    }

    /// <summary>
    /// 获得提示
    /// </summary>
    /// <param name="evt"></param>
    private static void OnReceiveItem(AY_Event evt)
    {
        JSONNode json = evt.data as JSONNode;
        if (json["item_id"].Value == "hint")
        {
            int source = json["item_source"].AsInt;
            if (source == AY_ItemMgr.GET_ITEM_SOURCE_PURCHASE || source == AY_ItemMgr.GET_ITEM_SOURCE_RESTORE)
            {
                AY_ViewManager.ShowMessage("Hint", GetHintMsg(json["item_count"].AsInt));
                // Only restores raise onHintIncrease here; a purchase made through BuyHint raises
                // it from its own callback instead.
                if (source == AY_ItemMgr.GET_ITEM_SOURCE_RESTORE)
                {
                    onHintIncrease.Invoke(json["item_count"].AsInt);
                }
            }
        }
    }

    public static void BuyHint(string goodsId)
    {
        AY_ItemMgr.BuyItem(goodsId, (ret) =>
        {
            if (ret == 0)
            {
                // The event carries the configured count of goodsId, not the new hint total.
                int cnt = AY_ItemMgr.GetGoodCountByID(goodsId);
                onHintIncrease.Invoke(cnt);
                buyFailedGoodsId = null;
                onBuyResult.Invoke(0, cnt);
            }
            else if (ret == 2 || ret == 4 || ret == 5)
            {
                buyFailedGoodsId = goodsId;
                onBuyResult.Invoke(2, 0);
            }
            else
            {
                buyFailedGoodsId = goodsId;
                onBuyResult.Invoke(1, 0);
            }
        }, string.Empty);
    }

    public static void TryBuyAgain(string id)
    {
        // A remembered failed id wins over the argument; only a successful purchase clears it.
        if (!string.IsNullOrEmpty(buyFailedGoodsId))
        {
            BuyHint(buyFailedGoodsId);
        }
        else if (!string.IsNullOrEmpty(id))
        {
            BuyHint(id);
        }
    }

    // 增加提示
    public static void IncreaseHint(int count, int source, string alertArgs = null, float alertDelay = 0.017f)
    {
        if (count <= 0)
        {
            return;
        }
        if (count > 0)
        {
            AY_ItemMgr.ReceiveItem("hint", count, null, source);
        }
        onHintIncrease.Invoke(count);
        // A delay of 1e9 or more defers the popup: the count is stored in reward, replacing any
        // earlier deferred value, for ShowWinMainHintMessage. Below that, a popup appears only
        // when alertArgs is non-empty, and its text is not used.
        if (alertDelay < 1e+09f)
        {
            if (!string.IsNullOrEmpty(alertArgs))
            {
                alertDelay = Mathf.Max(0.017f, alertDelay);
                GameUtils.WaitForSecondsDo(alertDelay, () =>
                {
                    AY_ViewManager.ShowMessage("Hint", GetHintMsg(count));
                });
            }
        }
        else
        {
            reward = count;
        }
    }

    static int reward = 0;

    public static void ShowWinMainHintMessage(float alertDelay = 0.017f)
    {
        if (reward > 0)
        {
            // reward is read when the callback runs, so an IncreaseHint in between changes the
            // number shown; it is reset to 0 afterwards.
            GameUtils.WaitForSecondsDo(alertDelay, () =>
            {
                AY_ViewManager.ShowMessage("Hint", GetHintMsg(reward));
                reward = 0;
            });
        }
    }

    // 消耗提示
    public static void DecreaseHint(int count)
    {
        if (count < 0)
        {
            return;
        }
        // A count of zero consumes nothing but still raises onHintDecrease with 0.
        if (count > 0)
        {
            AY_ItemMgr.ConsumeItem("hint", count, null, string.Empty, string.Empty);
        }
        onHintDecrease.Invoke(count);
    }

    // 获取提示计数
    public static int hintCount
    {
        get
        {
            return AY_ItemMgr.GetItemCount("hint");
        }
    }
}
