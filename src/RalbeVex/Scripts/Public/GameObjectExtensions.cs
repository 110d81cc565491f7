/*
 * Adds an extension that reparents a GameObject and resets its local placement.
 */
using UnityEngine;

namespace RalbeVex.Utils
{
    public static class GameObjectExtensions
    {
        // puts the child under the parent at the parent's origin, unrotated and unscaled
        public static void SetParentAndAlign(this GameObject child, GameObject parent)
        {
            // Passing false keeps the local values instead of the world position; they are reset
            // just below anyway.
            child.transform.SetParent(parent.transform, false);
            RectTransform rt = child.transform as RectTransform;
            // UI objects are placed through anchoredPosition, which is measured from their
            // anchors, rather than through localPosition.
            if (rt != null)
            {
                rt.anchoredPosition = Vector2.zero;
            }
            else
            {
                child.transform.localPosition = Vector3.zero;
            }
            child.transform.localRotation = Quaternion.identity;
            child.transform.localScale = Vector3.one;
        }
    }
}
