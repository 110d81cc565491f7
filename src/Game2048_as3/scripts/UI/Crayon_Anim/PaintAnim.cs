/*
 * Builds a stripe wipe under this object. On "enter" it adds tiled vertical stripes, sets every
 * other one far above or far below, and tweens them all to local y 0 so they meet. On "exit" it
 * tweens them out past where they started. The stripe count comes from the width of the parent
 * canvas, which is read once and cached. The stripes are kept in upImag and downImag between
 * calls, so "exit" moves only the stripes made by the last "enter", and a new "enter" destroys the
 * old ones first.
 */
using RalbeVex.Public;
using SYVORIX.UIFrame;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PaintAnim : MonoBehaviour, IAY_AnimClip
{
    [SerializeField]
    private Sprite m_Sprite;
    [SerializeField]
    private float m_ColumnWidth = 120f;
    [SerializeField]
    private Color m_BgColor = new Color(1f, 1f, 1f, 1f);
    [SerializeField]
    private float m_AnimTime = 0.5f;

    private Vector3 origPos = Vector3.zero;
    private bool canvasSizeCached;
    private Vector2 _canvasSize = Vector2.zero;
    private List<GameObject> upImag = new List<GameObject>();
    private List<GameObject> downImag = new List<GameObject>();

    private Vector2 canvasSize
    {
        get
        {
            // The canvas rect is read only on the first access. Later changes to the canvas size
            // are not picked up by this object.
            if (!canvasSizeCached)
            {
                var canvas = GetComponentInParent<Canvas>();
                var c = (canvas.transform as RectTransform).rect;
                _canvasSize = new Vector2(c.width, c.height);
                canvasSizeCached = true;
            }
            return _canvasSize;
        }
    }

    /// <summary>
    /// The new stripe has the same height as the 2500 start offset used in Play. A stripe that
    /// starts at ±2500 therefore ends exactly one stripe height away from y 0.
    /// </summary>
    private Image AddImage(Transform parent, Sprite sprite, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localScale = Vector3.one;

        // Image
        var image = go.AddComponent<Image>();
        image.sprite = sprite;
        image.type = Image.Type.Tiled;
        image.rectTransform.sizeDelta = new Vector2(m_ColumnWidth, 2500);

        return image;
    }

    public void Play(string animName)
    {
        if (animName == "enter")
        {
            // Old stripes are destroyed and the lists are emptied, so repeated "enter" calls do
            // not pile up stripes or leave stale entries for "exit".
            upImag.ForEach(Destroy);
            downImag.ForEach(Destroy);
            upImag.Clear();
            downImag.Clear();
            // 分多少列
            var colCell = Mathf.CeilToInt(Mathf.FloorToInt(canvasSize.x / m_ColumnWidth * 10) / 10f) * 2;
            // The stripes are centred on the parent's origin. With 18 stripes of 120, the first x
            // is -120*17/2 = -1020 and the last is +1020.
            var pos = new Vector2(-m_ColumnWidth * (colCell - 1) / 2, 0);
            for (var i = 0; i < colCell; i++)
            {
                var col = AddImage(transform, m_Sprite, "Img_" + i);
                col.color = m_BgColor;
                // Even-indexed stripes start above and odd-indexed stripes start below, so
                // neighbouring stripes slide in from opposite sides.
                if (i % 2 == 0)
                {
                    pos.y = 2500;
                    upImag.Add(col.rectTransform.gameObject);
                }
                else
                {
                    pos.y = -2500;
                    downImag.Add(col.rectTransform.gameObject);
                }
                (col.transform as RectTransform).anchoredPosition = new Vector2(pos.x, pos.y);
                pos.x += m_ColumnWidth;
            }
            // The whole container is tilted -30 degrees, so the stripes and their motion run on a
            // slant.
            transform.localRotation = Quaternion.Euler(0, 0, -30);
            for (var i = 0; i < upImag.Count; i++)
            {
                // Each stripe moves in local space to y 0 over m_AnimTime with an ease-in. The
                // upward and downward stripes share the same timing and meet together.
                AY_Tween.MoveTo(upImag[i], AY_Tween.Hash("time", m_AnimTime, "y", 0, "islocal", true, "easetype", AY_Tween.EaseType.easeInSine));
            }
            for (var i = 0; i < downImag.Count; i++)
            {
                AY_Tween.MoveTo(downImag[i], AY_Tween.Hash("time", m_AnimTime, "y", 0, "islocal", true, "easetype", AY_Tween.EaseType.easeInSine));
            }
        }
        else if (animName == "exit")
        {
            for (var i = 0; i < upImag.Count; i++)
            {
                // The exit targets of ±3500 lie beyond the ±2500 starting points, so the stripes
                // leave further than they came in.
                AY_Tween.MoveTo(upImag[i], AY_Tween.Hash("time", m_AnimTime, "y", 3500, "islocal", true, "easetype", AY_Tween.EaseType.easeInCirc));
            }
            for (var i = 0; i < downImag.Count; i++)
            {
                AY_Tween.MoveTo(downImag[i], AY_Tween.Hash("time", m_AnimTime, "y", -3500, "islocal", true, "easetype", AY_Tween.EaseType.easeInCirc));
            }
        }
    }
}
