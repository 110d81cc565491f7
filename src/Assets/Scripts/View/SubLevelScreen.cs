/*
 * Lists the sub-levels of the player's selected pack in a grid. OnLoad parses a LevelInfo for each
 * sub-level and picks a scroll position from the player's top progress. It then builds the grid
 * either at once or after the thumbnails of one visible window have been fetched. Update holds
 * back onLoadUpdated until thumbnailsCached is set, so the load is not reported finished while
 * thumbnails are pending. When the entry animation is enabled, the grid stays transparent and the
 * screen disabled until PlayItemsAnim runs after m_ItemsAnimDelay. Clicking an item stores its
 * 1-based sub-level and opens the play screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using SYVORIX;
using SYVORIX.UIFrame;
using RalbeVex.Public;

public class SubLevelScreen : AY_ScreenView 
{
	/// <summary>
	/// Selects each grid item's description: the level's trace text or the progress string from
	/// GetLevelProgress.
	/// </summary>
	public enum DescContent
	{
		Progress,
		Trace,
	}

	[SerializeField]
	private AY_GridView m_GridView;

	[SerializeField]
	private bool m_CacheThumbnail;

	[SerializeField]
	private Image m_PackImage;

	[SerializeField]
	private Text m_TitleText;

	[SerializeField]
	private DescContent m_DescContent;

	[SerializeField]
	private bool m_PlayItemsAnimOnEnter = true;

	[SerializeField]
	private float m_ItemsAnimDelay = 0.3f;

	/// <summary>
	/// Size of the thumbnail window that CacheThumbnails fetches before the grid is built.
	/// </summary>
	[SerializeField]
	private int m_InViewItemCount = 9;

	[SerializeField]
	private string m_PackScreenName = "MainLevelScreen";

	private LevelInfo[] levelsInfo;
	private int scrollPos;
	private bool thumbnailsCached;

	LevelMgr levelMgr
	{
		get{
			return GameApp.levelMgr;
		}
	}

	Player player
	{
		get{
			return GameApp.player;
		}
	}

	public override void OnInit()
	{
		base.OnInit();
		m_GridView.Init();
	}

	public override void OnLoad(object args)
	{		
		base.OnLoad(args);

		if(m_TitleText != null)
		{
			m_TitleText.text = GameApp.levelMgr.GetMainLevelTitle(player.SelectedMainLevel);
		}

		SetPackImage();

		// The per-item enter animation stays off while InitGridView adds items; OnEnterEnd turns
		// it back on.
		m_GridView.autoItemEnterAnim = false;

		int packIndex = player.SelectedMainLevel;
		// Packs are 1-based in the player data and 0-based in levelMgr.packs.
		int subLevelCount = levelMgr.packs[packIndex - 1].levelCount;
		levelsInfo = new LevelInfo[subLevelCount];
		for(int i = 0; i < subLevelCount; i++)
		{
			int subIndex = i + 1;
			int level = levelMgr.ConvertToLevel(packIndex, subIndex);
			LevelInfo levelInfo = new LevelInfo();
			levelInfo.FromJson(levelMgr.GetLevelInfo("levels", level));
			levelsInfo[i] = levelInfo;
		}

		// In the pack that holds the player's top progress, scroll to the top sub-level as a
		// 0-based index; in any other pack, use the level count.
		if(packIndex == player.TopMainLevel)
		{
			scrollPos = player.TopSubLevel - 1;
		}
		else
		{
			scrollPos = levelMgr.packs[packIndex - 1].levelCount;
		}

		Action delayedCallback = ()=>{
			if(m_PlayItemsAnimOnEnter)
			{
				m_GridView.alpha = 0;
				SetDisable();
			}

			InitGridView();
		};

		// Without caching, thumbnailsCached is set at once so that Update can report the load.
		if(!m_CacheThumbnail)
		{
			thumbnailsCached = true;
			delayedCallback();
		}
		else
		{
			CacheThumbnails(delayedCallback);
		}
	}

	public override void OnUnload()
	{
		base.OnUnload();

		if(m_CacheThumbnail)
		{
			LevelThumbnailCreater.instance.ClearCache();	
		}

		m_GridView.onItemPointerClick.RemoveListener(OnGridItemClick);
	}

	public override void OnEnterBegin()
	{
		base.OnEnterBegin();
		m_GridView.scrollEnabled = false;

		if(m_PlayItemsAnimOnEnter)
		{
			StartCoroutine(PlayItemsAnim());
		}
	}

	public override void OnEnterEnd()
	{
		m_GridView.scrollEnabled = true;
		m_GridView.autoItemEnterAnim = true;
		base.OnEnterEnd();
	}

	void CacheThumbnails(Action cachedCallback)
	{
		int cacheCount = m_InViewItemCount; 
		cacheCount = Mathf.Min(cacheCount, levelsInfo.Length);
		int idx = scrollPos;			
		// The window starts at scrollPos but is clamped to fit inside the list. Example: with 20
		// levels, 9 in view and scrollPos 20, idx is min(11, 20) = 11, which fetches items 11 to
		// 19. With 5 levels, cacheCount becomes 5 and idx 0.
		idx = Mathf.Max(0, Mathf.Min(levelsInfo.Length - cacheCount, idx));

		int cmplCount = 0;
		// Counts completed fetches; the last one builds the grid and then lets Update report the
		// load.
		Action<Sprite> onCompleted  = (Sprite sp)=>{
			cmplCount++;
			if(cmplCount >= cacheCount)
			{
				cachedCallback();
				thumbnailsCached = true;
			}
		};
		for(int i=idx; i<idx+cacheCount; i++)
		{
			LevelThumbnailCreater.instance.FetchThumbnail(levelsInfo[i].queue, levelsInfo[i].mapSize, true, onCompleted);
		}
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
		int packIndex = player.SelectedMainLevel;
		int subLevelCount = levelMgr.packs[packIndex - 1].levelCount;
		for(int i = 0; i < subLevelCount; i++)
		{
			int subIndex = i + 1;
			int level = levelMgr.ConvertToLevel(packIndex, subIndex);
			LevelInfo levelInfo = levelsInfo[i];

			float bgWidth = RalbeVex.Public.AY_Utils.GetCanvasRoot().GetComponent<RectTransform>().rect.width;

			Hashtable itemParam = new Hashtable();
			itemParam["level"] = levelInfo;
			// progressState is 2 for every sub-level of a pack before the top pack; otherwise it
			// comes from comparing with TopSubLevel: 2 below, 1 equal, 0 above. Example with top
			// pack 3 and top sub 4: in pack 3, sub 2 gets 2, sub 4 gets 1 and sub 6 gets 0.
			if(packIndex < player.TopMainLevel)
			{
				itemParam["progressState"] = 2;
			}
			else if(subIndex < player.TopSubLevel)
			{
				itemParam["progressState"] = 2;
			}
			else if(subIndex > player.TopSubLevel)
			{
				itemParam["progressState"] = 0;
			}
			else
			{
				itemParam["progressState"] = 1;
			}
			itemParam["bgWidth"] = bgWidth;

			// The boolean argument is true for every item of an earlier pack and, from the top
			// pack on, only up to TopSubLevel.
			m_GridView.AddItem(string.Format(AY_Localization.GetText("SubLevel1"), subIndex), 
				null, 
				(m_DescContent == DescContent.Trace)? levelInfo.trace : GetLevelProgress(level), 
				packIndex >= player.TopMainLevel? subIndex <= player.TopSubLevel : true,
				itemParam);			
		}

		m_GridView.ScrollTo(scrollPos);

		// Added each time the grid is built and removed in OnUnload.
		m_GridView.onItemPointerClick.AddListener(OnGridItemClick);
	}

	string GetLevelProgress(int level)
	{
		string retStr; 
		bool isComplete = false;
		int useHintMax = 0;
		int pack,sub;
		levelMgr.ConvertToPackAndSubLevel(level, out pack, out sub);
        GameApp.player.HintGetLevelUsedCount(pack, sub, out isComplete, out useHintMax);
		retStr = isComplete ? AY_Localization.GetText("SubLevelA1") : AY_Localization.GetText("SubLevelA2");
        // Zero hints adds nothing; exactly one uses the SubLevel3 text, and any other count uses
        // SubLevel2.
        if(useHintMax != 0)
		{
            if(useHintMax != 1)
            {
			retStr += "   " + string.Format(AY_Localization.GetText("SubLevel2"), useHintMax);
            }
            else
            {
                retStr += "   " + string.Format(AY_Localization.GetText("SubLevel3"), useHintMax);
            }
		}
		
		return retStr;
	}
	
	void SetPackImage()
	{
		if(m_PackImage != null)
		{
			int mainLevel = GameApp.player.SelectedMainLevel;
			// Zero-pads the pack number to three digits for packs below 100; for example 7 gives
			// LevelIconSmall/007 and 12 gives LevelIconSmall/012.
			string path = mainLevel > 9 ? 
				"GameSprite/LevelIconSmall/0" + mainLevel : "GameSprite/LevelIconSmall/00" + mainLevel;
			
			m_PackImage.enabled = true;
			m_PackImage.sprite = Resources.Load<Sprite>(path);
		}
	}

	/// <summary>
	/// Does not call the base Update. It raises onInitUpdated once, and raises onLoadUpdated only
	/// once thumbnailsCached is also true.
	/// </summary>
	protected override void Update()
	{
		if(onInitInvoked)                                                          
        {                                                                      
            onInitUpdated.Invoke(this);     
			onInitInvoked = false;
        }

		if(onLoadInvoked && thumbnailsCached)                                                              
        {                                                                      
            onLoadUpdated.Invoke(this);                                               
			onLoadInvoked = false;
        }
	}

	protected override void InitButton()
	{
		BtnActions.Add("btn_Back", BtnBack);

		BtnActions.Add("btn_AndroidBack", BtnBack);

		base.InitButton();
	}

    private void OnGridItemClick(AY_GridView.GridItem item)
    {
        AY_AudioMgr.PlaySound("OnButtonClick");

        // itemIndex is 0-based, while SelectedSubLevel is 1-based.
        GameApp.player.SelectedSubLevel = item.itemIndex + 1;
        GameApp.Mode = GameMode.Normal;
		viewManager.GotoScreen("PlayGroundScreen", GetEffectParam("PlayGroundScreen", viewName, SCREEN_FORWARD));
    }

	#region -=Button Callbacks
	private void BtnBack()
	{
		viewManager.GotoScreen(m_PackScreenName, GetEffectParam(m_PackScreenName, viewName, SCREEN_BACK));

	}

	#endregion
}
