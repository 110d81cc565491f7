/*
 * Holds one Text slot of a thumbnail layout and lets callers set its font size and character.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ThumbnailCharItem : MonoBehaviour {
	[SerializeField]
	private Text m_CharText;
	/// <summary>
	/// Stored and returned only; nothing here applies it to the Text.
	/// </summary>
	private Vector2 _preferredSize = Vector2.one;

	public float preferredWidth {
		get { return _preferredSize.x; }
	}

	public float preferredHeight {
		get { return _preferredSize.y; }
	}

	public void SetPreferredSize(Vector2 value) {
		_preferredSize = value;
	}

	public void SetFontSize(int value) {
		m_CharText.fontSize = value;
	}

	public void SetText(string t) {
		m_CharText.text = t;
	}
}
