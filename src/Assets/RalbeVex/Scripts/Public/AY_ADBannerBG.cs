/*
 * Manages one shared background panel for the ad banner, created lazily from a prefab under the AY
 * canvas. SetADBannerBGStyle stores the style it gets. The panel is shown only when isShow is set
 * and the banner is already showing or debugHideBanner is set. Otherwise the panel is hidden. Show
 * reapplies the last stored style, and Hide only deactivates the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RalbeVex.Public
{
    public class AY_ADBannerBG : MonoBehaviour
    {
        [SerializeField] private RectTransform ADBannerBGRect;
        [SerializeField] private Image ADBannerBGImage;

        private static string defaultPrefabPath = "AYPrefabs/AY_ADBannerBG";
        private static AY_ADBannerBG instance = null;
        private static AY_AdBannerBGStyle currentAdBannerBGStyle;

        /// <summary>
        /// The prefab is looked up in order: the given path, then the app style's
        /// adBannerPrefabPath, then defaultPrefabPath. An existing instance makes this a no-op.
        /// </summary>
        private static void InitWithPrefabPath(string prefabPath = null)
        {
            if (instance != null)
            {
                return;
            }

            AY_ADBannerBG prefab = Resources.Load<AY_ADBannerBG>(prefabPath);

            if (prefab == null)
            {
                AY_AdBannerBGStyle style = AY_BaseGameApp.GetAdBannerBGStyle();
                prefab = Resources.Load<AY_ADBannerBG>(style.adBannerPrefabPath);
            }

            if (prefab == null)
            {
                prefab = Resources.Load<AY_ADBannerBG>(defaultPrefabPath);
            }

            instance = GameObject.Instantiate(prefab);

            instance.name = "AY_ADBannerBG";

            instance.transform.SetParent(AY_RalbeVex.GetAYCanvas().transform, false);

            // Keeps the prefab's width and sets the height to the smart banner height computed
            // from the canvas rect.
            instance.ADBannerBGRect.sizeDelta = new Vector2(instance.ADBannerBGRect.sizeDelta.x, RalbeVex.Private.AY_AdMob.GetSmartAdBannerHeightPx(AY_RalbeVex.GetAYCanvas().GetComponent<RectTransform>()));
        }

        /// <summary>
        /// A null style falls back to the app's default style from AY_BaseGameApp.
        /// </summary>
        public static void SetADBannerBGStyle(AY_AdBannerBGStyle adBannerBGStyle = null)
        {
            if (adBannerBGStyle == null)
            {
                adBannerBGStyle = AY_BaseGameApp.GetAdBannerBGStyle();
            }

            currentAdBannerBGStyle = adBannerBGStyle;

            if (adBannerBGStyle.isShow == true && (AY_AdsUtils.IsADBannerAlreadyShow () || RalbeVex.Private.AY_AdMob.debugHideBanner))
            {
                if (instance == null)
                {
                    InitWithPrefabPath();
                }
                instance.gameObject.SetActive(true);

                if (adBannerBGStyle.sprite == null)
                {
                    // Reuses an existing white sprite rather than creating a new Sprite on every
                    // call.
                    if (instance.ADBannerBGImage.sprite == null || instance.ADBannerBGImage.sprite.texture != Texture2D.whiteTexture)
                    {
                        instance.ADBannerBGImage.sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 1, 1), Vector2.zero);
                    }
                    instance.ADBannerBGImage.type = Image.Type.Simple;
                }
                else 
                {
                    instance.ADBannerBGImage.sprite = adBannerBGStyle.sprite;
                    instance.ADBannerBGImage.type = adBannerBGStyle.imageType;
                }
                instance.ADBannerBGImage.color = adBannerBGStyle.color;

                instance.gameObject.SetActive(true);
                
                // Moving it to last sibling draws it above the canvas's earlier children.
                instance.gameObject.transform.SetAsLastSibling();
            }
            else 
            {
                Hide();
            }
        }

        public static void Show()
        {
            // If no style has been stored yet, currentAdBannerBGStyle is null, so the app's
            // default style is used.
            SetADBannerBGStyle(currentAdBannerBGStyle);
        }

        public static void Hide()
        {
            if (instance != null)
            {
                instance.gameObject.SetActive(false);

            }
        }
    }

    [Serializable]
    public class AY_AdBannerBGStyle
    {
        /// <summary>
        /// With the default false, the panel stays hidden until a style enables it.
        /// </summary>
        public bool isShow = false;
        public Color color = new Color(1, 1, 1);
        public Sprite sprite;
        public Image.Type imageType;
        public string adBannerPrefabPath;

    }
}
