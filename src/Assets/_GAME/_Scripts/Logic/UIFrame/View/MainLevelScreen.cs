/*
 * Shows a scrollable grid with one item per level pack, plus an optional "coming soon" item, and
 * opens SubLevelScreen for the chosen pack. OnInit loads the icons. OnLoad fills the grid and,
 * when the entry animation is on, hides the grid and disables input. OnEnterBegin starts a delayed
 * coroutine that shows the grid, plays the item animation and re-enables input. Each item's
 * userdata holds its PackInfo, a progressState of 0, 1 or 2 and a "done/total" progress string.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using RalbeVex.Public;
using SYVORIX;
using SYVORIX.UIFrame;

public class MainLevelScreen : AY_ScreenView
{
	/// <summary>
	/// Chooses whether the third placeholder of the localized description is the pack's level count
	/// or its score.
	/// </summary>
	public enum DescContent { SizeAndScore, SizeAndCount }

	[SerializeField]
	private AY_GridView m_GridView;
	[SerializeField]
	private DescContent m_DescContent;
	[SerializeField]
	private bool m_PlayItemsAnimOnEnter = true;
	[SerializeField]
	private float m_ItemsAnimDelay = 0.3f;
	[SerializeField]
	private bool m_HasComingSoon = true;

	/// <summary>
	/// Icons are matched to packs by index; packs beyond the array length get a null icon.
	/// </summary>
	private Sprite[] Icons;

	private LevelMgr levelMgr { get { return GameApp.levelMgr; } }
	private Player player { get { return GameApp.player; } }

	public override void OnInit()
	{
		base.OnInit();

		m_GridView.Init();

		Icons = Resources.LoadAll<Sprite>("GameSprite/LevelIcon/");
	}

	public override void OnLoad (object args)
	{
		base.OnLoad (args);

		// Turned off so items do not animate one by one while the grid is filled; OnEnterEnd turns
		// it back on.
		m_GridView.autoItemEnterAnim = false;
		if (m_PlayItemsAnimOnEnter)
		{
			m_GridView.alpha = 0;
			SetDisable();
		}
		InitGridView();
	}

	public override void OnUnload ()
	{
		base.OnUnload ();
		m_GridView.onItemPointerClick.RemoveListener(OnGridItemClick);
	}

	public override void OnEnterBegin ()
	{
		base.OnEnterBegin ();

		if (m_PlayItemsAnimOnEnter)
			StartCoroutine(PlayItemsAnim());
	}

	public override void OnEnterEnd ()
	{
		m_GridView.autoItemEnterAnim = true;
		base.OnEnterEnd ();
	}

	IEnumerator PlayItemsAnim()
	{
		yield return new WaitForSeconds(m_ItemsAnimDelay);
		m_GridView.alpha = 1;
		m_GridView.PlayItemsEnterAnim();
		SetEnable();
	}

	void InitGridView()
	{
		PackInfo[] packs = GameApp.levelMgr.packs;
		for (int i = 0; i < packs.Length; i++)
		{
			// Pack numbers are 1-based to match player.TopMainLevel, so with i = 0 the pack number
			// is 1.
			int mainLevel = i + 1;
			string desc = AY_Localization.GetText("MainLevelItemDesc");
			if (m_DescContent == DescContent.SizeAndCount)
				desc = string.Format(desc, packs[i].size.x, packs[i].size.y, packs[i].levelCount);
			else
				desc = string.Format(desc, packs[i].size.x, packs[i].size.y, packs[i].score);
			
			Hashtable userdata = new Hashtable();
			userdata["pack"] = packs[i];
			// Catches the last pack (pack number >= packCount) once TopLevel is past every level,
			// and shows it as complete. For example, with packCount 5 the pack at i = 4 qualifies.
			if (mainLevel >= levelMgr.packCount && player.TopLevel > levelMgr.levelCount)
			{
				userdata["progressState"] = 2;
				userdata["progress"] = packs[i].levelCount + "/" + packs[i].levelCount;
			}
			else if (mainLevel < player.TopMainLevel)
			{
				userdata["progressState"] = 2;
				userdata["progress"] = packs[i].levelCount + "/" + packs[i].levelCount;
			}
			else if (mainLevel > player.TopMainLevel)
			{
				userdata["progressState"] = 0;
				userdata["progress"] = "0/" + packs[i].levelCount;
			}
			else
			{
				userdata["progressState"] = 1;
				userdata["progress"] = player.TopSubLevel + "/" + packs[i].levelCount;
			}

			m_GridView.AddItem(
				packs[i].title,
				Icons.Length > i ? Icons[i] : null,
				desc,
				i + 1 <= player.TopMainLevel,
				userdata);
		}
		// The click handler recognizes this item by its caption, so both strings must match.
		if (m_HasComingSoon)
			m_GridView.AddItem("coming soon", null, null, true, null);

		// Scrolls to the current pack's 0-based index.
		m_GridView.ScrollTo(player.TopMainLevel - 1, false, 0);
		// Added on every load and removed in OnUnload, so loads and unloads must pair up or clicks
		// fire twice.
		m_GridView.onItemPointerClick.AddListener(OnGridItemClick);
	}

	void OnGridItemClick(AY_GridView.GridItem item)
	{
		if (item.caption == "coming soon")
			return;
		
		AY_AudioMgr.PlaySound("OnButtonClick");
		// Converts the 0-based grid index into the 1-based pack number.
		player.SelectedMainLevel = item.itemIndex + 1;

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
