/*
 * Normalizes the typed ID, locks the dialog behind the loading HUD and fetches the puzzle. The
 * callback unlocks the dialog and the view manager and hides the HUD. It then either stores the
 * puzzle on the player and opens the play screen in Fetched mode, or shows why the fetch failed.
 */
using RalbeVex.Public;
using UnityEngine.UI;
using SYVORIX.UIFrame;

// 输入朋友分享的谜题 ID：取回谜题后进入游戏，取不到时显示原因
public class FetchPuzzleDialog : AY_DialogView
{
    public InputField PuzzleIDInputField;
    public Text MessageText;

    public override void OnInit()
    {
        base.OnInit();
        AY_ViewUtil.TransformFullParent(rectTransform);
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_FetchPuzzleGo", BtnFetchPuzzleGo);
        base.InitButton();
    }

    void BtnFetchPuzzleGo()
    {
        string puzzleID = PuzzleIDInputField.text.Trim().ToUpper();
        // An ID of only spaces does nothing and shows no message.
        if (puzzleID == string.Empty) return;
        MessageText.text = string.Empty;
        SetDisable();
        AY_ViewManager.SetLoadingHud(true, 0f);
        AY_Puzzle.FetchPuzzle(puzzleID, (ret, puzzleJson) =>
        {
            SetEnable();
            AY_ViewManager.main.SetEnable();
            AY_ViewManager.SetLoadingHud(false);
            if (ret == 0)
            {
                GameApp.player.fetchedPuzzleID = puzzleID;
                GameApp.player.fetchedPuzzle = new LevelInfo(puzzleJson);
                GameApp.Mode = GameMode.Fetched;
                viewManager.GotoScreen("PlayGroundScreen");
            }
            else
            {
                // Result 2 shows the network text; any other non-zero result shows FindPuzzle3.
                MessageText.text = AY_Localization.GetText(ret == 2 ? "NetUnreachable" : "FindPuzzle3");
            }
        });
    }
}
