/*
 * Setting text turns null into empty, then pushes a changed value to the Text component and to
 * onValueChanged. Focus is only a flag that ActivateInputField and DeactivateInputField switch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// 简单输入框：键盘输入写进 text，text 变化时回调 onValueChanged；只有激活时才接收键盘输入
public class SimpleInput : MonoBehaviour
{
    public Text textComponent;
    public Action<string> onValueChanged;

    private string m_Text = string.Empty;
    private bool m_IsFocused;

    public bool isFocused
    {
        get { return m_IsFocused; }
    }

    public string text
    {
        get
        {
            return m_Text;
        }
        set
        {
            value = value ?? string.Empty;
            // Setting the same value again fires no callback, so a handler that writes back the
            // current text does not loop.
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            if (textComponent != null)
            {
                textComponent.text = value;
            }
            if (onValueChanged != null)
            {
                onValueChanged(value);
            }
        }
    }

    public void ActivateInputField()
    {
        m_IsFocused = true;
    }

    public void DeactivateInputField(bool clearSelection)
    {
        m_IsFocused = false;
    }
}
