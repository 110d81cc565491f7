/*
 * Base for selectable list items. SelectThis makes this object the event system's selected object.
 */
using SYVORIX;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.EventSystems;

public class U_MonoSelectItem : MonoBehaviour {
    
    public P_BasicEventTrigger Trigger;
    protected void SelectThis()
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }
}
