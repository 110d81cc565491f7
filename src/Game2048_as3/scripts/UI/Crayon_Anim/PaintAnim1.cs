/*
 * Builds a falling paint curtain. On "enter" it adds alternating columns of two sprites to this
 * object, each with a random alpha, a random height offset and a child copy raised a little. It
 * then lifts the container one canvas height up and tweens it down while stretching it 3.5 times
 * vertically. On "exit" it shrinks the scale back to 1 and moves the container above its saved
 * position. "exit" relies on origPos, which is saved by "enter". Before any "enter" it is
 * Vector3.zero.
 */
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.UI;

public class PaintAnim1 : MonoBehaviour, IAY_AnimClip
{
    [SerializeField]
    private Sprite m_SpriteA;
    [SerializeField]
    private Sprite m_SpriteB;
    [SerializeField]
    private float m_ColumnWidth = 120f;

    private Vector3 origPos = Vector3.zero;
    private bool canvasSizeCached;
    private Vector2 _canvasSize = Vector2.zero;

    private Vector2 canvasSize
    {
        get
        {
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
    /// Each column is as tall as this object's own rect. GetComponentInParent is called on this
    /// component and checks this GameObject first, whatever parent is passed in.
    /// </summary>
    private Image AddImage(Transform parent, Sprite sprite, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localScale = Vector3.one;

        // Image
        var image = go.AddComponent<Image>();
        image.sprite = sprite;
        image.type = Image.Type.Sliced;
        var h = GetComponentInParent<RectTransform>().rect.height;
        image.rectTransform.sizeDelta = new Vector2(m_ColumnWidth, h);

        return image;
    }

    public void Play(string animName)
    {
        if (animName == "enter")
        {
            // 分多少列
            var colCell = Mathf.CeilToInt(Mathf.FloorToInt(canvasSize.x / m_ColumnWidth * 10) / 10f) + 2;
            var pos = new Vector2(-m_ColumnWidth * (colCell - 1) / 2, 0);
            for (var i = 0; i < colCell; i++)
            {
                // Even columns use sprite A and odd columns use sprite B. The colour alpha is
                // random between 0.3 and 0.6, so the layers show through each other.
                var sp = i % 2 == 0 ? m_SpriteA : m_SpriteB;
                var col = AddImage(transform, sp, "Img_" + i);
                col.color = new Color(1f, 1f, 1f, Random.Range(0.3f, 0.6f));
                // Even and odd columns draw integer offsets from separate ranges (0–500 and
                // 620–1050), so the two sprite sets sit at staggered heights.
                if (i % 2 == 0)
                {
                    pos.y = Random.Range(500, 0);
                }
                else
                {
                    pos.y = Random.Range(620, 1050);
                }
                (col.transform as RectTransform).anchoredPosition = new Vector2(pos.x, pos.y);

                // A second image of the same sprite is nested in the column and raised 30 to 119
                // units, which thickens the column's edge.
                var col2 = AddImage(col.transform, sp, "Img");
                col2.transform.localPosition = new Vector3(0, Random.Range(30, 120), 0);

                pos.x += m_ColumnWidth;
            }
            // The resting position is saved before the offset so that "exit" can return relative
            // to it.
            origPos = transform.localPosition;
            transform.localPosition = new Vector2(origPos.x, origPos.y + canvasSize.y);
            // Example with canvas height 1920: the container starts at orig + 1920 and moves to
            // orig − 1920*1.25 = orig − 2400 over 0.8 s. Meanwhile its y scale grows to 3.5 over
            // 0.7 s.
            AY_Tween.ScaleTo(gameObject, AY_Tween.Hash("time", 0.7f, "y", 3.5f, "easetype", AY_Tween.EaseType.easeInCirc));
            AY_Tween.MoveTo(gameObject, AY_Tween.Hash("time", 0.8f, "y", origPos.y - canvasSize.y * 2.5 / 2, "islocal", true, "easetype", AY_Tween.EaseType.easeInCirc));
        }
        else if (animName == "exit")
        {
            // The scale returns to 1 faster (0.4 s) than the container rises back to one canvas
            // height above rest (0.6 s).
            AY_Tween.ScaleTo(gameObject, AY_Tween.Hash("time", 0.4f, "y", 1f, "easetype", AY_Tween.EaseType.easeOutCirc));
            AY_Tween.MoveTo(gameObject, AY_Tween.Hash("time", 0.6f, "y", origPos.y + canvasSize.y, "islocal", true, "easetype", AY_Tween.EaseType.easeOutCirc));
        }
    }
}
