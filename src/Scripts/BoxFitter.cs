/*
 * Keeps m_TargetTransform's bottom offset at m_BottomRatio of this rect's height whenever this
 * rect is resized, in edit mode too. With height 800 and ratio 0.1, offsetMin becomes (0, 80),
 * which also zeroes the left offset.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class BoxFitter : MonoBehaviour
{
  [SerializeField] private RectTransform m_TargetTransform;
  [SerializeField] private float m_BottomRatio = 0.1f;

  private void OnRectTransformDimensionsChange()
  {
    SetBottom();
  }

  private void SetBottom()
  {
    if (m_TargetTransform == null)
    {
      return;
    }

    RectTransform selfRect = transform as RectTransform;
    Vector2 size = selfRect.rect.size;

    m_TargetTransform.offsetMin = new Vector2(0, size.y * m_BottomRatio);
  }
}
