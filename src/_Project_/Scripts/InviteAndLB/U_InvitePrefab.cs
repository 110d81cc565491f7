/*
 * One row of a friend invite list. Init connects the row's select toggle. Update fills the row for
 * a friend: it shows the row, writes the name, starts the picture download on the row itself, and
 * clears the selection each time.
 */
using RalbeVex.Public;
using SYVORIX;
using SYVORIX.UIFrame;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class U_InvitePrefab:MonoBehaviour
{
    [HideInInspector]
    public FBFriend aFriend;
    public GameObject Content;
    public U_InviteToggle selectToggle;
    public Text FBName;
    public Image pic;

    public static void Init(U_InvitePrefab temp)
    {
        U_InviteToggle.Init(temp.selectToggle);
    }

    public static void Update(U_InvitePrefab temp, FBFriend aFriend)
    {
        SetActive(temp, true);
        temp.aFriend = aFriend;
        SetName(temp);
        temp.StartCoroutine(SetPic(temp));
        U_InviteToggle.SetSelected(temp.selectToggle, false);
    }

    public static void SetActive(U_InvitePrefab temp,bool ifActive)
    {
        temp.gameObject.SetActive(ifActive);
    }

    static void SetName(U_InvitePrefab temp)
    {
        temp.FBName.text = temp.aFriend.name;
        if (temp.FBName.text.Length > 14)
        {
            // Names longer than 14 characters keep 13 and gain "...", so a 20-character name shows
            // as 16 characters.
            temp.FBName.text = temp.FBName.text.Substring(0, 13) + "...";
        }
    }

    static IEnumerator SetPic(U_InvitePrefab temp)
    {
        WWW picWWW = new WWW(temp.aFriend.picUrl);
        // Checks once a second until the download finishes. It then builds a sprite with a centred
        // pivot from the whole texture and releases the request.
        while (!picWWW.isDone)
        { yield return new WaitForSeconds(1); }
        Texture2D picTexture = picWWW.texture;
        Rect textureRect = new Rect(0, 0, picTexture.width, picTexture.height);
        temp.pic.sprite = Sprite.Create(picTexture, textureRect, new Vector2(0.5f, 0.5f));
        picWWW.Dispose();
    }

    public bool isSelected
    {
        get { return selectToggle.isSelected; }
    }

    void Update()
    {
    }
}
