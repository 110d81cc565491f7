/*
 * A row in a nested pack grid that reads the "process" and "levelCount" args built by
 * PackBoardItemView. It shows the title and icon, then nothing when process is -1, an arrow when
 * it is -2, or an "n/total" label for other values. The last row of its owner grid swaps in
 * m_LastItemSprite as a sliced background and hides its separator line. Non-interactable rows use
 * an alpha of 0.25.
 */
using RalbeVex.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PackItemViewWithBoard : SYVORIX.AY_GridView.AY_GridItemViewBase
{
    [SerializeField]
    private Image m_BackImage;
    [SerializeField]
    private Image m_IconImage;
    [SerializeField]
    private Text m_TitleText;
    [SerializeField]
    private Text m_ProcessText;
    [SerializeField]
    private Image m_ArrowImage;
    [SerializeField]
    private GameObject m_LineGo;
    [SerializeField]
    private Sprite m_LastItemSprite;

    protected override void OnCommitData(SYVORIX.AY_GridView.GridItem item)
    {
        base.OnCommitData(item);

        interactable = item.interactable;

        m_TitleText.text = item.caption;

        m_IconImage.sprite = item.icon;

        // Both markers are hidden first, so a reused view does not keep the state of its previous
        // data.
        m_ArrowImage.gameObject.SetActive(false);
        m_ProcessText.gameObject.SetActive(false);

        var args = item.args as Hashtable;
        var process = (int)args["process"];
        var levelCount = (int)args["levelCount"];
        if (process != -1)
        {
            if (process == -2)
            { 
                m_ArrowImage.gameObject.SetActive(true);
            }
            else
            {
                m_ProcessText.gameObject.SetActive(true);
                // process counts from zero. Example: process 2 with 10 levels shows "3/10".
                m_ProcessText.text = (process + 1) + "/" + levelCount;
            }
        }

        // itemCount − 1 is the last index, so only the final row takes the end-cap sprite.
        if (item.itemIndex >= item.owner.itemCount - 1)
        {
            if (m_BackImage != null)
            {
                m_BackImage.sprite = m_LastItemSprite;
                m_BackImage.type = Image.Type.Sliced;
            }
            if (m_LineGo != null)
            {
                m_LineGo.SetActive(false);
            }
        }
    }

    protected override float noninteractableAlpha
    {
        get
        {
            return 0.25f;
        }
    }
}
