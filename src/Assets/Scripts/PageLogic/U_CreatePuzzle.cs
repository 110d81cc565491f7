/*
 * One cell of a puzzle grid. Set writes the cell's character. For "-" it hides the cell; otherwise
 * it shows the cell with the given background sprite and font size.
 */
using UnityEngine;
using UnityEngine.UI;

public class U_CreatePuzzle : MonoBehaviour
{
	public CharVector2	position;
	public Image		image;
	public Text			characterText;

	public string character
	{
		get
		{
			return characterText.text;
		}
	}

	public void Set(int size, string character, Sprite bottomImage, int fontSize)
	{
		// The text is stored even for "-", so the character property still reads "-" on a hidden
		// cell.
		characterText.text = character;
		if ("-" == character)
		{
			Close();
		} else
		{
			image.sprite = bottomImage;
			image.SetNativeSize();
			characterText.fontSize = fontSize;
			Open();
		}
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	public void Open()
	{
		gameObject.SetActive(true);
	}
}
