/*
 * Offers hint rewards for sharing on Facebook or Twitter, plus a route to the shop. OnInit shows
 * each share button only while the player's "apprecorder" flag for that platform is unset. OnLoad
 * fills the reward texts from the "sa_gift_hint" app parameter. Each share handler waits one
 * frame, locks input for setBtnDelay seconds and calls ShareHelper.Share. On success, after the
 * same delay, the button is swapped for its mask and, if the share carried a reward, the hints are
 * granted.
 */
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.UI;

public class MoreHintDialog : AY_DialogView
{

    public GameObject FBShareMask;
    public GameObject FBSharebtn;

    public GameObject TwitterShareMask;
    public GameObject TwitterSharebtn;

    [SerializeField] Text m_Share_FB_Gift;
    [SerializeField] Text m_Share_TW_Gift;
    [SerializeField] Text m_Info;

    public override void OnInit()
    {
        base.OnInit();
        AY_ViewUtil.TransformFullParent(rectTransform);
        // Both buttons start hidden behind their masks. The Update calls below then reveal only
        // the platforms not yet shared.
        SetTWShareBtnEnable(false);
        SetFBShareBtnEnable(false);
        UpdateFBShareBtn();
        UpdateTWShareBtn();
    }

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        UpdateView();
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_ShareF", BtnShareF);
        BtnActions.Add("btn_ShareT", BtnShareT);
        BtnActions.Add("btn_Shop", BtnShop);
        base.InitButton();
    }

    void BtnShop()
    {
        AY_ViewManager.main.CloseCurrDialog(AY_EffectType.None);
        AY_ViewManager.main.PopupDialogByDef("ShopDialog");
    }

    /// <summary>
    /// Seconds used both as the input lock length and as the wait before the button swap and the
    /// reward. This keeps input blocked until those delayed steps have run.
    /// </summary>
    static float setBtnDelay = 1f;
    public void BtnShareT()
    {
        GameUtils.WaitForFramesDo(1, () =>
        {
            AY_ViewManager.main.SetDisable(setBtnDelay);
            ShareHelper.Share(ShareHelper.Platform.Twitter, true, (success,hasReward) =>
            {
                if (success == true)
                {
                    // Locks input again on success, so it stays blocked while the delayed swap and
                    // reward are pending.
                    AY_ViewManager.main.SetDisable(setBtnDelay);
                    GameUtils.WaitForSecondsDo(setBtnDelay, () => { SetTWShareBtnEnable(false); });
                    if (hasReward)
                    {
                        GameUtils.WaitForSecondsDo(setBtnDelay, () =>
                        {
                            // Reads the reward size at grant time, falling back to the default
                            // from ParamsUtils.
                            int giftHint = AY_Data.GetInt("appparams", "sa_gift_hint", ParamsUtils.GetDefault<int>("sa_gift_hint"));
                            // The third argument is the count with "_0" appended; for example, 3
                            // becomes "3_0".
                            HintMgr.IncreaseHint(giftHint, 114, giftHint + "_0" , 0.017f);
                        });
                    }
                }
                else
                    AY_ViewManager.main.SetEnable();
            });
        });
    }

    public void BtnShareF()
    {
        GameUtils.WaitForFramesDo(1, () =>
        {
            AY_ViewManager.main.SetDisable(setBtnDelay);
            ShareHelper.Share(ShareHelper.Platform.Facebook, true, (success, hasReward) =>
            {
                // Same flow as the Twitter share, but the reward is recorded under the Facebook
                // share source constant.
                if (success == true)
                {
                    AY_ViewManager.main.SetDisable(setBtnDelay);
                    GameUtils.WaitForSecondsDo(setBtnDelay, () => { SetFBShareBtnEnable(false); });
                    if (hasReward)
                    {
                        GameUtils.WaitForSecondsDo(setBtnDelay, () =>
                        {
                            int giftHint = AY_Data.GetInt("appparams", "sa_gift_hint", ParamsUtils.GetDefault<int>("sa_gift_hint"));
                            HintMgr.IncreaseHint(giftHint, AY_ItemMgr.GET_ITEM_SOURCE_FB_SHARE, giftHint + "_0" , 0.017f);
                        });
                    }
                }
                else
                    viewManager.SetEnable();
            });
        });

    }

    /// <summary>
    /// The mask and the button are mutually exclusive: true shows the button and hides the mask.
    /// </summary>
    void SetTWShareBtnEnable(bool enabled)
    {
        TwitterShareMask.SetActive(!enabled);
        TwitterSharebtn.SetActive(enabled);
    }

    void SetFBShareBtnEnable(bool enabled)
    {
        FBShareMask.SetActive(!enabled);
        FBSharebtn.SetActive(enabled);
    }

    void UpdateTWShareBtn()
    {
        bool shared = GameApp.player.GetMeData<bool>("apprecorder", "TwitterShare", false);
        SetTWShareBtnEnable(!shared);
    }

    void UpdateFBShareBtn()
    {
        bool shared = GameApp.player.GetMeData<bool>("apprecorder", "FBShare", false);
        SetFBShareBtnEnable(!shared);
    }

    void UpdateView()
    {
        int giftNum = AY_Data.GetInt("appparams", "sa_gift_hint", ParamsUtils.GetDefault<int>("sa_gift_hint"));
        // Picks the singular text for a reward of 0 or 1 and the plural text above that. For
        // example, 2 selects "MoreHints3_Plural".
        if (giftNum <= 1)
        {
            m_Share_FB_Gift.text = string.Format(AY_Localization.GetText("MoreHints3_Single"), giftNum);
            m_Share_TW_Gift.text = string.Format(AY_Localization.GetText("MoreHints3_Single"), giftNum);
        }
        else
        {
            m_Share_FB_Gift.text = string.Format(AY_Localization.GetText("MoreHints3_Plural"), giftNum);
            m_Share_TW_Gift.text = string.Format(AY_Localization.GetText("MoreHints3_Plural"), giftNum);
        }
        // Shows the combined reward for both shares; for example, 3 hints per share gives 6.
        m_Info.text = string.Format(AY_Localization.GetText("MoreHints1"), giftNum + giftNum);
    }
}
