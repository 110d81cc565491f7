/*
 * Builds Resources.Load paths under the SYVORIX folder for shared UI sprites and a grid item
 * prefab, and returns whatever Resources.Load gives for each path.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace SYVORIX
{
    public class AY_UIAssets
    {
        public enum SpriteEffect
        {
            None,
            Shadow,
            InnerShadow
        }

        public static Sprite GetRoundRect(int radius, SpriteEffect effect = SpriteEffect.None)
        {
            // Any effect other than None is lowercased and appended to the path, e.g. radius 8
            // with Shadow loads "SYVORIX/rect_r8_shadow".
            if (effect == SpriteEffect.None)
                return Resources.Load<Sprite>("SYVORIX/rect_r" + radius);
            else
                return Resources.Load<Sprite>("SYVORIX/rect_r" + radius + "_" + effect.ToString().ToLower());
        }

        public static Sprite GetItemIcon() {
            return Resources.Load<Sprite>("SYVORIX/item_icon");
        }

        public static GameObject GetGridViewItem() {
            return Resources.Load<GameObject>("SYVORIX/Prefabs/AY_GridItem");
        }

        public static Sprite GetMask() {
            return Resources.Load<Sprite>("SYVORIX/mask");
        }
    }
}
