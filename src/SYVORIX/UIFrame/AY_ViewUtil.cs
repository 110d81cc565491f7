/*
 * Collects RectTransform layout helpers and the tap check used by the framework's buttons and
 * toggles.
 */
using UnityEngine;

namespace SYVORIX.UIFrame
{
    public static class AY_ViewUtil
    {
        /// <summary>
        /// Anchors t to its parent's corners with zero offsets, so it fills the parent exactly.
        /// </summary>
        public static void TransformFullParent(RectTransform t)
        {
            t.anchorMin = Vector2.zero;
            t.anchorMax = Vector2.one;
            t.offsetMin = Vector2.zero;
            t.offsetMax = Vector2.zero;
        }

        public static void TransformSetBottomOffset(RectTransform t, float offset)
        {
            // Changes only the bottom edge offset and keeps the left one.
            t.offsetMin = new Vector2(t.offsetMin.x, offset);
        }

        // whether a control takes taps: active, and every CanvasGroup above it (up to one that ignores its parents) lets it
        public static bool IsInteractable(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return false;
            }
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                // A missing or disabled group does not block taps.
                if (group == null || !group.enabled)
                {
                    continue;
                }
                if (!group.interactable || !group.blocksRaycasts)
                {
                    return false;
                }
                // A group that ignores its parents ends the climb after passing its own checks.
                if (group.ignoreParentGroups)
                {
                    break;
                }
            }
            return true;
        }
    }
}
