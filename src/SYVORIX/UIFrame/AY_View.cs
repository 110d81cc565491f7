/*
 * Base MonoBehaviour for UI views: it creates its own RectTransform and CanvasGroup on demand,
 * tracks whether it is interactable, and keeps a stack of child views inside a SubViewContainer.
 * OnInit and OnLoad only set flags; Update turns these into onInitUpdated and onLoadUpdated events
 * on a later frame, and AddView uses the load event to start a child's entry transition after the
 * child has loaded. AddView loads a prefab from Resources and runs OnInit, hides the child, then
 * runs OnLoad. CloseView runs the exit transition, removes the child from the stack and can pass
 * it to DestroyView, which calls OnUnload and then OnUninit before destroying it.
 */
using RalbeVex.Public;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SYVORIX.UIFrame
{
    public class AY_View : MonoBehaviour
    {
        #region public methods

        public virtual void OnUninit()
        {
        }

        public virtual void OnInit()
        {
            // Reading canvasGroup here adds a CanvasGroup if none exists, so every initialised
            // view has one.
            canvasGroup.ignoreParentGroups = ignoreParentInteractable;
            // The next Update reads this flag, raises onInitUpdated and clears it.
            onInitInvoked = true;
        }

        public virtual void OnLoad(object args)
        {
            onLoadInvoked = true;
        }

        public virtual void OnUnload()
        {
            // Stops the auto-enable timer and every WaitFor...Do callback started on this view, so
            // none of them fire after unload.
            StopAllCoroutines();

            // Asks the manager to drop any listeners it keeps for this view.
            viewManager.RemoveListenerOfObject(this);
        }

        protected virtual void Update()
        {
            // Both flags start true, so the first Update after the component is enabled raises
            // both events even if OnInit or OnLoad were never called; within a frame the init
            // event always comes before the load event.
            if (onInitInvoked)
            {
                onInitUpdated.Invoke(this);
                onInitInvoked = false;
            }

            if (onLoadInvoked)
            {
                // AddView's entry listener runs here, one frame after OnLoad at the earliest.
                onLoadUpdated.Invoke(this);
                onLoadInvoked = false;
            }
        }

        private IEnumerator ToWaitForFramesDo(int frameCount, Action callback) {
            // The decrement happens after the test: with frameCount 5 the loop yields five times,
            // and with 0 or less the callback runs on the first step, which StartCoroutine
            // executes at once.
            while(frameCount-- > 0)
                yield return null;
            callback();
        }

        protected void WaitForFramesDo(int frameCount = 1, Action callback = null) {
            // The coroutine belongs to this view, so OnUnload or deactivating this GameObject
            // cancels the callback.
            StartCoroutine(ToWaitForFramesDo(frameCount, callback));
        }

        private IEnumerator ToWaitForSecondsDo(float seconds, Action callback) {
            // WaitForSeconds counts scaled time, so with Time.timeScale at 0 the callback waits
            // until time moves again.
            yield return new WaitForSeconds(seconds);
            callback();
        }

        protected void WaitForSecondsDo(float seconds = 1, Action callback = null) {
            StartCoroutine(ToWaitForSecondsDo(seconds, callback));
        }

        #endregion

        #region properties

        public AY_ViewManager viewManager
        {
            get
            {
                return _viewManager;
            }
        }

        public void SetViewManager(AY_ViewManager mgr)
        {
            _viewManager = mgr;
        }
        
        public string viewName
        {
            get
            {
                return _viewName;
            }
        }

        public void SetViewName(string value)
        {
            _viewName = value;
        }
        #endregion


        #region members
        /// <summary>
        /// OnInit copies this to CanvasGroup.ignoreParentGroups; change it later through
        /// SetIgnoreParentInteractable so that the group follows.
        /// </summary>
        public bool ignoreParentInteractable;

        #region properties
        private AY_ViewManager _viewManager;
        private string _viewName;
        #endregion

        /// <summary>
        /// A closed generic event type whose listeners receive the view that raised it.
        /// </summary>
        public class ViewUpdatedEvent : UnityEvent<AY_View>
        {
        }

        /// <summary>
        /// Runtime-only events that are never serialized, so every instance starts with no
        /// listeners.
        /// </summary>
        [NonSerialized]
        public ViewUpdatedEvent onInitUpdated = new ViewUpdatedEvent();

        [NonSerialized]
        public ViewUpdatedEvent onLoadUpdated = new ViewUpdatedEvent();
        #endregion
        /// <summary>
        /// OnInit and OnLoad set these flags, and Update clears each one after raising its event.
        /// </summary>
        protected bool onInitInvoked = true;
        protected bool onLoadInvoked = true;
        private RectTransform _rectTransform;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Handle of the pending AutoEnable timer; SetDisable replaces it and SetEnable stops it.
        /// </summary>
        private Coroutine _autoEnableCoroutine;

        public RectTransform rectTransform
        {
            get
            {
                // Added on first access if missing, so the property returns a RectTransform as
                // long as the GameObject exists.
                if (_rectTransform == null)
                {
                    _rectTransform = gameObject.GetComponent<RectTransform>();
                    if (_rectTransform == null)
                    {
                        _rectTransform = gameObject.AddComponent<RectTransform>();
                    }
                }
                return _rectTransform;
            }
        }

        public CanvasGroup canvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.GetComponent<CanvasGroup>();
                    if (_canvasGroup == null)
                    {
                        _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }

                    // A group that is found or added here takes the current _interactable at once,
                    // so a view disabled before the group existed does not become clickable.
                    _canvasGroup.interactable = interactable;
                    _canvasGroup.blocksRaycasts = interactable;
                }

                return _canvasGroup;
            }
        }

        public void SetIgnoreParentInteractable(bool value)
        {
            ignoreParentInteractable = value;
            canvasGroup.ignoreParentGroups = ignoreParentInteractable;
        }

        public float alpha
        {
            get { return canvasGroup.alpha; } set { canvasGroup.alpha = value; }
        }

        /// <summary>
        /// Started only by SetDisable with a positive delay.
        /// </summary>
        IEnumerator AutoEnable(float delay)
        {
            yield return new WaitForSeconds(delay);
            SetEnable();
        }

        public void SetEnable()
        {
            interactable = true;

            // Cancels any pending auto-enable, since the view is already enabled.
            if (_autoEnableCoroutine != null)
            {
                StopCoroutine(_autoEnableCoroutine);
            }
        }

        public void SetDisable()
        {
            SetDisable(0f);
        }

        public void SetDisable(float autoEnableDelay)
        {
            interactable = false;

            // Only one timer runs at a time: SetDisable(2) followed by SetDisable(0.5) re-enables
            // after 0.5 s, and SetDisable() with no delay keeps the view disabled until SetEnable
            // is called.
            if (_autoEnableCoroutine != null)
            {
                StopCoroutine(_autoEnableCoroutine);
            }

            if (autoEnableDelay > 0)
            {
                _autoEnableCoroutine = StartCoroutine(AutoEnable(autoEnableDelay));
            }
        }

        public virtual bool interactable
        {
            get
            {
                return _interactable;
            }
            set
            {
                // blocksRaycasts follows interactable, so a disabled view also stops catching
                // raycasts.
                _interactable = value;

                canvasGroup.interactable = value;
                canvasGroup.blocksRaycasts = value;
            }
        }

        protected bool _interactable = true;
        /// <summary>
        /// Walks from this object up through its parents and reads every CanvasGroup at each level.
        /// A group with interactable false makes the result false, and a group with
        /// ignoreParentGroups marks a root; either one stops the walk after that level. For
        /// example, if this object's own group has ignoreParentGroups set, only this level is
        /// checked and no parent can block it.
        /// </summary>
        private void OnCanvasGroupChanged()
        {
            // Figure out if parent groups allow interaction
            bool groupAllowInteraction = true;
            Transform t = transform;
            while (t != null)
            {
                // GetComponents fills the reused cache list, so no new list is allocated for each
                // level.
                t.GetComponents(m_CanvasGroupCache);
                bool shouldBreak = false;
                for (var i = 0; i < m_CanvasGroupCache.Count; i++)
                {
                    // if the parent group does't allow interaction
                    // we need to break
                    if (!m_CanvasGroupCache[i].interactable)
                    {
                        groupAllowInteraction = false;
                        shouldBreak = true;
                    }
                    // if this is a 'root' canvas group we also need to break
                    if (m_CanvasGroupCache[i].ignoreParentGroups)
                        shouldBreak = true;
                }
                if (shouldBreak)
                    break;

                t = t.parent;
            }

            if (groupAllowInteraction != m_GroupsAllowInteraction)
            {
                m_GroupsAllowInteraction = groupAllowInteraction;
            }
        }

        private bool m_GroupsAllowInteraction = true;
        readonly List<CanvasGroup> m_CanvasGroupCache = new List<CanvasGroup>();

        /// <summary>
        /// True only when both the parent-group result from OnCanvasGroupChanged and this view's
        /// own flag allow interaction.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return m_GroupsAllowInteraction && interactable;
        }

        private RectTransform _subViewContainer;
        /// <summary>
        /// Looks only for a direct child named SubViewContainer and creates one if it is missing;
        /// the result is cached for later calls.
        /// </summary>
        private RectTransform GetSubViewContainer()
        {
            if (_subViewContainer == null)
            {
                _subViewContainer = transform.Find("SubViewContainer") as RectTransform;
                if (_subViewContainer == null)
                {
                    GameObject go = new GameObject("SubViewContainer");
                    _subViewContainer = go.AddComponent<RectTransform>();
                    // SetParent keeps the world transform by default, so the local scale is reset
                    // to one right after.
                    _subViewContainer.SetParent(transform);
                    _subViewContainer.localScale = Vector3.one;

                    AY_ViewUtil.TransformFullParent(_subViewContainer);
                }
            }

            return _subViewContainer;
        }

        /// <summary>
        /// Used as a stack: AddView appends, GetTopSubView reads the last entry, and CloseView
        /// removes a view when its exit completes.
        /// </summary>
        private List<AY_View> subViewList = new List<AY_View>();

        public AY_View GetTopSubView()
        {
            if (subViewList.Count <= 0)
            {
                return null;
            }

            return subViewList[subViewList.Count - 1];
        }

        #region 生成子View相关

        /// <summary>
        /// Resources path templates in which {0} becomes the view name, e.g. Dialog "Settings"
        /// gives "Prefabs/Dialogs/Settings"; subclasses can override each one.
        /// </summary>
        protected virtual string screenFormat
        {
            get { return "Prefabs/Screens/{0}"; }
        }

        protected virtual string dlgFormat
        {
            get { return "Prefabs/Dialogs/{0}"; }
        }

        protected virtual string hudFormat
        {
            get { return "Prefabs/Huds/{0}"; }
        }

        protected virtual string loadingFormat
        {
            get { return "Prefabs/Loadings/{0}"; }
        }

        protected virtual string msgFormat
        {
            get { return "Prefabs/Messages/{0}"; }
        }

        protected string GetViewSource(AY_ViewType viewType, string viewName)
        {
            if (viewType == AY_ViewType.Screen)
            {
                return string.Format(screenFormat, viewName);
            }
            else if (viewType == AY_ViewType.Dialog)
            {
                return string.Format(dlgFormat, viewName);
            }
            else if (viewType == AY_ViewType.Hud)
            {
                return string.Format(hudFormat, viewName);
            }
            else if (viewType == AY_ViewType.Loading)
            {
                return string.Format(loadingFormat, viewName);
            }
            else if (viewType == AY_ViewType.Message)
            {
                return string.Format(msgFormat, viewName);
            }
            else
            {
                // Any other view type gives a null path, which GenerateView passes on to
                // Resources.Load.
                return null;
            }
        }

        protected AY_ViewType GetViewType(AY_View view)
        {
            // Checks run in order and the first match wins; no branch returns Loading.
            if (view is AY_ScreenView)
            {
                return AY_ViewType.Screen;
            }
            else if (view is AY_DialogView)
            {
                return AY_ViewType.Dialog;
            }
            else if (view is AY_HudView)
            {
                return AY_ViewType.Hud;
            }
            else if (view is IAY_MessageView)
            {
                return AY_ViewType.Message;
            }
            else
            {
                return AY_ViewType.None;
            }
        }

        protected AY_View GenerateView(GameObject parent, AY_ViewType viewType, string viewName)
        {
            string source = this.GetViewSource(viewType, viewName);
            GameObject template = Resources.Load(source) as GameObject;
            AY_View view = null;

            if (template)
            {
                GameObject gObject = Instantiate(template);
                view = gObject.GetComponent<AY_View>();
                // If the prefab has no AY_View component, null is returned and the instance is
                // neither parented nor named.
                if (view != null)
                {
                    view.gameObject.transform.SetParent(parent.transform);
                    // The scale is reset because SetParent kept the instance's world scale.
                    view.rectTransform.localScale = UnityEngine.Vector3.one;
                    view.SetViewName(viewName);
                }
            }
            else
            {
                // A missing prefab throws; the doubled braces print literal braces around the
                // source path.
                throw new Exception(string.Format("[{0}]无法找到所指定的prefab{{{1}}}",
                    GetType(), source));
            }

            return view;
        }

        public AY_View AddView(AY_ViewType viewType, string viewName,
            Hashtable effectArgs = null, object args = null)
        {
            // Get Containter
            RectTransform container = GetSubViewContainer();
            AY_View subView = GenerateView(container.gameObject, viewType, viewName);

            // The child shares this view's manager and is initialised at once; alpha 0 and
            // interactable false keep it hidden and unclickable until its entry finishes.
            subView.SetViewManager(viewManager);
            subView.OnInit();
            subView.alpha = 0;
            subView.interactable = false;

            // The child joins the stack before any effect runs, so GetTopSubView returns it
            // immediately.
            subViewList.Add(subView);

            // Runs when the entry effect ends, or at once on the immediate path, and is the only
            // place the child becomes interactable.
            Action<object> OnEffectComplete = (object data) =>
            {
                (subView as AY_UIView).OnEnterEnd();
                subView.interactable = true;
            };
            if(effectArgs == null) {
                effectArgs = AY_Tween.Hash("effect", AY_EffectType.None);
            }
            if(effectArgs.Contains("name")) {
                // A name key replaces the whole table with the predefined effect, so other keys
                // passed with it are dropped.
                effectArgs = AY_ViewManager.main.GetPredefineEffect(effectArgs["name"].ToString());
            }
            // && binds tighter than ||, so the animated path is taken when enteranim or exitanim
            // is present, or when effect is neither "None" nor contains "Slide". Effect None or
            // any Slide variant without anim keys takes the immediate path.
            if(effectArgs.ContainsKey("enteranim") || effectArgs.ContainsKey("exitanim") ||  effectArgs["effect"].ToString() != "None" && !effectArgs["effect"].ToString().Contains("Slide")) {
                // 这里也可以直接使用subView.onLoadUpdated.AddListener(.....)，但鉴于网上流传AddListener不管重复Add会重复添加的说法，弄了如下的方式避免出现问题
                UnityAction<AY_View> OnLoadUpdated = null;
                OnLoadUpdated = (v) => {
                    // The listener removes itself first, so it runs only once even if
                    // onLoadUpdated fires again on later loads.
                    subView.onLoadUpdated.RemoveListener(OnLoadUpdated);
                    (subView as AY_UIView).OnEnterBegin();
                    // The five-frame wait runs on this parent view's coroutines, so unloading the
                    // parent cancels the reveal and the child stays at alpha 0.
                    WaitForFramesDo(5, () => {
                        subView.alpha = 1;
                        if(effectArgs.ContainsKey("enteranim") || effectArgs.ContainsKey("exitanim"))
                        {
                            AY_TransitionEffect.TransitWithViewAnim(gameObject, subView.gameObject, true, effectArgs, OnEffectComplete);
                        }
                        else
                        {
                            AY_TransitionEffect.Transit(gameObject, subView.gameObject, (int)AY_EffectFlags.Start, effectArgs, OnEffectComplete);
                        }
                    });
                };

                subView.onLoadUpdated.AddListener(OnLoadUpdated);
            } else {
                // On the immediate path the enter hooks and OnEffectComplete all run here, before
                // OnLoad below, so the child is visible and interactable before it has loaded.
                subView.alpha = 1;
                (subView as AY_UIView).OnEnterBegin();
                OnEffectComplete(null);
            }
            
            // OnLoad sets onLoadInvoked, so the listener added above fires on the child's next
            // Update.
            subView.OnLoad(args);

            return subView;
        }

        public void CloseView(AY_View view, bool destroyView = true, Hashtable effectArgs = null)
        {
            // Input is cut first so the view cannot be clicked during its exit.
            view.interactable = false;
            (view as AY_UIView).OnExitBegin();

            Action<object> OnEffectComplete = (object data) =>
            {
                (view as AY_UIView).OnExitEnd();
                subViewList.Remove(view);

                // With destroyView false the view is only removed from the stack and stays in the
                // hierarchy.
                if (destroyView)
                {
                    DestroyView(view);
                }
            };
            if(effectArgs == null) {
                effectArgs = AY_Tween.Hash("effect", AY_EffectType.None);
            }
            if(effectArgs.Contains("name")) {
                effectArgs = AY_ViewManager.main.GetPredefineEffect(effectArgs["name"].ToString());
            }
            // Unlike AddView, Slide effects enter this branch, but they then complete at once
            // without a transition.
            if(effectArgs.ContainsKey("enteranim") || effectArgs.ContainsKey("exitanim") ||  effectArgs["effect"].ToString() != "None") {
                if(effectArgs.ContainsKey("enteranim") || effectArgs.ContainsKey("exitanim"))
                {
                    AY_TransitionEffect.TransitWithViewAnim(view.gameObject, gameObject, false, effectArgs, OnEffectComplete);
                }
                else if(!effectArgs["effect"].ToString().Contains("Slide"))
                {
                    AY_TransitionEffect.Transit(view.gameObject, gameObject, (int)AY_EffectFlags.End, effectArgs, OnEffectComplete);
                }
                else {
                    OnEffectComplete(null);
                }
            }
            else {
                OnEffectComplete(null);
            }
        }

        /// <summary>
        /// Leaves subViewList untouched; CloseView removes the view from the stack before calling
        /// this.
        /// </summary>
        public void DestroyView(AY_View view)
        {
            view.OnUnload();
            view.OnUninit();

            // Destroy takes effect only later in the frame, so deactivating first hides the view
            // at once.
            view.gameObject.SetActive(false);
            GameObject.DestroyObject(view.gameObject);

            // Unloads assets that nothing references any more.
            Resources.UnloadUnusedAssets();
        }
        #endregion
    }
}
