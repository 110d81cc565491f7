/*
 * Passes pointer enter, down and up on this object to three events that carry the object's name.
 * This lets one listener shared by several stars tell which star was touched.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class RateStarTrigger : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler
{
    public StarTrigger onEnter = new StarTrigger();
    public StarTrigger onDown = new StarTrigger();
    public StarTrigger onUp = new StarTrigger();

    public void OnPointerEnter(PointerEventData eventData)
    {
        onEnter.Invoke(name);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onDown.Invoke(name);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        onUp.Invoke(name);
    }

    /// <summary>
    /// A concrete subclass lets the generic string event be serialized and shown in the inspector.
    /// </summary>
    public class StarTrigger : UnityEvent<string>
    {

    }
}
