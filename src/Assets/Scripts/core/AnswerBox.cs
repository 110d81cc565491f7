/*
 * One letter cell of the answer area. Init sets its text, style and size and clears it to state 0.
 * The To* methods change the state and call ShowState, which takes the background sprite, text and
 * colour for that state from the style. ToOpen may add a scale pop and ToRepeat a short flash in
 * the style's repeat look; both run as coroutines on this object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 答题区的一个字母格
/// state: 0 空格, 1 已提示, 2 已揭晓, 3 非字母(标点/空格)
/// </summary>
public class AnswerBox : MonoBehaviour
{
    [SerializeField]
    private Text m_CharText;

    [SerializeField]
    private Image m_Bg;

    private const float POP_SCALE = 1.2F;
    private const float POP_TIME = 0.2F;
    private const float REPEAT_TIME = 0.3F;

    public int CharIndex = -1;
    public int CharIndexOfAll = -1;
    public int WordIndex = -1;
    public int state = 0;

    private string m_Char;
    private CoreController.AnswerCharStyle m_Style;
    private Coroutine m_RepeatCoroutine;

    public void Init(string c, int mapSize, CoreController.AnswerCharStyle style, Vector2 size)
    {
        m_Char = c;
        m_Style = style;
        state = 0;

        GetComponent<RectTransform>().sizeDelta = size;
        m_Bg.GetComponent<RectTransform>().sizeDelta = size;
        m_CharText.fontSize = style.fontSize;
        // Resets any scale a pop left behind when the cell is reused.
        transform.localScale = Vector3.one;
        ShowState();
    }

    public void ToOpen(bool useAnim, bool hintedFirst, string value)
    {
        // A null value keeps the letter set by Init or an earlier call.
        if (value != null)
        {
            m_Char = value;
        }
        state = 2;
        ShowState();

        // hintedFirst: 先把已提示的字母翻开，其余字母落入时再弹一下
        if (useAnim && !hintedFirst && gameObject.activeInHierarchy)
        {
            // The active check comes first because Unity will not start a coroutine on an inactive
            // object.
            StartCoroutine(Pop());
        }
    }

    public void ToHinted(string w)
    {
        if (w != null)
        {
            m_Char = w;
        }
        state = 1;
        ShowState();
    }

    public void ToRevealed(string w)
    {
        if (w != null)
        {
            m_Char = w;
        }
        state = 2;
        ShowState();
    }

    public void ToRepeat()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        // Stopping the running flash restarts its timer, so repeated calls keep the flash on for
        // REPEAT_TIME after the last one.
        if (m_RepeatCoroutine != null)
        {
            StopCoroutine(m_RepeatCoroutine);
        }
        m_RepeatCoroutine = StartCoroutine(RepeatFlash());
    }

    public void SetInactiveDisplay()
    {
        state = 3;
        ShowState();
    }

    private void ShowState()
    {
        // State 3 cells show no background, only their text.
        m_Bg.enabled = state != 3;
        if (state == 0)
        {
            m_Bg.sprite = m_Style.background;
            m_CharText.text = string.Empty;
            m_CharText.color = m_Style.textColor;
        }
        else if (state == 1)
        {
            m_Bg.sprite = m_Style.hintedBackground;
            m_CharText.text = m_Char;
            m_CharText.color = m_Style.hintedTextColor;
        }
        else if (state == 2)
        {
            m_Bg.sprite = m_Style.revealedBackground;
            m_CharText.text = m_Char;
            m_CharText.color = m_Style.revealedTextColor;
        }
        else
        {
            // An inactive cell shows its character unless it is null or the level's placeholder
            // character.
            m_CharText.text = (m_Char == null || m_Char == LevelInfo.NULL_CHAR.ToString()) ? string.Empty : m_Char;
            m_CharText.color = m_Style.inactiveTextColor;
        }
    }

    private IEnumerator Pop()
    {
        float t = 0F;
        while (t < POP_TIME)
        {
            // Scale falls from 1.2 to 1 over 0.2 s; at t = 0.1 s it is 1.1.
            transform.localScale = Vector3.one * Mathf.Lerp(POP_SCALE, 1F, t / POP_TIME);
            yield return null;
            t += Time.deltaTime;
        }
        transform.localScale = Vector3.one;
    }

    private IEnumerator RepeatFlash()
    {
        m_Bg.sprite = m_Style.repeatBackground;
        m_CharText.color = m_Style.repeatTextColor;
        yield return new WaitForSeconds(REPEAT_TIME);
        m_RepeatCoroutine = null;
        // Restores the look of whatever state the cell is in now, which may have changed during
        // the flash.
        ShowState();
    }
}
