/*
 * Announcement dialog whose Go button closes it and then acts on the inspector-chosen m_GoItem.
 * CreatePuzzle opens the puzzle-creation screen, DailyPuzzle enters the daily puzzle, and None
 * only closes the dialog. GoDailyPuzzle tracks the entry and saves the top reached daily level. It
 * then starts play in Daily mode if the current daily level is effective, or shows the failure
 * dialog otherwise.
 */
using SYVORIX.UIFrame;
using RalbeVex.Public;
using UnityEngine;

public class NewVersionDialog : AY_DialogView
{
    public enum GoItem
    {
        None,
        CreatePuzzle,
        DailyPuzzle,
    }

    [SerializeField] GoItem m_GoItem;

	public override void OnInit()
	{
		AY_ViewUtil.TransformFullParent(rectTransform);
		
		base.OnInit();
	}
	
	protected override void InitButton()
	{
		BtnActions.Add("btn_Go", BtnGo);
		
		base.InitButton();
	}

    void GoDailyPuzzle()
    {
        AY_GTA.TrackeventDailyLevelEnter(GameApp.player.GetDailyLevelState(), "HomeScreen");

        GameApp.player.SaveDailyTopReachedLevel();

        if (GameApp.levelMgr.IsEffectiveDailyLevel == true)
        {
            GameApp.Mode = GameMode.Daily;
            AY_ViewManager.main.GotoScreenForward("PlayGroundScreen");
        }
        else
        {
            AY_ViewManager.main.PopupDialogByDef("DailyFailedDialog");
        }
    }

	void BtnGo()
	{
		viewManager.CloseCurrDialogByDef();

        if (m_GoItem == GoItem.CreatePuzzle)
        {
            viewManager.GotoScreenForward("CreatePuzzleScreen");
        }
        else if (m_GoItem == GoItem.DailyPuzzle)
        {
            GoDailyPuzzle();
        }
    }
}
