/*
 * Gives m_Target a pressed look while the pointer is down, chosen by m_Type: a uniform scale of
 * m_ScaleSize, a sprite swap plus moving every child down by m_moveDistance, or a colour change.
 * OnPointerUp undoes the change only when isPress shows a matching press, so children are moved
 * back up once per press.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// 按钮按下效果
public class ButtonEffect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
  public enum ButtonEffectType
  {
    Scale,
    ChangePic,
    ChangeColor,
  }

  [SerializeField] private GameObject m_Target;
  [SerializeField] private Sprite m_normalSprite;
  [SerializeField] private Sprite m_pressSprite;
  [SerializeField] private int m_moveDistance;

  [SerializeField] private ButtonEffectType m_Type;

  [SerializeField] private float m_ScaleSize = 1f;

  [SerializeField] private Color m_NormalCor = Color.white;
  [SerializeField] private Color m_PressCor = Color.white;

  /// <summary>
  /// Set only when m_Target exists at press time, so a release without a recorded press changes
  /// nothing.
  /// </summary>
  bool isPress = false;

  public void OnPointerDown(PointerEventData eventData)
  {
    if (m_Target != null)
    {
      if (m_Type == ButtonEffectType.Scale)
      {
        m_Target.transform.localScale = Vector3.one * m_ScaleSize;
      }
      else if (m_Type == ButtonEffectType.ChangePic)
      {
        Image targetImage = m_Target.transform.GetComponent<Image>();
        if (targetImage != null)
        {
          targetImage.sprite = m_pressSprite;
        }

        for (int i = 0; i < m_Target.transform.childCount; i++)
        {
          Transform child = m_Target.transform.GetChild(i);
          // Children shift in local units, and the release moves them back by the same amount, so
          // m_moveDistance must not change while the button is held.
          child.localPosition = new Vector2(child.localPosition.x, child.localPosition.y - m_moveDistance);
        }
      }
      else if (m_Type == ButtonEffectType.ChangeColor)
      {
        m_Target.GetComponent<Image>().color = m_PressCor;
      }
      isPress = true;
    }
  }
  public void OnPointerUp(PointerEventData eventData)
  {
    if ((m_Target != null) && isPress)
    {
      if (m_Type == ButtonEffectType.Scale)
      {
        // Release restores the scale to one, not to the scale the target had before the press.
        m_Target.transform.localScale = Vector3.one;
      }
      else if (m_Type == ButtonEffectType.ChangePic)
      {
        Image targetImage = m_Target.transform.GetComponent<Image>();
        if (targetImage != null)
        {
          targetImage.sprite = m_normalSprite;
        }

        for (int i = 0; i < m_Target.transform.childCount; i++)
        {
          Transform child = m_Target.transform.GetChild(i);
          child.localPosition = new Vector2(child.localPosition.x, child.localPosition.y + m_moveDistance);
        }
      }
      else if (m_Type == ButtonEffectType.ChangeColor)
      {
        m_Target.GetComponent<Image>().color = m_NormalCor;
      }
      isPress = false;
    }
  }


}
