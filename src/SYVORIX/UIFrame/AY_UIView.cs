/*
 * Extends the base view with lifecycle hooks, button wiring, localized text and ad banner layout.
 * Each lifecycle override forwards a message to sibling components through SendMessage, but only
 * when OnInit found an IAY_ViewAttachment on the GameObject, so OnInit must run before the other
 * hooks can send anything. OnLoad fills tagged texts and, once per instance, binds actions from
 * BtnActions to child AY_Buttons by GameObject name, so subclasses must fill BtnActions before
 * base OnLoad runs. The Android back action comes from the same dictionary under the
 * btn_AndroidBack key.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;
using RalbeVex.Public;
using DG.Tweening;

namespace SYVORIX.UIFrame
{
    public class AY_UIView : AY_View
    {
        /// <summary>
        /// FitAdBanner passes this mode to the banner check when it predicts whether a banner will
        /// show for this view.
        /// </summary>
        public ADBannerMode mADBannerMode;

        protected const string SCREEN_FORWARD = "screenForward";
        protected const string SCREEN_BACK = "screenBack";
        protected const string DIALOG_OPEN = "dialogOpen";
        protected const string DIALOG_CLOSE = "dialogClose";
        protected const string HUD_OPEN = "hudOpen";
        protected const string HUD_CLOSE = "hudClose";
        protected const string SUB_VIEW_OPEN = "subViewOpen";
        protected const string SUB_VIEW_CLOSE = "subViewClose";

        /// <summary>
        /// Keys are button GameObject names; InitButton reads this only once, so entries added
        /// after the first OnLoad are never bound to buttons.
        /// </summary>
        protected Dictionary<string, System.Action> BtnActions = new Dictionary<string, System.Action>();   //动态按钮注册字典
        /// <summary>
        /// Set in OnInit; until then it is false and none of the hooks below send messages.
        /// </summary>
        private bool hasAttachment = false;  // 是否挂载逻辑组件
        /// <summary>
        /// Time.time of the last accepted back press, used for a 0.3 second debounce; because it
        /// starts at 0, presses in the first 0.3 seconds of play are ignored.
        /// </summary>
        private float lastAndroidBackTime = 0f;

        [SerializeField]
        private bool m_PlayAndroidBackAudio = true;  //安卓物理键返回触发按钮时，是否播放其音效；默认播放

        protected AY_Button[] AllButtons;   // 动态获取按钮，方便不同界面的按钮共存，减懒动态克隆的麻烦
        /// <summary>
        /// Set in InitButton from the btn_AndroidBack entry; if there is no such entry it stays
        /// null and OnAndroidBack does nothing.
        /// </summary>
        private Action btnAndroidBack;     // 安卓物理Back键对应的按钮事件
        private bool initButton = false;    // 按钮初始化检测       

        #region About Ad-Banner

        public ADBannerMode GetAdBannerMode()
        {
            return mADBannerMode;
        }

        #endregion

        #region Override New Life Cycle Methods
        public override void OnInit()
        {
            base.OnInit();

            // The attachment is looked up only here, so one added after OnInit does not receive
            // any view messages.
            hasAttachment = GetComponent<IAY_ViewAttachment>() != null;
            if (hasAttachment)
            {
                SendMessage("OnViewInit", SendMessageOptions.DontRequireReceiver);
            }
        }

        public override void OnLoad(object args)
        {
            base.OnLoad(args);

            // Texts are localized again on every load, but InitButtonEntrance binds buttons only
            // on the first call.
            InitSimText();
            InitButtonEntrance();

            if (hasAttachment)
            {
                // Null args become a boxed 0, so attachments always receive a non-null value with
                // OnViewLoad.
                object obj = (args != null) ? args : 0;
                SendMessage("OnViewLoad", obj, SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnEnterBegin()
        {
            if (hasAttachment)
            {
                SendMessage("OnViewEnterBegin", SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnEnterEnd()
        {
            if (hasAttachment)
            {
                SendMessage("OnViewEnterEnd", SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnExitBegin()
        {
            if (hasAttachment)
            {
                SendMessage("OnViewExitBegin", SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnExitEnd()
        {
            if (hasAttachment)
            {
                SendMessage("OnViewExitEnd", SendMessageOptions.DontRequireReceiver);
            }
        }

        public override void OnUnload()
        {
            base.OnUnload();

            if (hasAttachment)
            {
                SendMessage("OnViewUnload", SendMessageOptions.DontRequireReceiver);
            }
        }

        public override void OnUninit()
        {
            base.OnUninit();

            if (hasAttachment)
            {
                SendMessage("OnViewUninit", SendMessageOptions.DontRequireReceiver);
            }
        }

        #endregion

        #region Public Methods
        //安卓返回键处理
        void OnAndroidBack()
        {
            // A press counts only when the view is interactable, a back action exists and more
            // than 0.3 s have passed since the last accepted press; presses at Time.time 5.0, 5.2
            // and 5.4 run the action at 5.0 and 5.4 only, because 0.2 is not over 0.3.
            if (interactable && btnAndroidBack != null && (Time.time - lastAndroidBackTime > 0.3f)) {
                AY_GTA.TrackeventSetEventFrom("btn_AndroidBack", viewName);
                if(m_PlayAndroidBackAudio)
                    AY_AudioMgr.PlaySound("OnButtonClick");
                btnAndroidBack();
                lastAndroidBackTime = Time.time;
            }
        }
        #endregion

        #region Private Methods
        //动态绑定按钮
        protected void InitButtonEntrance()
        {
            // 按钮绑定只初始化一次
            if (initButton == false)
            {
                // Without this guard each OnLoad would add the handlers again with +=, and one
                // click would then run its action once per load.
                initButton = true;
                InitButton();
            }
        }

        //子类初始化按钮之前调用
        protected virtual void InitButton()
        {
            // Inactive children are included; a button whose name has no key stays unbound, and
            // several buttons that share a name all get the same action.
            AllButtons = GetComponentsInChildren<AY_Button>(true);
            for (int i = 0, l = AllButtons.Length; i < l; ++i)
            {
                if (BtnActions.ContainsKey(AllButtons[i].name))
                {
                    AllButtons[i].OnBtnClick += BtnActions[AllButtons[i].name];
                }
            }

            // The back action needs no matching button; only the dictionary entry is read.
            if (BtnActions.ContainsKey("btn_AndroidBack"))
            {
                btnAndroidBack = BtnActions["btn_AndroidBack"];
            }
        }

        //初始化本界面中包含的文本
        //文本需要靠name字段对应
        public void InitSimText()
        {
            var texts = transform.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                // Only Text components tagged simText are changed, and each one's GameObject name
                // is used as the localization key.
                if (texts[i].tag == "simText")
                {
                    texts[i].text = AY_Localization.GetText(texts[i].name);
                }
            }
        }

        #region 界面切换动画相关

        /// <summary>
        /// Same as the overload below with tag 0. Without an AY_ViewSettings instance it returns
        /// null unless defaultEffect is given, and then a table that holds only name =
        /// defaultEffect.
        /// </summary>
        protected virtual Hashtable GetEffectParam(string to, string from = null, string defaultEffect = null)
        {
            Hashtable param = null;
            if (AY_ViewSettings.instance == null)
            {
                if (!string.IsNullOrEmpty(defaultEffect))
                {
                    param = new Hashtable();
                    param["name"] = defaultEffect;
                }
            }
            else
            {
                param = AY_ViewSettings.instance.GetEffectParam(to, from, 0, defaultEffect);
            }

            return param;
        }

        /// <summary>
        /// Passes tag on to AY_ViewSettings; when there is no instance it falls back in the same
        /// way as the overload above.
        /// </summary>
        protected virtual Hashtable GetEffectParam(string to, string from = null, int tag = 0, string defaultEffect = null)
        {
            Hashtable param = null;
            if (AY_ViewSettings.instance == null)
            {
                if (!string.IsNullOrEmpty(defaultEffect))
                {
                    param = new Hashtable();
                    param["name"] = defaultEffect;
                }
            }
            else
            {
                param = AY_ViewSettings.instance.GetEffectParam(to, from, tag, defaultEffect);
            }

            return param;
        }

        #endregion

        public virtual void FitAdBanner(bool forAlreadyShow = false)
        {
            // When true, the offset follows the banner's current state; otherwise it is predicted
            // from this view's mode, with the canvas root height as the height limit and "default"
            // as the last argument.
            if (forAlreadyShow)
            {
                // forAlreadyShow参数为真时，按Banner当前是否已显示来适配底部偏移
                if (AY_AdsUtils.IsADBannerAlreadyShow())
                {
                    // The bottom offset equals the banner height so content sits above the banner;
                    // an offset of 0 lets the view reach the bottom edge.
                    AY_ViewUtil.TransformSetBottomOffset(rectTransform, AY_AdsUtils.GetADBannerHeight());
                }
                else
                {
                    AY_ViewUtil.TransformSetBottomOffset(rectTransform, 0);
                }
            }
            else
            {
                if(AY_AdsUtils.IsADBannerWillShow(mADBannerMode, GetAdBannerMaxHeight(), "default")) {
                    AY_ViewUtil.TransformSetBottomOffset(rectTransform, AY_AdsUtils.GetADBannerHeight());
                }
                else
                {
                    AY_ViewUtil.TransformSetBottomOffset(rectTransform, 0);
                }
            }
        }

        public virtual float GetAdBannerMaxHeight()
        {
            // The full height of the canvas root's RectTransform is the default limit used by
            // FitAdBanner; subclasses can return a smaller limit.
            return AY_Utils.GetCanvasRoot().GetComponent<RectTransform>().rect.height;
        }

        public virtual AY_AdBannerBGStyle GetAdBannerBGStyle()
        {
            // Both style getters use app-wide defaults unless a subclass overrides them.
            return AY_BaseGameApp.GetAdBannerBGStyle();
        }

        public virtual AY_AdBannerButtonStyle GetAdBannerButtonStyle()
        {
            return AY_BaseGameApp.GetAdBannerButtonStyle();
        }
        #endregion
    }
}
