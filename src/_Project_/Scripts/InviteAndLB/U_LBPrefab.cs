/*
 * One leaderboard row. Update shows the row, reads the friend's level, and shows the score for
 * that level. It writes the name, or "You" for AY_Facebook.me, along with the rank and cup, then
 * downloads the picture on the row itself.
 */
using System.Collections;
using RalbeVex.Public;
using UnityEngine;
using UnityEngine.UI;

public class U_LBPrefab : MonoBehaviour
{
    FBFriend aFriend;
    int rank=0;
    int level;

    public GameObject Content;

    public Text FBName ;
    public Text info ;
    public Text rankText ;

    public Image pic;
    public Image cap;
    public Sprite unknowperson;
    public Sprite[] cupSprites = new Sprite[] { };

    public static void Update(U_LBPrefab temp, FBFriend friend, int rank)
    {
        SetActive(temp, true);
        SetInfo(temp, friend);
        SetNameRankCup(temp, rank);
        temp.StartCoroutine(SetPic(temp));
    }

    public static void SetInfo(U_LBPrefab temp, FBFriend friend)
    {

        temp.aFriend = friend;
        // If Level is not an integer, TryParse leaves level at 0.
        int.TryParse(friend.property["Level"],out temp.level);

        int score = 0;
        GameApp.levelMgr.ScoreGetByLevel(temp.level,out score);

        temp.info.text = AY_Localization.GetText( "LeaderBoardScore")+ score ;
    }

    static void SetNameRankCup(U_LBPrefab temp, int rank)
    {
        if (temp.aFriend != AY_Facebook.me)
        { temp.FBName.text = temp.aFriend.name; }
        else { temp.FBName.text = "You"; }

        // Names longer than 14 characters are cut to 13 plus "...", after the "You" substitution.
        if (temp.FBName.text.Length > 14)
        {
            temp.FBName.text = temp.FBName.text.Substring(0, 13) + "...";
        }

        temp.rank = rank;

        // Ranks start at 1: rank 2 uses cupSprites[1], and a rank past the array length gets a
        // null sprite. Ranks of 4 and above hide the cup.
        if (rank < 4)
        { 
            temp.cap.enabled= true;
            temp.cap.sprite = rank<= temp.cupSprites.Length ? temp.cupSprites[rank - 1]:null;
        }
        else { temp.cap.enabled = false; }

        temp.rankText.text = temp.rank.ToString();
    }

    static IEnumerator SetPic(U_LBPrefab temp)
    {
        WWW picWWW = new WWW(temp.aFriend.picUrl);
        while (!picWWW.isDone)
        { yield return new WaitForSeconds(1); }
        Texture2D picTexture = picWWW.texture;
        Rect textureRect = new Rect(0, 0, picTexture.width, picTexture.height);
        temp.pic.sprite = Sprite.Create(picTexture, textureRect, new Vector2(0.5f, 0.5f));
        // The sprite is built first, then replaced by the fallback picture if the request reported
        // an error.
        if (!string.IsNullOrEmpty(picWWW.error))
        { temp.pic.sprite = temp.unknowperson; }
        picWWW.Dispose();
    }

    internal static void SetActive(U_LBPrefab temp, bool ifActive)
    {
        temp.gameObject.SetActive(ifActive);
    }
}
