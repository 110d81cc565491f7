/*
 * Resizes m_AnswerBg around the view's lifecycle. On load and at the end of entering, it sets the
 * offsets to reach 100 left and right, 400 below and 100 above its anchors. When exit begins, and
 * only if m_IsChangeEnd is set, it shrinks to its anchors with 10 extra below.
 */
using SYVORIX.UIFrame;
using UnityEngine;

public class PlayAttachment : MonoBehaviour, IAY_ViewAttachment
{
    [SerializeField]
    private RectTransform m_AnswerBg;

    [SerializeField]
    private bool m_IsChangeEnd = true;

    void Start()
    {

    }

    void OnViewLoad(object args)
    {
        m_AnswerBg.offsetMin = new Vector2(-100f, -400f);
        m_AnswerBg.offsetMax = new Vector2(100f, 100f);
    }

    void OnViewEnterEnd()
    {
        m_AnswerBg.offsetMin = new Vector2(-100f, -400f);
        m_AnswerBg.offsetMax = new Vector2(100f, 100f);
    }

    void OnViewExitBegin()
    {
        // When m_IsChangeEnd is false, exit leaves the enlarged offsets in place.
        if (m_IsChangeEnd)
        {
            m_AnswerBg.offsetMin = new Vector2(0f, -10f);
            m_AnswerBg.offsetMax = new Vector2(0f, 0f);
        }
    }
}
