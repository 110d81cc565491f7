/*
 * Shows the result after a sub-level is won. OnInit loads the localized title list and score
 * prefix. OnLoad takes a Player.LevelWinInfo from args and fills a random title, the pack icon, a
 * progress or replay message and a score, then decides whether the next button stays. On entry it
 * plays m_EnterBeginAudio and, if auto close is on, closes after m_WaitTime seconds.
 */
using RalbeVex.Public;
using System;
using UnityEngine;
using UnityEngine.UI;

public class WinSubLevelDialog : SYVORIX.UIFrame.AY_DialogView
{
    [SerializeField]
    private Text m_GradeText;

    [SerializeField]
    private Text m_InfoText;

    [NonSerialized]
    public string scoreFormat;

    [NonSerialized]
    public int scoreFrom;

    [NonSerialized]
    public int scoreTo;

    [SerializeField]
    private Text m_ScoreText;

    [SerializeField]
    private Image m_PackIconImage;

    [SerializeField]
    private GameObject m_NextBtn;

    [SerializeField]
    private bool m_LoadPackIcon = true;

    [SerializeField]
    private bool m_IsAutoClose = true;

    [SerializeField]
    private float m_WaitTime = 0.1f;

    [SerializeField]
    private string m_EnterBeginAudio = "AfterSub";

    private string[] titles;

    [NonSerialized]
    public Player.LevelWinInfo winInfo;

    public Text scoreText => m_ScoreText;

    private LevelMgr levelMgr => GameApp.levelMgr;

    public override void OnInit()
    {
        base.OnInit();
        SYVORIX.UIFrame.AY_ViewUtil.TransformFullParent(rectTransform);
        // The localized "WinSubLevel1" text holds several titles separated by '>'; UpdateView
        // picks one at random.
        titles = AY_Localization.GetText("WinSubLevel1").Split('>');
        scoreFormat = AY_Localization.GetText("WinSubLevel4");
    }

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        // UpdateWinInfo and UpdateNextBtnState both read this value, so args must be a
        // Player.LevelWinInfo.
        winInfo = args as Player.LevelWinInfo;
        UpdateWinInfo(winInfo);
        UpdateNextBtnState();
    }

    public override void OnEnterBegin()
    {
        base.OnEnterBegin();
        if (!string.IsNullOrEmpty(m_EnterBeginAudio))
        {
            RalbeVex.Public.AY_AudioMgr.PlaySound(m_EnterBeginAudio);
        }
    }

    public override void OnEnterEnd()
    {
        base.OnEnterEnd();
        if (m_IsAutoClose)
        {
            WaitForSecondsDo(m_WaitTime, () => NormalClose());
        }
    }

    #region InitButton

    protected override void InitButton()
    {
        BtnActions.Add("btn_AfterWinSub", OnAfterWinSubClick);
        base.InitButton();
    }

    #endregion InitButton

    private void UpdateWinInfo(Player.LevelWinInfo winInfo)
    {
        UpdateView(
            winInfo.IsNewLevel,
            winInfo.SelectedSubLevel,
            winInfo.SelectedMainLevel,
            levelMgr.GetMainLevelTitle(winInfo.SelectedMainLevel)
        );
    }

    private void UpdateNextBtnState()
    {
        // Only a first-time win that also completes the main level takes this branch. It hides the
        // next button and sets the auto-close flag that OnEnterEnd reads. Unless every level is
        // finished, it also schedules the main-win hint m_WaitTime + 1.5 seconds later (1.6 s with
        // the default 0.1).
        if (winInfo.IsNewLevel && winInfo.IsMainLevelFinished)
        {
            if (m_NextBtn != null)
            {
                m_NextBtn.SetActive(false);
            }

            if (!m_IsAutoClose)
            {
                m_IsAutoClose = true;
            }

            if (!winInfo.IsAllLevelFinished)
            {
                HintMgr.ShowWinMainHintMessage(m_WaitTime + 1.5f);
            }
        }
    }

    /// <summary>
    /// Uses the cached texture for path when there is one; otherwise it starts from the default
    /// texture and lets LoadTexture fill it by ref. The sprite spans the whole texture with a
    /// centred pivot, and the colour is set to opaque white.
    /// </summary>
    private void SetImageSprite(Image img, string path, bool setNativeSize = true)
    {
        var tex = StreamTextureLoader.FetchTexture(path);
        if (tex == null)
        {
            tex = StreamTextureLoader.GetTextureDefault();
            StreamTextureLoader.LoadTexture(path, ref tex, true, true);
        }

        img.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        if (setNativeSize)
            img.SetNativeSize();

        img.color = Color.white;
    }

    private void UpdateView(bool isNewLevel, int subLevel, int mainLevel, string mainLevelName)
    {
        m_GradeText.text = titles[UnityEngine.Random.Range(0, titles.Length)];

        if (m_PackIconImage != null && m_LoadPackIcon)
        {
            // Zero-pads the pack number to three digits: main level 5 gives
            // "GameSprite/PackIcon/005" and main level 12 gives "GameSprite/PackIcon/012".
            var packIconPath = mainLevel > 9 ? "GameSprite/PackIcon/0" + mainLevel : "GameSprite/PackIcon/00" + mainLevel;
            SetImageSprite(m_PackIconImage, packIconPath);
        }

        if (isNewLevel)
        {
            // Main levels are 1-based here. Example: sub level 3 of a 12-level pack gives 3 / 12 *
            // 100 = 25, shown as "25" in the WinSubLevelA1 text along with the pack title.
            var levelCount = levelMgr.packs[mainLevel - 1].levelCount;
            var percent = (float)subLevel / levelCount * 100;
            var speech = AY_Localization.GetText("WinSubLevelA1", string.Empty);
            m_InfoText.text = string.IsNullOrEmpty(speech) ? string.Empty : string.Format(speech, percent.ToString("0"), mainLevelName);

            levelMgr.ScoreGetByLevel(mainLevel, subLevel, out scoreFrom, out scoreTo);
            SetDistanceText(scoreFrom);
        }
        else
        {
            m_InfoText.text = AY_Localization.GetText("WinSubLevelA2");

            // A replayed level shows the score of the level before the player's top level, which
            // ConvertToLevel derives from TopMainLevel and TopSubLevel.
            var level = GameApp.levelMgr.ConvertToLevel(GameApp.player.TopMainLevel, GameApp.player.TopSubLevel);
            levelMgr.ScoreGetByLevel(level - 1, out scoreTo);
            SetDistanceText(scoreTo);
        }
    }

    private void SetDistanceText(int count)
    {
        if (m_ScoreText != null)
        {
            m_ScoreText.text = scoreFormat + count;
        }
    }

    private void OnAfterWinSubClick()
    {
        NormalClose();
    }
}
