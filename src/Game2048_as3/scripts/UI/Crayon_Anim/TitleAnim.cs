/*
 * Animates a title box whose width follows its text. "enter" makes the box square, fades it in and
 * grows its width with an overshoot ease to the text width plus the side padding. "exit" tweens
 * the width back to the height and fades out. AnimWithSize refits the width to new text, never
 * below 146. Every width change runs through OnValueUpdate, which ValueTo calls by name on each
 * step.
 */
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.UI;

public class TitleAnim : ITitleAnim, IAY_AnimClip
{
    [SerializeField]
    private RectTransform m_Box;
    [SerializeField]
    private Text m_ContentText;
    [SerializeField]
    private RectOffset m_Padding = new RectOffset(50, 50, 38, 38);

    private float miniWidth = 146f;

    /// <summary>
    /// Only the width is changed. The height of m_Box stays as set in the scene.
    /// </summary>
    private void OnValueUpdate(float value)
    {
        m_Box.sizeDelta = new Vector2(value, m_Box.sizeDelta.y);
    }

    public override void Play(string animName)
    {
        if (animName == "enter")
        {
            // The box starts as a square whose side is its height. Both the tween's from value and
            // the exit target use that height.
            m_Box.sizeDelta = new Vector2(m_Box.sizeDelta.y, m_Box.sizeDelta.y);
            // Example: with a text preferred width of 300 and the default padding, the target
            // width is 300 + 50 + 50 = 400.
            var toWidth = m_ContentText.preferredWidth + m_Padding.left + m_Padding.right;

            AY_Tween.UGUIFadeFrom(gameObject, AY_Tween.Hash("time", 0.3f, "alpha", 0f));

            AY_Tween.ValueTo(gameObject, AY_Tween.Hash("time", 0.6f, "from", m_Box.sizeDelta.y, "to", toWidth, "easetype", AY_Tween.EaseType.easeOutBack, "onupdate", "OnValueUpdate"));

            AY_Tween.UGUIFadeFrom(m_ContentText.gameObject, AY_Tween.Hash("time", 0.6f, "alpha", 0, "easetype", AY_Tween.EaseType.easeOutBack));


        }
        else if (animName == "exit")
        {
            AY_Tween.ValueTo(gameObject, AY_Tween.Hash("time", 0.3f, "from", m_Box.sizeDelta.x, "to", m_Box.sizeDelta.y, "easetype", AY_Tween.EaseType.easeInBack, "onupdate", "OnValueUpdate"));
            AY_Tween.UGUIFadeTo(m_ContentText.gameObject, AY_Tween.Hash("time", 0.3f, "alpha", 0, "easetype", AY_Tween.EaseType.easeInBack));
            // The box's own fade is delayed 0.1 s, so the text begins fading before the box does.
            AY_Tween.UGUIFadeTo(gameObject, AY_Tween.Hash("time", 0.3f, "delay", 0.1f, "alpha", 0));
        }
    }

    public override void AnimWithSize()
    {
        var fromWidth = m_Box.sizeDelta.x;
        var toWidth = m_ContentText.preferredWidth + m_Padding.left + m_Padding.right;
        // Example: a preferred width of 60 plus 100 padding gives 160, which is kept. A width of
        // 40 gives 140, which is raised to 146.
        toWidth = Mathf.Max(toWidth, miniWidth);

        // The text is hidden and faded back in only when the box grows by more than 146. Example:
        // growing from 146 to 400 is a difference of 254, so the fade runs. Smaller growth, or any
        // shrink, skips it.
        if (toWidth - fromWidth > miniWidth)
        {
            // A CanvasGroup is added if missing, so its alpha can hide the text straight away.
            var cg = m_ContentText.GetComponent<CanvasGroup>();
            if (cg == null)
            {
                cg = m_ContentText.gameObject.AddComponent<CanvasGroup>();
            }
            cg.alpha = 0;
            AY_Tween.UGUIFadeTo(m_ContentText.gameObject, AY_Tween.Hash("time", 0.1f, "alpha", 1));
        }

        AY_Tween.ValueTo(gameObject, AY_Tween.Hash("time", 0.3f, "from", fromWidth, "to", toWidth, "easetype", AY_Tween.EaseType.easeOutBack, "onupdate", "OnValueUpdate"));
    }
}
