/*
 * Builds a grid with one item per pack-size group and opens SubLevelScreen when a pack inside a
 * group is clicked. The grid is filled by a coroutine a few frames after OnLoad. Scrolling is
 * turned off after the initial scroll and turned back on in OnEnterEnd. Pack numbers run
 * continuously across all groups.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using RalbeVex.Public;
using SYVORIX;
using SYVORIX.UIFrame;

public class PackWithBoardScreen : AY_ScreenView
{
	[SerializeField]
	private AY_GridView m_GridView;

	private Sprite[] packIcons;
	private string[] packTitlesText;

	private LevelMgr levelMgr { get { return GameApp.levelMgr; } }
	private Player player { get { return GameApp.player; } }

	public override void OnInit()
	{
		base.OnInit();

		packIcons = Resources.LoadAll<Sprite>("GameSprite/LevelIcon/");
		// Split on '>' into one title per size group, read by the group index.
		packTitlesText = AY_Localization.GetText("PackBoardItemTitle").Split('>');
		m_GridView.Init();
	}

	public override void OnLoad (object args)
	{
		base.OnLoad (args);

		StartCoroutine(InitGridView(3));

	}

	public override void OnEnterEnd ()
	{
		m_GridView.autoItemEnterAnim = true;
		m_GridView.scrollEnabled = true;
		base.OnEnterEnd ();
	}

	IEnumerator InitGridView(int frameCount)
	{
		// Skips frameCount frames before filling; for example, 3 skips three frames.
		while (frameCount-- > 0)
			yield return null;

		m_GridView.autoItemEnterAnim = false;
		PackSizeInfo[] packSizes = levelMgr.packSizes;
		int sizeUnlocked = levelMgr.GetPackSizeUnlocked(player.TopLevel);
		int packUnlocked = levelMgr.GetPackUnlocked(player.TopLevel);
		int pack = 0;
		for (int i = 0; i < packSizes.Length; i++)
		{
			PackSizeInfo packSize = packSizes[i];
			string title = packTitlesText[i];

			string count = string.Format(AY_Localization.GetText("PackBoardItemPacksCount"), packSize.value.x);
			List<Hashtable> list = new List<Hashtable>();
			foreach (PackInfo packInfo in packSize.packs)
			{
				// The counter is 1-based and runs across groups. With groups of 3 and 4 packs, the
				// second group's first pack is 4 and uses icon index 3.
				pack++;
				Hashtable hashtable = new Hashtable();
				hashtable["packInfo"] = packInfo;
				hashtable["icon"] = packIcons[pack - 1];
				hashtable["interactable"] = pack <= packUnlocked;
				hashtable["process"] = levelMgr.GetPackProcess(pack, player.TopLevel);
				list.Add(hashtable);
			}
			// Each group carries its packs' hashtables as userdata and is interactable only when
			// its index is below sizeUnlocked.
			m_GridView.AddItem(title, null, count, i < sizeUnlocked, list.ToArray());
		}
		m_GridView.ScrollTo(sizeUnlocked - 1, false, 0);
		// Waits two frames after ScrollTo before scrolling is disabled.
		yield return null;
		yield return null;
		m_GridView.scrollEnabled = false;
	}

	public void OnPackItemClick(int sizeIdx, int packIdx)
	{
		AY_AudioMgr.PlaySound("OnButtonClick");
		PackInfo packInfo = levelMgr.packSizes[sizeIdx].packs[packIdx];
		// Maps the group-local indices to the pack's overall index, then makes it 1-based for
		// SelectedMainLevel.
		player.SelectedMainLevel = levelMgr.GetPackIndex(packInfo) + 1;

		viewManager.GotoScreen("SubLevelScreen", GetEffectParam("SubLevelScreen", viewName, SCREEN_FORWARD));
	}

	protected override void InitButton()
	{
		BtnActions.Add("btn_Home", BtnHome);
		BtnActions.Add("btn_AndroidBack", BtnHome);

		base.InitButton();
	}

	void BtnHome()
	{
		viewManager.GotoScreen("HomeScreen", GetEffectParam("HomeScreen", viewName, SCREEN_BACK));
	}
}
