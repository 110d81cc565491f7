// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem, pointer events, and PointerInput (the host's finger).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;

        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set
            {
                // An event system that was never enabled, or null, is put in front here and
                // becomes current; Unity only moves a system it already holds to the front, and
                // logs an error for an unknown one.
                s_Systems.Remove(value);
                s_Systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        /// <summary>
        /// This only stores the object; Unity's EventSystem also sends deselect and select events
        /// to the old and new objects, which this stub never does.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { m_Selected = selected; }

        protected override void OnEnable() { s_Systems.Add(this); }

        protected override void OnDisable() { s_Systems.Remove(this); }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The argument is dropped; Unity's BaseEventData keeps the event system and uses it for
        /// properties such as selectedObject and currentInputModule, which this stub lacks.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
    }

    // Stand-in only: the host's finger. Each call runs the handlers on the object, or on its nearest ancestor that has
    // one (like ExecuteEvents.ExecuteHierarchy), and returns whether a handler ran.
    public static class PointerInput
    {
        internal static GameObject s_Pressed;

        // can a finger reach it: active, not under a CanvasGroup that blocks raycasts, and not only raycast-blind graphics
        public static bool Hittable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy || !go.m_InScene) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                if (!g.blocksRaycasts) return false;
                if (g.ignoreParentGroups) break;
            }
            UI.Graphic[] graphics = go.GetComponents<UI.Graphic>();
            if (graphics.Length == 0) return true;
            foreach (UI.Graphic g in graphics)
            {
                if (g.raycastTarget && g.enabled) return true;
            }
            return false;
        }

        public static bool Down(GameObject go)
        {
            if (!Hittable(go)) return false;
            Input.Press(go.transform.position);
            PointerEventData e = Data();
            s_Pressed = Execute<IPointerDownHandler>(go, e, (h, d) => h.OnPointerDown(d));
            return s_Pressed != null;
        }

        // like Unity, the release goes to the object that took the press, if any
        public static bool Up(GameObject go)
        {
            if (go == null) return false;
            Input.Release(go.transform.position);
            GameObject target = s_Pressed != null ? s_Pressed : go;
            PointerEventData e = Data();
            s_Pressed = null;
            return Execute<IPointerUpHandler>(target, e, (h, d) => h.OnPointerUp(d)) != null;
        }

        public static bool Enter(GameObject go)
        {
            if (!Hittable(go)) return false;
            Input.mousePosition = go.transform.position;
            return Execute<IPointerEnterHandler>(go, Data(), (h, d) => h.OnPointerEnter(d)) != null;
        }

        public static bool Exit(GameObject go)
        {
            if (go == null) return false;
            return Execute<IPointerExitHandler>(go, Data(), (h, d) => h.OnPointerExit(d)) != null;
        }

        public static bool Click(GameObject go)
        {
            if (!Hittable(go)) return false;
            return Execute<IPointerClickHandler>(go, Data(), (h, d) => h.OnPointerClick(d)) != null;
        }

        public static bool Tap(GameObject go)
        {
            bool down = Down(go);
            bool up = Up(go);
            return Click(go) || down || up;
        }

        static PointerEventData Data()
        {
            return new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        }

        static GameObject Execute<T>(GameObject go, PointerEventData data, Action<T, PointerEventData> call) where T : IEventSystemHandler
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                List<T> handlers = new List<T>();
                foreach (Component c in t.gameObject.GetComponents<Component>())
                {
                    Behaviour b = c as Behaviour;
                    if (c is T h && (b == null || b.isActiveAndEnabled)) handlers.Add(h);
                }
                if (handlers.Count == 0) continue;
                foreach (T h in handlers)
                {
                    try
                    {
                        call(h, data);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                return t.gameObject;
            }
            return null;
        }
    }
}
