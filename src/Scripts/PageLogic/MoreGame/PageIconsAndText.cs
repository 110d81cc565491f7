/*
 * Inspector data for a paged view: the page dot images, their on and off sprites, and the title
 * and body texts with their key prefix.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageIconsAndText : MonoBehaviour {
    public enum TeachType {Teach,Stuck,Swipe };
    public string TextTpye;
    public Image[] PageIcon;
    public Sprite PageIconOn;
    public Sprite PageIconOff;

    public Text Title;

    public Text Contenet;

    public Image[] ContentImages = new Image[] { };
}
