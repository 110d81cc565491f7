/*
 * Shows a scrollable list or grid of items. AddItem only records a GridItem. LateUpdate, ScrollTo
 * and the animation calls run BuildItemViews, which makes a view for each item that lacks one and
 * passes the item to it. If any views were made, it lays all items out in rows and sets the
 * content height. ScrollTo moves the content to an item's stored top, and a click on a view goes
 * back through OnItemClick to onItemPointerClick. AddItem calls Init, so m_Content is set before
 * any view is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYVORIX
{
    // A list/grid of items. AddItem records an item; the item views (copies of the item prefab, whose root carries an
    // AY_GridItemViewBase) are made and given their data at the end of the frame, or when the grid is scrolled or animated.
    public class AY_GridView : MonoBehaviour
    {
        public class GridItem
        {
            public AY_GridView owner;
            public int itemIndex;
            public string caption;
            public Sprite icon;
            public string desc;
            public bool interactable;
            public object args;

            /// <summary>
            /// Null until BuildItemViews makes the view.
            /// </summary>
            internal AY_GridItemViewBase view;
            /// <summary>
            /// Distance of the item's row from the content top, set by Layout and used by ScrollTo.
            /// </summary>
            internal float top;
        }

        public class GridItemEvent : UnityEvent<GridItem>
        {
        }

        public abstract class AY_GridItemViewBase : MonoBehaviour, IPointerClickHandler
        {
            [NonSerialized]
            public GridItem data;

            private bool m_Interactable = true;

            public bool interactable
            {
                get { return m_Interactable; }
                set
                {
                    m_Interactable = value;
                    // Non-interactable views are dimmed to noninteractableAlpha (0.5 unless
                    // overridden) and stop taking input through the CanvasGroup.
                    GetCanvasGroup().alpha = value ? 1f : noninteractableAlpha;
                    GetCanvasGroup().interactable = value;
                }
            }

            protected virtual float noninteractableAlpha
            {
                get { return 0.5f; }
            }

            internal CanvasGroup GetCanvasGroup()
            {
                CanvasGroup group = GetComponent<CanvasGroup>();
                if (group == null)
                {
                    // Added on demand, so prefabs need not carry a CanvasGroup.
                    group = gameObject.AddComponent<CanvasGroup>();
                }
                return group;
            }

            internal void CommitData(GridItem item)
            {
                OnCommitData(item);
            }

            protected virtual void OnCommitData(GridItem item)
            {
                // Overrides must keep storing data (call the base), because OnPointerClick ignores
                // clicks while data is null.
                data = item;
            }

            public virtual Vector2 MeasureSize(GridItem item)
            {
                // Layout uses only the height of this size; columns always come from the grid's
                // itemSize width.
                return item.owner.itemSize;
            }

            public void OnPointerClick(PointerEventData eventData)
            {
                if (data != null)
                {
                    // Goes back to the owning grid, which applies the item's interactable checks.
                    data.owner.OnItemClick(data);
                }
            }
        }

        [SerializeField]
        private GameObject m_ItemPrefab;

        public RectOffset padding = new RectOffset();
        public Vector2 itemSize = new Vector2(100f, 100f);
        public Vector2 spacing = Vector2.zero;

        [SerializeField]
        private bool m_AutoItemEnterAnim;

        [SerializeField]
        private bool m_ScrollEnabled = true;

        [NonSerialized]
        public GridItemEvent onItemPointerClick = new GridItemEvent();

        private const float ITEM_ANIM_TIME = 0.3f;
        private const float ITEM_ANIM_STEP = 0.05f;

        private List<GridItem> m_Items = new List<GridItem>();
        private bool m_Inited;
        private RectTransform m_Content;
        /// <summary>
        /// Content position at Init; scroll offsets are measured from it.
        /// </summary>
        private Vector3 m_ContentOrigin;
        /// <summary>
        /// Total content height from the last Layout, used to clamp scrolling.
        /// </summary>
        private float m_ContentHeight;

        public int itemCount
        {
            get { return m_Items.Count; }
        }

        public bool autoItemEnterAnim
        {
            get { return m_AutoItemEnterAnim; }
            set { m_AutoItemEnterAnim = value; }
        }

        public bool scrollEnabled
        {
            get { return m_ScrollEnabled; }
            set
            {
                m_ScrollEnabled = value;
                ScrollRect scrollRect = GetComponent<ScrollRect>();
                if (scrollRect != null)
                {
                    scrollRect.enabled = value;
                }
            }
        }

        public float alpha
        {
            // Reading or setting alpha adds a CanvasGroup to the grid when it has none.
            get { return GetCanvasGroup().alpha; }
            set { GetCanvasGroup().alpha = value; }
        }

        // readies the grid once (items go into the ScrollRect's content, else under the grid itself); later calls keep the items
        public void Init()
        {
            if (m_Inited)
            {
                return;
            }
            m_Inited = true;
            ScrollRect scrollRect = GetComponent<ScrollRect>();
            m_Content = scrollRect != null && scrollRect.content != null ? scrollRect.content : (RectTransform)transform;
            m_ContentOrigin = m_Content.localPosition;
        }

        public GridItem AddItem(string caption, Sprite icon, string desc, bool interactable, object args)
        {
            Init();
            GridItem item = new GridItem();
            item.owner = this;
            item.itemIndex = m_Items.Count;
            item.caption = caption;
            item.icon = icon;
            item.desc = desc;
            item.interactable = interactable;
            item.args = args;
            // No view yet; it is made at the end of the frame or by the next ScrollTo or animation
            // call.
            m_Items.Add(item);
            return item;
        }

        void LateUpdate()
        {
            BuildItemViews();
        }

        private void BuildItemViews()
        {
            bool built = false;
            for (int i = 0; i < m_Items.Count; i++)
            {
                GridItem item = m_Items[i];
                if (item.view != null)
                {
                    continue;
                }
                // Falls back to the framework's shared item prefab when none is set.
                GameObject prefab = m_ItemPrefab != null ? m_ItemPrefab : AY_UIAssets.GetGridViewItem();
                GameObject go = Instantiate(prefab);
                go.name = "Item" + item.itemIndex;
                go.transform.SetParent(m_Content, false);
                item.view = go.GetComponent<AY_GridItemViewBase>();
                item.view.CommitData(item);
                if (m_AutoItemEnterAnim)
                {
                    // Order 0 gives every new item the same delay, so newly built items fade in
                    // together.
                    PlayItemAnim(item.view, 0, true);
                }
                built = true;
            }
            if (built)
            {
                // Laying out only after a build keeps positions steady between frames; all items
                // are placed again, not just the new ones.
                Layout();
            }
        }

        // rows from the top-left corner, as many columns as fit the width; a row is as tall as its tallest item
        private void Layout()
        {
            float step = itemSize.x + spacing.x;
            float width = m_Content.rect.width - padding.horizontal;
            // Adding one spacing makes room for the gap the last column doesn't need. Width 480,
            // item 100 and spacing 10 give step 110 and floor(490/110) = 4 columns. At least one
            // column is kept.
            int columns = step > 0f ? Mathf.Max(1, Mathf.FloorToInt((width + spacing.x) / step)) : 1;
            float y = padding.top;
            float rowHeight = 0f;
            for (int i = 0; i < m_Items.Count; i++)
            {
                GridItem item = m_Items[i];
                int column = i % columns;
                if (column == 0 && i > 0)
                {
                    // A new row starts below the tallest item of the row before.
                    y += rowHeight + spacing.y;
                    rowHeight = 0f;
                }
                item.top = y;
                rowHeight = Mathf.Max(rowHeight, item.view.MeasureSize(item).y);

                RectTransform rt = (RectTransform)item.view.transform;
                // A top-left anchor and pivot make anchoredPosition the item's top-left corner, so
                // y is negated to go down.
                rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
                rt.anchoredPosition = new Vector2(padding.left + column * step, -y);
            }
            m_ContentHeight = y + rowHeight + padding.bottom;
            if (m_Content != transform)
            {
                // Only resized when items live in a ScrollRect's content; the grid's own rect is
                // left as it is.
                m_Content.sizeDelta = new Vector2(m_Content.sizeDelta.x, m_ContentHeight);
            }
        }

        public void ScrollTo(int index, bool animated = true, float duration = 0)
        {
            BuildItemViews();
            // There is nothing to scroll without items or without a separate content object.
            if (m_Items.Count == 0 || m_Content == transform)
            {
                return;
            }
            index = Mathf.Clamp(index, 0, m_Items.Count - 1);
            float maxOffset = Mathf.Max(0f, m_ContentHeight - ((RectTransform)transform).rect.height);
            // Example: content 1000 high and a viewport 400 high give maxOffset 600. An item at
            // top 700 with padding top 10 asks for 690, which is clamped to 600 above the origin.
            float y = m_ContentOrigin.y + Mathf.Clamp(m_Items[index].top - padding.top, 0f, maxOffset);
            if (animated)
            {
                AY_Tween.MoveTo(m_Content.gameObject, AY_Tween.Hash("y", y, "islocal", true, "time", duration > 0f ? duration : ITEM_ANIM_TIME,
                    "easetype", AY_Tween.EaseType.easeOutSine));
            }
            else
            {
                m_Content.localPosition = new Vector3(m_Content.localPosition.x, y, m_Content.localPosition.z);
            }
        }

        public void PlayItemsEnterAnim()
        {
            BuildItemViews();
            for (int i = 0; i < m_Items.Count; i++)
            {
                PlayItemAnim(m_Items[i].view, i, true);
            }
        }

        public void PlayItemsExitAnim()
        {
            BuildItemViews();
            for (int i = 0; i < m_Items.Count; i++)
            {
                PlayItemAnim(m_Items[i].view, i, false);
            }
        }

        // items fade in (or out) one after another
        private void PlayItemAnim(AY_GridItemViewBase view, int order, bool enter)
        {
            // Makes sure the view has a CanvasGroup before its alpha is tweened.
            view.GetCanvasGroup();
            // Each item waits 0.05 s longer than the one before, so item 4 starts after 0.2 s.
            Hashtable args = AY_Tween.Hash("alpha", 0f, "time", ITEM_ANIM_TIME, "delay", order * ITEM_ANIM_STEP,
                "easetype", AY_Tween.EaseType.easeOutSine);
            if (enter)
            {
                AY_Tween.UGUIFadeFrom(view.gameObject, args);
            }
            else
            {
                AY_Tween.UGUIFadeTo(view.gameObject, args);
            }
        }

        private void OnItemClick(GridItem item)
        {
            // Both the item's own flag and the interactability of the view's hierarchy must allow
            // the click.
            if (item.interactable && AY_ViewUtil.IsInteractable(item.view.gameObject))
            {
                onItemPointerClick.Invoke(item);
            }
        }

        private CanvasGroup GetCanvasGroup()
        {
            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group == null)
            {
                group = gameObject.AddComponent<CanvasGroup>();
            }
            return group;
        }
    }
}
