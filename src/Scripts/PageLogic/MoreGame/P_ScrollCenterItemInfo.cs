/*
 * Page marker. Index parses the object's name as an integer, and CenterX is the content x that
 * puts the page in the centre.
 */
using UnityEngine;

public class P_ScrollCenterItemInfo : MonoBehaviour {
    public int Index
    {
        get { return int.Parse(gameObject.name); }
    }
    public float CenterX
    {
        get { return -GetComponent<RectTransform>().localPosition.x; }
    }
}
