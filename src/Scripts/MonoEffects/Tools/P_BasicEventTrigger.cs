/*
 * Lets code attach callbacks to pointer events on this object at runtime. Each Add overload wraps
 * the method and any preset arguments in a parameterless action and appends it with its event
 * type. Each pointer handler then calls Execute, which runs every entry whose type matches, in the
 * order they were added.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class P_BasicEventTrigger : MonoBehaviour ,IPointerClickHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
{
    [HideInInspector]
    public List<EventEntrance> delegates = new List<EventEntrance>();

    public class EventEntrance
    {
        public Action Callback;
        public P_EventType TypeID;

        public EventEntrance(Action method, P_EventType type)
        {
            Callback = method;
            TypeID = type;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Execute(P_EventType.OnClick);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Execute(P_EventType.OnDown);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Execute(P_EventType.OnEnter);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Execute(P_EventType.OnExit);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Execute(P_EventType.OnUp);
    }

    void Execute(P_EventType id)
    {
        // The count is read once, so entries added by a callback during this pass only run on the
        // next event.
        for (int i = 0, imax = delegates.Count; i < imax; ++i)
        {
            EventEntrance ev = delegates[i];

            // Adding the same method twice makes it run twice per event.
            if (ev.TypeID == id && ev.Callback != null)
            {
                ev.Callback();
            }
        }
    }

    public void Add(Action method, P_EventType type)
    {
        P_Aciton p_action = new P_Aciton(method);
        EventEntrance ee = new EventEntrance(p_action.Method, type);
        delegates.Add(ee);
    }

    /// <summary>
    /// The argument is fixed here. For example, Add(Show, 3, OnClick) calls Show(3) on every click.
    /// </summary>
    public void Add<T>(Action<T> method,T paraT, P_EventType type)
    {
        P_Aciton<T> p_action = new P_Aciton<T>(method, paraT);
        EventEntrance ee = new EventEntrance(p_action.Method, type);
        delegates.Add(ee);
    }

    public void Add<T,V>(Action<T,V> method, T paraT,V paraV, P_EventType type)
    {
        P_Aciton<T,V> p_action = new P_Aciton<T, V>(method, paraT,paraV);
        EventEntrance ee = new EventEntrance(p_action.Method, type);
        delegates.Add(ee);
    }
}
