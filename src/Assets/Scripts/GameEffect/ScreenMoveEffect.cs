/*
 * Slides this object by one full canvas width or height, in a direction taken from the animation
 * name. Names that start with "to" move the object away from where it stands. Names that start
 * with "from" place it that far away and bring it back to where it stands. Any other name does
 * nothing.
 */
using RalbeVex.Public;
using SYVORIX;
using SYVORIX.UIFrame;
using UnityEngine;
using System.Collections;

public class ScreenMoveEffect : MonoBehaviour,IAY_AnimClip {
    [SerializeField]
    float m_Duration = 0.3f;
    public void Play(string animName)
    {
        // The checks are case-sensitive and run Right, Left, Top, Bottom in that order, so the
        // first match wins. If none match, the tween has only its timing set. For example, with a
        // canvas width of 1080 and x at 0, "toRight" ends at x 1080.
        if(animName.StartsWith("to"))
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            Rect rc = canvas.GetComponent<RectTransform>().rect;
            Hashtable ht = AY_Tween.Hash("islocal", true, "time", m_Duration, "easetype", AY_Tween.EaseType.easeOutSine);
            if(animName.Contains("Right"))
            {
                ht["x"] = transform.localPosition.x + rc.width;
            }else if(animName.Contains("Left"))
            {
                ht["x"] = transform.localPosition.x - rc.width;
            }
            else if (animName.Contains("Top"))
            {
                ht["y"] = transform.localPosition.y + rc.height;
            }else if(animName.Contains("Bottom"))
            {
                ht["y"] = transform.localPosition.y - rc.height;
            }
            AY_Tween.MoveTo(gameObject, ht);
        }
        else if(animName.StartsWith("from"))
        {
            // The canvas size is read on every call, so a resized canvas is taken into account.
            Canvas canvas = GetComponentInParent<Canvas>();
            Rect rc = canvas.GetComponent<RectTransform>().rect;
            Hashtable ht = AY_Tween.Hash("islocal", true, "time", m_Duration, "easetype", AY_Tween.EaseType.easeOutSine);
            if (animName.Contains("Right"))
            {
                ht["x"] = transform.localPosition.x + rc.width;
            }
            else if (animName.Contains("Left"))
            {
                ht["x"] = transform.localPosition.x - rc.width;
            }
            else if (animName.Contains("Top"))
            {
                ht["y"] = transform.localPosition.y + rc.height;
            }
            else if (animName.Contains("Bottom"))
            {
                ht["y"] = transform.localPosition.y - rc.height;
            }
            // MoveFrom places the object at the offset and tweens it back, so "fromLeft" brings
            // the object in from the left.
            AY_Tween.MoveFrom(gameObject, ht);
        }
    }
}
