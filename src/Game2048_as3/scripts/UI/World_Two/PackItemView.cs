/*
 * A grid cell for one pack. If the caption is "coming soon" in any letter case, it hides every
 * child of its first child except "GridView" and puts a new instance of m_lastItemPrefab first
 * under it. Otherwise it reads the pack, the progress state and the progress from args as a
 * Hashtable. It then fills the icon, the optional localised icon text, the caption and
 * description, and either a progress label or an arrow.
 */
using RalbeVex.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PackItemView : SYVORIX.AY_GridView.AY_GridItemViewBase
{
    [SerializeField]
    private Image m_IconImage;
    [SerializeField]
    private Text m_IconText;
    [SerializeField]
    private string m_IconTextField;
    [SerializeField]
    private Text m_CaptionText;
    [SerializeField]
    private Text m_DescText;
    [SerializeField]
    private Text m_ProgressText;
    [SerializeField]
    private Image m_ArrowImage;
    [SerializeField]
    private Sprite[] m_ArrowSprites = new Sprite[3];

    [SerializeField]
    private GameObject m_lastItemPrefab;

    protected override void OnCommitData(SYVORIX.AY_GridView.GridItem item)
    {
        base.OnCommitData(item);

        interactable = item.interactable;

        if (item.caption.ToLower() == "coming soon")
        {
            var parent = transform.GetChild(0);
            for (var i = 0; i < parent.childCount; i++)
            {
                var c = parent.GetChild(i);
                if (c.name != "GridView")
                {
                    c.gameObject.SetActive(false);
                }
            }
            var go = GameObject.Instantiate(m_lastItemPrefab);
            go.name = "ComingSoon";
            go.SetParentAndAlign(parent.gameObject);
            // Sibling index 0 puts the placeholder first under the parent, ahead of the remaining
            // children.
            go.transform.SetSiblingIndex(0);
        }
        else
        {
            // args must hold a PackInfo under "pack", an int under "progressState" and any value
            // under "progress", which is shown through ToString.
            var dt = item.args as Hashtable;
            var pck = dt["pack"] as PackInfo;

            int progressState = (int)dt["progressState"];
            string progress = dt["progress"].ToString();

            // ICON
            if (m_IconImage != null)
            {
                m_IconImage.sprite = item.icon;
                m_IconImage.SetNativeSize();
            }

            // 让ICON也通过配置文件来在不同语言环境下显示不同
            if (m_IconText != null && !string.IsNullOrEmpty(m_IconTextField))
            {
                // m_IconTextField picks which entry of the pack's specTitles fills the icon label.
                m_IconText.text = pck.specTitles[m_IconTextField];
            }

            // PROGRESSTEXT
            if (m_ProgressText != null)
            {
                // Only state 1 shows the progress text. Every other state shows the arrow instead.
                if (progressState == 1)
                {
                    m_ArrowImage.gameObject.SetActive(false);

                    m_ProgressText.gameObject.SetActive(true);
                    m_ProgressText.text = progress;
                }
                else
                {
                    m_ArrowImage.gameObject.SetActive(true);

                    m_ProgressText.gameObject.SetActive(false);
                }

            }

            m_CaptionText.text = item.caption;
            m_DescText.text = item.desc;
            // progressState indexes m_ArrowSprites, which holds 3 sprites by default, so states 0
            // to 2 fit. The sprite is set even when the arrow is hidden.
            m_ArrowImage.sprite = m_ArrowSprites[progressState];
            m_ArrowImage.SetNativeSize();
        }
    }
}
