/*
 * Creates views by name under its own object and keeps one current screen, a stack of dialogs, an
 * optional loading HUD and a list of messages. Each view is driven through init, load, enter and
 * exit with a transition effect. Every opening goes through CreateView, which places the view in
 * the sibling order, then EnterView, which waits for the view's first update after OnLoad before
 * running the effect. Closing goes through CloseDialog with an effect or LeaveNow without one. The
 * static main serves the static HUD and message calls, and listeners are kept as one combined
 * delegate per key of any type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AY_Common;
using RalbeVex.Public;
using UnityEngine;
using UnityEngine.Events;

namespace SYVORIX.UIFrame
{
    // The root view on the canvas: one screen at a time, a stack of dialogs over it, then the loading HUD and messages
    // (in that sibling order); view change effects, a small event bus and the Android back key.
    public class AY_ViewManager : AY_View
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points at this instance;
        /// SetLoadingHud and ShowMessage go through it, so they need a manager that has woken.
        /// </summary>
        public static AY_ViewManager main;

        /// <summary>
        /// The view name the HUD is created under; while one is shown, another SetHud(true) reuses
        /// it instead of creating a second.
        /// </summary>
        private const string LOADING_HUD = "LoadingHud";

        /// <summary>
        /// Looked up by GetPredefineEffect or by an effect table holding a "name" key; callers only
        /// ever get copies of these tables, so editing an effect leaves the entries here unchanged.
        /// </summary>
        private static readonly Dictionary<string, Hashtable> s_PredefineEffects = new Dictionary<string, Hashtable>
        {
            { "screenForward", AY_Tween.Hash("effect", AY_EffectType.SlideLeft, "time", 0.3f) },
            { "screenBack", AY_Tween.Hash("effect", AY_EffectType.SlideRight, "time", 0.3f) },
            { "dialogOpen", AY_Tween.Hash("effect", AY_EffectType.Fade, "time", 0.2f) },
            { "dialogClose", AY_Tween.Hash("effect", AY_EffectType.Fade, "time", 0.2f) },
            { "subViewOpen", AY_Tween.Hash("effect", AY_EffectType.Fade, "time", 0.3f) },
            { "subViewClose", AY_Tween.Hash("effect", AY_EffectType.Fade, "time", 0.3f) },
        };

        private AY_ScreenView m_CurrScreen;
        /// <summary>
        /// The dialog stack: the last entry is the top dialog, the one CloseCurrDialog,
        /// GetCurrDialogName and the back key reach.
        /// </summary>
        private List<AY_DialogView> m_Dialogs = new List<AY_DialogView>();
        /// <summary>
        /// Non-null exactly while the loading HUD is shown; SetHud clears it before tearing the HUD
        /// down.
        /// </summary>
        private AY_HudView m_LoadingHud;
        private List<AY_MessageView> m_Messages = new List<AY_MessageView>();
        /// <summary>
        /// One combined delegate per event key; a key is removed once its last handler is gone, so
        /// Dispatch on it then does nothing.
        /// </summary>
        private Dictionary<object, AY_EmptyHandler> m_Listeners = new Dictionary<object, AY_EmptyHandler>();
        /// <summary>
        /// String event names already subscribed on the SDK dispatcher, so repeated AddListener
        /// calls for the same name subscribe it there only once.
        /// </summary>
        private HashSet<string> m_BridgedEvents = new HashSet<string>();

        void Awake()
        {
            main = this;
            // The manager registers itself as its own manager, the same call CreateView makes on
            // each view it creates.
            SetViewManager(this);
        }

        void OnDestroy()
        {
            if (main == this)
            {
                main = null;
            }
        }

        protected override void Update()
        {
            base.Update();

            // Unity reports the Android back button as KeyCode.Escape, so on devices this is the
            // back key.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnAndroidBackKey();
            }
        }

        public void Init()
        {
            // The first screen enters with no effect, since no effect table is passed and null
            // resolves to None.
            GotoScreen("HomeScreen");
        }

        #region screens

        public AY_ScreenView GetCurrScreen()
        {
            return m_CurrScreen;
        }

        public void GotoScreen(string screenName, Hashtable effectArgs = null, object args = null)
        {
            ChangeScreen(screenName, effectArgs, args);
        }

        public void GotoScreenForward(string screenName, Hashtable effectArgs = null, object args = null)
        {
            // A caller's effect table wins; without one the screen slides left over 0.3 seconds.
            ChangeScreen(screenName, effectArgs ?? GetPredefineEffect("screenForward"), args);
        }

        public void GotoScreenBack(string screenName, Hashtable effectArgs = null, object args = null)
        {
            ChangeScreen(screenName, effectArgs ?? GetPredefineEffect("screenBack"), args);
        }

        private void ChangeScreen(string screenName, Hashtable effectArgs, object args)
        {
            // The new screen is created first and, as a screen, made the first sibling, so it sits
            // beneath the leaving screen until that one is destroyed.
            AY_ScreenView screen = (AY_ScreenView)CreateView(AY_ViewType.Screen, screenName);

            // the dialogs belong to the screen that leaves
            while (m_Dialogs.Count > 0)
            {
                // Each call removes the top entry from m_Dialogs, so the loop ends; the null
                // effect resolves to None for these dialogs.
                CloseDialog(m_Dialogs[m_Dialogs.Count - 1], null);
            }

            AY_ScreenView old = m_CurrScreen;
            // m_CurrScreen switches before the enter runs, so IsOpen already counts the new screen
            // as open and the old one as closed.
            m_CurrScreen = screen;
            if (old != null)
            {
                old.interactable = false;
                old.OnExitBegin();
            }

            // The old screen is passed as the 'from' side, so one transition moves both; it is
            // ended and destroyed in the effect's callback, not before.
            EnterView(screen, old, effectArgs, args, () =>
            {
                if (old != null)
                {
                    old.OnExitEnd();
                    DestroyView(old);
                }
            });
        }

        #endregion

        #region dialogs

        public void PopupDialog(string dialogName, Hashtable effectArgs = null, object args = null)
        {
            AY_DialogView dialog = (AY_DialogView)CreateView(AY_ViewType.Dialog, dialogName);
            // Added to the stack before entering, so IsOpen accepts it when its effect ends; null
            // effectArgs means the None effect.
            m_Dialogs.Add(dialog);
            EnterView(dialog, null, effectArgs, args, null);
        }

        public void PopupDialogByDef(string dialogName, object args = null)
        {
            PopupDialog(dialogName, GetPredefineEffect("dialogOpen"), args);
        }

        public AY_DialogView GetDialog(string dialogName)
        {
            // Searches from the top, so with two dialogs of the same name the upper one is
            // returned; null when none matches, which CloseDialog ignores.
            for (int i = m_Dialogs.Count - 1; i >= 0; i--)
            {
                if (m_Dialogs[i].viewName == dialogName)
                {
                    return m_Dialogs[i];
                }
            }
            return null;
        }

        public string GetCurrDialogName()
        {
            // Empty string, not null, when no dialog is open.
            return m_Dialogs.Count > 0 ? m_Dialogs[m_Dialogs.Count - 1].viewName : string.Empty;
        }

        // the current screen, then the open dialogs from bottom to top
        public AY_View[] GetCurrViews()
        {
            List<AY_View> views = new List<AY_View>();
            if (m_CurrScreen != null)
            {
                views.Add(m_CurrScreen);
            }
            views.AddRange(m_Dialogs.ToArray());
            return views.ToArray();
        }

        public void CloseDialog(string dialogName, AY_EffectType effect)
        {
            // The table carries only the effect type, with no time entry.
            CloseDialog(GetDialog(dialogName), AY_Tween.Hash("effect", effect));
        }

        public void CloseDialog(string dialogName, Hashtable effectArgs)
        {
            CloseDialog(GetDialog(dialogName), effectArgs);
        }

        public void CloseCurrDialog(AY_EffectType effect)
        {
            if (m_Dialogs.Count > 0)
            {
                CloseDialog(m_Dialogs[m_Dialogs.Count - 1], AY_Tween.Hash("effect", effect));
            }
        }

        public void CloseCurrDialogByDef()
        {
            if (m_Dialogs.Count > 0)
            {
                CloseDialog(m_Dialogs[m_Dialogs.Count - 1], GetPredefineEffect("dialogClose"));
            }
        }

        // closes a dialog of the stack (a dialog added as a sub-view of a screen is not the manager's: nothing happens)
        internal void CloseDialog(AY_DialogView dialog, Hashtable effectArgs)
        {
            // Remove fails for a dialog not on the stack or already closed, so a second close of
            // the same dialog does nothing.
            if (dialog == null || !m_Dialogs.Remove(dialog))
            {
                return;
            }
            // The dialog leaves the stack at once while its exit effect still plays; the flag and
            // disabled input cover that time.
            dialog.closing = true;
            dialog.interactable = false;
            dialog.OnExitBegin();
            // Only the 'from' side is given, so in the plain effect path the flags hold End alone
            // (2).
            PlayEffect(dialog.gameObject, null, ResolveEffect(effectArgs), () =>
            {
                dialog.OnExitEnd();
                DestroyView(dialog);
            });
        }

        #endregion

        #region HUD and messages

        /// <summary>
        /// Needs main; the arguments reach the HUD's OnLoad as a dictionary keyed cancel_time and
        /// allow_android_back_directly.
        /// </summary>
        public static void SetLoadingHud(bool show, float cancelTime = 8, bool allowAndroidBackDirectly = true)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["cancel_time"] = cancelTime;
            args["allow_android_back_directly"] = allowAndroidBackDirectly;
            main.SetHud(show, args);
        }

        private void SetHud(bool show, object args)
        {
            if (show)
            {
                if (m_LoadingHud == null)
                {
                    m_LoadingHud = (AY_HudView)CreateView(AY_ViewType.Hud, LOADING_HUD);
                    EnterView(m_LoadingHud, null, null, args, null);
                }
                else
                {
                    // A HUD already shown is not entered again; it only loads again with the new
                    // arguments.
                    m_LoadingHud.OnLoad(args);
                }
            }
            else if (m_LoadingHud != null)
            {
                AY_HudView hud = m_LoadingHud;
                // Cleared before LeaveNow so IsOpen no longer counts it, and an enter still
                // pending for it will not call OnEnterEnd or enable its input.
                m_LoadingHud = null;
                LeaveNow(hud);
            }
        }

        public static void ShowMessage(string msgViewName, string msg, string title = null, object args = null)
        {
            main.OpenMessage(msgViewName, msg, title, args);
        }

        private void OpenMessage(string msgViewName, string msg, string title, object args)
        {
            // Messages go last in sibling order and are not reordered here, so a newer message
            // covers older ones.
            AY_MessageView message = (AY_MessageView)CreateView(AY_ViewType.Message, msgViewName);
            m_Messages.Add(message);
            message.onAnimComplete.AddListener((string n) =>
            {
                // Remove succeeds only once, so a message whose animation reports completion again
                // is not torn down twice.
                if (m_Messages.Remove(message))
                {
                    LeaveNow(message);
                }
            });
            EnterView(message, null, null, args, null);
            // Show runs after EnterView has already called OnInit and OnLoad on the message.
            message.Show(msg, title, args);
        }

        private void LeaveNow(AY_UIView view)
        {
            // Exit without any effect: both exit callbacks run in this call and the view is
            // destroyed at once.
            view.interactable = false;
            view.OnExitBegin();
            view.OnExitEnd();
            DestroyView(view);
        }

        #endregion

        #region view life cycle

        private AY_UIView CreateView(AY_ViewType viewType, string viewName)
        {
            // Generated under the manager's own object; the cast requires the generated view to
            // derive from AY_UIView.
            AY_UIView view = (AY_UIView)GenerateView(gameObject, viewType, viewName);
            view.name = viewName;
            view.SetViewManager(this);
            if (viewType == AY_ViewType.Hud)
            {
                // a HUD stays usable while the views below are disabled
                view.ignoreParentInteractable = true;
            }

            if (viewType == AY_ViewType.Screen)
            {
                // Screens go to the bottom of the sibling order, under dialogs, the HUD and
                // messages.
                view.transform.SetAsFirstSibling();
            }
            else
            {
                view.transform.SetAsLastSibling();
                // After a new dialog or HUD goes last, the loading HUD and then each message in
                // list order are moved back on top, keeping the order screen, dialogs, HUD,
                // messages.
                if (viewType == AY_ViewType.Dialog || viewType == AY_ViewType.Hud)
                {
                    if (m_LoadingHud != null)
                    {
                        m_LoadingHud.transform.SetAsLastSibling();
                    }
                    foreach (AY_MessageView message in m_Messages)
                    {
                        message.transform.SetAsLastSibling();
                    }
                }
            }
            return view;
        }

        // OnInit, OnLoad(args); once the view has updated after its load: OnEnterBegin, the effect, OnEnterEnd
        private void EnterView(AY_UIView view, AY_View from, Hashtable effectArgs, object args, Action onEffectEnd)
        {
            // Resolved once up front: null becomes the None effect, a table with a "name" key
            // becomes that predefined effect.
            Hashtable effect = ResolveEffect(effectArgs);
            view.OnInit();
            // Hidden and without input until its first update after loading, so it is not seen
            // before its content is set up.
            view.alpha = 0;
            view.interactable = false;

            UnityAction<AY_View> onLoadUpdated = null;
            onLoadUpdated = (AY_View v) =>
            {
                // Removes itself first, so the enter runs on the first load update only and a
                // later OnLoad, as SetHud makes, does not enter again.
                view.onLoadUpdated.RemoveListener(onLoadUpdated);
                view.OnEnterBegin();
                if (view is AY_ScreenView)
                {
                    ((AY_ScreenView)view).UpdateAdBanner();
                }
                view.alpha = 1;
                // Alpha is restored just before the effect so it starts from a visible view; the
                // old view, if any, is the 'from' side.
                PlayEffect(from != null ? from.gameObject : null, view.gameObject, effect, () =>
                {
                    if (onEffectEnd != null)
                    {
                        onEffectEnd();
                    }
                    // onEffectEnd runs even for a view closed meanwhile, such as a dialog removed
                    // by a screen change while fading in, but that view gets no OnEnterEnd and
                    // stays without input.
                    if (IsOpen(view))
                    {
                        view.OnEnterEnd();
                        view.interactable = true;
                    }
                });
            };
            view.onLoadUpdated.AddListener(onLoadUpdated);

            view.OnLoad(args);
        }

        private bool IsOpen(AY_UIView view)
        {
            return view != null && (view == m_CurrScreen || view == m_LoadingHud || m_Dialogs.Contains(view as AY_DialogView)
                || m_Messages.Contains(view as AY_MessageView));
        }

        private void PlayEffect(GameObject from, GameObject to, Hashtable effect, Action onComplete)
        {
            // Without view animations one Transit call handles both sides; flags are 1|2 = 3 for a
            // screen change, 1 (Start) for a dialog opening, 2 (End) for a dialog closing.
            if (!effect.ContainsKey("enteranim") && !effect.ContainsKey("exitanim"))
            {
                int flags = (to != null ? (int)AY_EffectFlags.Start : 0) | (from != null ? (int)AY_EffectFlags.End : 0);
                AY_TransitionEffect.Transit(from, to, flags, effect, (object data) => onComplete());
                return;
            }

            // With view animations each side reports separately, and the counter calls onComplete
            // only on the last report: a screen change starts at 2 and completes on the second.
            int pending = (from != null ? 1 : 0) + (to != null ? 1 : 0);
            Action<object> onPart = (object data) =>
            {
                if (--pending == 0)
                {
                    onComplete();
                }
            };
            if (from != null)
            {
                AY_TransitionEffect.TransitWithViewAnim(from, to, false, effect, onPart);
            }
            if (to != null)
            {
                AY_TransitionEffect.TransitWithViewAnim(from, to, true, effect, onPart);
            }
        }

        private Hashtable ResolveEffect(Hashtable effectArgs)
        {
            if (effectArgs == null)
            {
                return AY_Tween.Hash("effect", AY_EffectType.None);
            }
            // A "name" key replaces the whole table with the predefined one, ignoring its other
            // keys; an unknown name gives the None effect.
            if (effectArgs.Contains("name"))
            {
                return GetPredefineEffect(effectArgs["name"].ToString());
            }
            return effectArgs;
        }

        public Hashtable GetPredefineEffect(string name)
        {
            Hashtable effect;
            if (s_PredefineEffects.TryGetValue(name, out effect))
            {
                // A shallow copy, so a caller adding keys to its table leaves the shared entry
                // unchanged.
                return new Hashtable(effect);
            }
            return AY_Tween.Hash("effect", AY_EffectType.None);
        }

        #endregion

        #region Android back

        // the back key goes to the loading HUD when it shows, else (if the UI is enabled) to the top dialog or the screen,
        // whose btn_AndroidBack action handles it
        private void OnAndroidBackKey()
        {
            AY_View top = null;
            // While the HUD shows it takes the back key even when the manager is not interactable.
            if (m_LoadingHud != null)
            {
                top = m_LoadingHud;
            }
            else if (interactable)
            {
                top = m_Dialogs.Count > 0 ? m_Dialogs[m_Dialogs.Count - 1] : (AY_View)m_CurrScreen;
            }

            if (top != null)
            {
                // Sent only to the top view's object; DontRequireReceiver makes a view without an
                // OnAndroidBack handler a silent no-op.
                top.SendMessage("OnAndroidBack", SendMessageOptions.DontRequireReceiver);
            }
        }

        #endregion

        #region events

        public void AddListener(object eventType, AY_EmptyHandler handler)
        {
            AY_EmptyHandler handlers;
            // A missing key leaves handlers null, and null plus a handler gives that handler
            // alone; adding the same handler twice makes it run twice.
            m_Listeners.TryGetValue(eventType, out handlers);
            m_Listeners[eventType] = handlers + handler;

            // events the SDK raises (e.g. "adinterstitial_hide") reach the listeners here too
            string sdkEvent = eventType as string;
            // Add returns false for a name already bridged, so each SDK event is subscribed once;
            // the bridge stays after its listeners are removed and then dispatches to nothing.
            if (sdkEvent != null && m_BridgedEvents.Add(sdkEvent))
            {
                AY_EventDispatcher.Instance.AddListener(sdkEvent, (AY_Event e) => Dispatch(sdkEvent));
            }
        }

        public void RemoveListener(object eventType, AY_EmptyHandler handler)
        {
            AY_EmptyHandler handlers;
            if (m_Listeners.TryGetValue(eventType, out handlers))
            {
                // Subtraction drops the last matching occurrence; when nothing is left SetHandlers
                // removes the key.
                SetHandlers(eventType, handlers - handler);
            }
        }

        public void RemoveListenerOfObject(object target)
        {
            // The keys are copied because SetHandlers changes the dictionary, which enumerating it
            // directly would not allow.
            foreach (object eventType in new List<object>(m_Listeners.Keys))
            {
                AY_EmptyHandler handlers = m_Listeners[eventType];
                foreach (Delegate d in handlers.GetInvocationList())
                {
                    // Matches by reference to each handler's target object; handlers of static
                    // methods have a null target.
                    if (d.Target == target)
                    {
                        handlers -= (AY_EmptyHandler)d;
                    }
                }
                SetHandlers(eventType, handlers);
            }
        }

        private void SetHandlers(object eventType, AY_EmptyHandler handlers)
        {
            if (handlers == null)
            {
                m_Listeners.Remove(eventType);
            }
            else
            {
                m_Listeners[eventType] = handlers;
            }
        }

        public void Dispatch(object eventType)
        {
            AY_EmptyHandler handlers;
            if (m_Listeners.TryGetValue(eventType, out handlers))
            {
                // Handlers run in the order they were added; a key without listeners does nothing.
                handlers();
            }
        }

        #endregion
    }
}
