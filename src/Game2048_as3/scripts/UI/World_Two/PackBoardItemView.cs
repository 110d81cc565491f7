/*
 * A grid item that is itself a board holding a nested grid of packs. Its args are an array of
 * Hashtables, and each becomes one entry in m_GridView with a title, an icon, an interactable flag
 * and a table of "process" and "levelCount". It reports its size to Unity's layout system as both
 * min and preferred size. That size is computed by MeasureSize and cached until new data is
 * committed. Clicks in the nested grid go to the enclosing PackWithBoardScreen with this board's
 * index and the clicked pack's index.
 */
using RalbeVex.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PackBoardItemView : SYVORIX.AY_GridView.AY_GridItemViewBase, ILayoutElement, ILayoutIgnorer
{
    [SerializeField]
    private SYVORIX.AY_GridView m_GridView;

    [SerializeField]
    private Text m_TitleText;

    [SerializeField]
    private Text m_LettersText;

    [SerializeField]
    private Vector2 m_ShadowSize = Vector2.zero;

    [SerializeField]
    private Vector2 m_TitleSize = Vector2.zero;

    [SerializeField]
    private int m_ItemWidth = 960;

    private PackWithBoardScreen _packScreen;

    private void Start()
    {
        // The nested grid is initialised before the click listener is added, and a layout rebuild
        // is requested for the current size.
        m_GridView.Init();
        SetDirty();
        m_GridView.onItemPointerClick.AddListener(OnGridItemClick);
    }

    public override Vector2 MeasureSize(SYVORIX.AY_GridView.GridItem item)
    {
        // Example: padding of 20 top and 20 bottom, item height 100, spacing 10 and 3 packs give
        // 40 + 3*110 − 10 = 360. Shadow and title heights are then added. The width is always
        // m_ItemWidth.
        float h = m_GridView.padding.top + m_GridView.padding.bottom;
        // Null args or an empty array leave only the padding in the height.
        var packs = item.args as Hashtable[];
        if (packs != null && packs.Length > 0)
        {
            h += (packs.Length * (m_GridView.itemSize.y + m_GridView.spacing.y) - m_GridView.spacing.y);
        }

        return new Vector2(m_ItemWidth, m_ShadowSize.y + m_TitleSize.y + h);
    }

    protected override void OnCommitData(SYVORIX.AY_GridView.GridItem item)
    {
        base.OnCommitData(item);
        m_TitleText.text = item.caption;

        // Non-interactable boards set title and letters alpha to 0.25, and interactable boards set
        // it to 1. Only alpha is changed.
        var nonInteractableColorMultiplier = item.interactable ? 1f : 0.25f;// Note: 透明度设置
        var titleColor = m_TitleText.color; titleColor.a = nonInteractableColorMultiplier;
        m_TitleText.color = titleColor;

        var packs = item.args as Hashtable[];

        m_LettersText.text = item.desc;
        var lettersColor = m_LettersText.color; lettersColor.a = nonInteractableColorMultiplier;
        m_LettersText.color = lettersColor;

        // Unlike MeasureSize, this loop needs a non-null array. Each entry must hold "packInfo" as
        // a PackInfo, plus "process", "icon" and a bool under "interactable".
        for (var i = 0; i < packs.Length; i++)
        {
            var pck = packs[i]["packInfo"] as PackInfo;
            var itemArgs = new Hashtable();
            itemArgs["process"] = packs[i]["process"];
            itemArgs["levelCount"] = pck.levelCount;
            m_GridView.AddItem(pck.title,
                                         packs[i]["icon"] as Sprite,
                                         null,
                                         (bool)packs[i]["interactable"],
                                         itemArgs);
        }

        // The cached size is cleared so the next layout query measures the new data, and a rebuild
        // is queued.
        requestRemeasure = true;
        SetDirty();
    }


    /// <summary>
    /// The screen is looked up on first use and then reused.
    /// </summary>
    private PackWithBoardScreen packScreen
    {
        get
        {
            if (_packScreen == null)
            {
                _packScreen = GetComponentInParent<PackWithBoardScreen>();
            }
            return _packScreen;
        }
    }

    private void OnGridItemClick(SYVORIX.AY_GridView.GridItem item)
    {
        // data.itemIndex is this board's place in the outer grid, and item.itemIndex is the pack's
        // place inside this board.
        packScreen.OnPackItemClick(data.itemIndex, item.itemIndex);
    }

    #region ILayoutElement, ILayoutIgnorer
    private bool _ignoreLayout;
    private bool requestRemeasure = true;
    private Vector2 _measuredSize = Vector2.zero;

    public Vector2 GetMeasuredSize()
    {
        if (requestRemeasure)
        {
            _measuredSize = MeasureSize(data);
            requestRemeasure = false;
        }
        return _measuredSize;
    }

    void SetDirty()
    {
        // No rebuild is queued while the object is disabled or inactive. The new size is picked up
        // by the next rebuild after that.
        if (!(enabled && isActiveAndEnabled && gameObject.activeInHierarchy))
            return;

        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }

    public virtual bool ignoreLayout
    {
        get { return _ignoreLayout; }
        set
        {
            if (_ignoreLayout != value)
            {
                _ignoreLayout = value;
                SetDirty();
            }
        }
    }

    /// <summary>
    /// These are empty because the sizes are computed lazily through GetMeasuredSize rather than in
    /// these passes.
    /// </summary>
    public void CalculateLayoutInputHorizontal() { }
    public void CalculateLayoutInputVertical() { }

    /// <summary>
    /// A value of -1 tells the layout system that this element sets no flexible size.
    /// </summary>
    public float flexibleHeight
    {
        get { return -1; }
    }

    public float flexibleWidth
    {
        get { return -1; }
    }

    /// <summary>
    /// A priority of 1 lets these values win over layout elements on the same object that report
    /// priority 0.
    /// </summary>
    public int layoutPriority
    {
        get { return 1; }
    }

    public float minHeight
    {
        get { return GetMeasuredSize().y; }
    }

    public float minWidth
    {
        get { return GetMeasuredSize().x; }
    }

    /// <summary>
    /// Min and preferred are equal, so a layout group gives this board exactly its measured size.
    /// </summary>
    public float preferredHeight
    {
        get { return minHeight; }
    }

    public float preferredWidth
    {
        get { return minWidth; }
    }
    #endregion
}
