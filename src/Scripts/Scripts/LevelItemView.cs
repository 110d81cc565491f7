/*
 * Fills one row of an AY_GridView level list from its GridItem: level number, caption,
 * description, progress arrow, click-background width and an asynchronously built thumbnail.
 * OnCommitData reads the row's Hashtable args and requests the thumbnail from
 * LevelThumbnailCreater, whose callback assigns the sprite and can play a pop-in scale.
 */
using System.Collections;
using RalbeVex.Public;
using static SYVORIX.AY_GridView;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LevelItemView : AY_GridItemViewBase
{
    [SerializeField]
    private Text m_LevelNumText;

    [SerializeField]
    private Image m_ThumbnailImage;

    [SerializeField]
    private Text m_CaptionText;

    [SerializeField]
    private Text m_DescText;

    [SerializeField]
    private Image m_ArrowImage;

    [SerializeField]
    private GameObject m_ClickBg;

    [SerializeField]
    private GameObject m_LineImg;

    /// <summary>
    /// Indexed by the progressState value from the item args, so that value must be 0, 1 or 2.
    /// </summary>
    [SerializeField]
    private Sprite[] m_ArrowSprites = new Sprite[3];

    [SerializeField]
    private bool m_PlayThumbnailAnim;

    private void CreateThumbnailCallback(Sprite sprite)
    {
        if (m_ThumbnailImage != null)
        {
            m_ThumbnailImage.sprite = sprite;
            m_ThumbnailImage.color = new Color(1, 1, 1, 1);

            if (m_PlayThumbnailAnim)
            {
                // Starts at 30% scale and eases back to full size over 0.3 seconds with an
                // overshoot.
                m_ThumbnailImage.transform.localScale = new Vector2(0.3f, 0.3f);
                AY_Tween.ScaleTo(m_ThumbnailImage.gameObject, AY_Tween.Hash(
                    "time", 0.3f,
                    "islocal", true,
                    "x", 1f,
                    "y", 1f,
                    "easetype", AY_Tween.EaseType.easeOutBack
                ));
            }
        }
    }

    protected override void OnCommitData(GridItem item)
    {
        base.OnCommitData(item);
        
        interactable = item.interactable;

        if (m_LevelNumText != null)
        {
            // itemIndex is zero-based; the label shows it plus one.
            m_LevelNumText.text = (item.itemIndex + 1).ToString();
        }

        var val = item.args as Hashtable;
        var levelInfo = val["level"] as LevelInfo;
        // These unboxing casts need the stored values to be exactly an int here and a float for
        // bgWidth; any other boxed type throws InvalidCastException.
        var progressState = (int)val["progressState"];

        if (m_ClickBg != null)
        {
            m_ClickBg.GetComponent<RectTransform>().sizeDelta = new Vector2((float)val["bgWidth"],
                GetComponent<RectTransform>().rect.height);
        }

        if (m_ThumbnailImage != null)
        {
            LevelThumbnailCreater.instance.FetchThumbnail(
                levelInfo.queue,
                levelInfo.mapSize,
                true,
                CreateThumbnailCallback);
        }

        m_CaptionText.text = item.caption;

        if (m_DescText != null)
        {
            m_DescText.text = item.desc;
        }

        m_ArrowImage.sprite = m_ArrowSprites[progressState];
        // The last item in the list hides its separator line.
        if (item.itemIndex >= item.owner.itemCount - 1 && m_LineImg != null)
        {
            m_LineImg.SetActive(false);
        }

        m_ArrowImage.SetNativeSize();
    }
}
