/*
 * Scroll view that turns a short, slow drag into a click. If the content moved less than 25 units
 * and the speed stayed under 300 at both the start and end of the drag, it clicks the selected
 * button and clears it, then ends the drag as usual.
 */
using SYVORIX;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class U_ScrollRectSensitivity : ScrollRect
{
    Vector3 mPos;
    float beginSpeed, endSpeed;
    float maxDistance=25;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        
        mPos = content.transform.localPosition;
        beginSpeed = velocity.magnitude;
        base.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        float distance= Vector2.Distance(mPos, content.transform.localPosition);
        endSpeed = velocity.magnitude;
        if (distance < maxDistance && beginSpeed<300 && endSpeed<300 && AY_Button.SelectedButton!=null)
        {
            AY_Button.SelectedButton.OnPointerClick(eventData);
            AY_Button.SelectedButton = null;
        }
        base.OnEndDrag(eventData);
    }
}
