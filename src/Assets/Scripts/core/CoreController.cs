/*
 * Runs one level of a letter-swipe word puzzle in Unity. Letter buttons sit on a circle, and the
 * player drags across them to spell a word. The spelled word is checked against the level's answer
 * slots and a word dictionary, and found words fill answer boxes laid out in one to three columns.
 * InitLevel parses the level JSON, sizes the answer layout, loads the saved progress string and
 * builds per-letter answer state, and InitAnswer and InitCharacters then build the visuals from
 * that state. Update polls for mouse-up to finish a swipe, and the right, repeat or error
 * coroutines animate the outcome, save progress through AY_Data and raise UnityEvents, while
 * hints, hidden words and a five-step guided tutorial share the same record and GuidIndex state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SimpleJSON;
using DG.Tweening.Core;
using AY_Tween = RalbeVex.Public.AY_Tween;
using AY_AudioMgr = RalbeVex.Public.AY_AudioMgr;
using AY_Data = RalbeVex.Public.AY_Data;
using AY_ItemMgr = RalbeVex.Public.AY_ItemMgr;
using AY_Localization = RalbeVex.Public.AY_Localization;
/// <summary>
/// 核心游戏逻辑
/// </summary>
public class CoreController : MonoBehaviour 
{
    #region param

    /// <summary>
    /// Its background sprites are replaced by InitSprites from the LayoutParam for the current map
    /// size, and its fontSize is picked from fontSizes by map size in SetCharButtonsInfo, so only
    /// colours, fontSizes and charDistance come from the Inspector.
    /// </summary>
    [SerializeField]
    private CharStyle m_CharStyle = new CharStyle();

    /// <summary>
    /// Sprites are replaced per level from m_AnswerLayoutParams[answerParamIndex], and fontSize is
    /// recomputed in SetAllAnswerBoxInfo as fontSizes[answerParamIndex] times the answer scale
    /// coefficient.
    /// </summary>
    [SerializeField]
    private AnswerCharStyle m_AnswerCharStyle = new AnswerCharStyle();

    /// <summary>
    /// Shared timings for the letter enter, reveal and fall coroutines; charRevealTime also delays
    /// the letter and word revealed events.
    /// </summary>
    [SerializeField]
    private TweenParam m_TweenParam = new TweenParam();

    [SerializeField]
    private AnimParam m_AnimParam = new AnimParam();

    /// <summary>
    /// Sprite for the invisible click mask that LayoutCharButtons adds when the map has 7 or more
    /// letters.
    /// </summary>
    [SerializeField]
    private UnityEngine.Sprite m_ClickShader;

    [SerializeField]
    private bool m_RestrictAnswerFsize;

    /// <summary>
    /// Filled with 7 buttons by Init; LayoutCharButtons later picks buttons out of it by the names
    /// "00".."06".
    /// </summary>
    [SerializeField]
    private CharButtonPool m_CharButtonPool;

    [SerializeField]
    private GameObject m_CharContainer;

    [SerializeField]
    private GameObject m_AnswerContainer;

    [SerializeField]
    private GameObject m_AnswerCharPrefab;

    /// <summary>
    /// Layer used as a temporary parent while buttons are re-sorted, and as the parent of the
    /// tutorial guide hand.
    /// </summary>
    [SerializeField]
    private Transform m_AnimLayer;

    [SerializeField]
    private GameObject m_GuideHandPrefab;

    [SerializeField]
    private Text m_TutorialBarText;

    [SerializeField]
    private GameObject m_CharRefreshImg;

    [SerializeField]
    private GameObject m_ShuffleBtn;

    [SerializeField]
    private GameObject m_HintGuidBtn;

    [SerializeField]
    private PromptBar m_TutorialPrompt;

    [SerializeField]
    private BezierPathGraphic m_PointLine;
    
    /// <summary>
    /// Indexed by mapSize - 1, so a 5-letter level uses "5-5" with a 158 x 158 charSize; the array
    /// must have an entry for every map size a level can use, and the button pool only holds 7.
    /// </summary>
    [SerializeField]
    private LayoutParam[] m_LayoutParams = new LayoutParam[]
    {
        new LayoutParam("1-1", new Vector2(10F, 10F)),
        new LayoutParam("2-2", new Vector2(416F, 416F)),
        new LayoutParam("3-3", new Vector2(272F, 272F)),
        new LayoutParam("4-4", new Vector2(196F, 196F)),
        new LayoutParam("5-5", new Vector2(158F, 158F)),
        new LayoutParam("6-6", new Vector2(126F, 126F)),
        new LayoutParam("7-7", new Vector2(110F, 110F))
    };

    [SerializeField]
    private Vector2 m_CharBoxSize = new Vector2(850F, 850F);

    /// <summary>
    /// Target total width, in layout units, that AdjustAnswerSize scales a multi-column answer area
    /// to before checking the height limit.
    /// </summary>
    [SerializeField]
    private int m_MaxAnswerBoxLength = 980;

    public LayoutParam[] layoutParams { get { return m_LayoutParams; } }

    /// <summary>
    /// Levels below this number never treat an unlisted dictionary word as a hidden word;
    /// GetRightAnswerIndex returns style 0 instead of 3 for them.
    /// </summary>
    [SerializeField]
    private int m_ExtraLimitLevel = 21;

    public int ExtraLimitLevel { get { return m_ExtraLimitLevel; } }

    /// <summary>
    /// Each entry is named "columns-lines" and AnswerLayoutParamIndex matches the first and last
    /// character of that name against the computed column and line counts; constructor arguments
    /// are name, maxCountInLine, answerSize and spacing. Index 0 is used for every single-column
    /// level.
    /// </summary>
    [SerializeField]
    private AnswerLayoutParam[] m_AnswerLayoutParams = new AnswerLayoutParam[]
    {
        new AnswerLayoutParam("1-1", 0, new Vector2(10F, 10F), new Vector2(0F, 0F)),
        new AnswerLayoutParam("2-2", 6, new Vector2(144F, 144F), new Vector2(166F, 0F)),
        new AnswerLayoutParam("2-3", 10, new Vector2(112F, 112F), new Vector2(130F, 136F)),
        new AnswerLayoutParam("2-4", 12, new Vector2(86F, 86F), new Vector2(96F, 104F)),
        new AnswerLayoutParam("2-5", 14, new Vector2(74F, 74F), new Vector2(81F, 93F)),
        new AnswerLayoutParam("2-6", 16, new Vector2(58F, 58F), new Vector2(65F, 69F)),
        new AnswerLayoutParam("2-7", 18, new Vector2(50F, 50F), new Vector2(54F, 62F)),
        new AnswerLayoutParam("2-8", 18, new Vector2(50F, 50F), new Vector2(54F, 62F)),
        new AnswerLayoutParam("3-6", 18, new Vector2(50F, 50F), new Vector2(54F, 62F)),
        new AnswerLayoutParam("3-7", 18, new Vector2(50F, 50F), new Vector2(54F, 62F)),
        new AnswerLayoutParam("3-8", 18, new Vector2(50F, 50F), new Vector2(54F, 62F)),
        new AnswerLayoutParam("3-9", 18, new Vector2(50F, 50F), new Vector2(54F, 62F))
    };
    public AnswerLayoutParam[] answerLayoutParams { get { return m_AnswerLayoutParams; } }

    /// <summary>
    /// Fixed scale for single-column levels with two answer lines; m_threeScale below serves three
    /// lines outside the tutorial.
    /// </summary>
    [SerializeField]
    private float m_twoScale = 1F;

    [SerializeField]
    private float m_threeScale = 1F;

    /// <summary>
    /// Gap between boxes inside one answer line, as a fraction of the box width; 0.05 on a 74-wide
    /// box gives 3.7.
    /// </summary>
    [SerializeField]
    private float m_AnswerSpaceXCoe = 0.05f;

    /// <summary>
    /// Gap between answer columns as a fraction of the box width; copied into answerSizeXCoe per
    /// level, which CalcAnswerLayout raises to 1 for levels of 11 to 14 words.
    /// </summary>
    [SerializeField]
    private float m_AnswerSizeXCoe = 0.5f;
    private float answerSizeXCoe;

    public TweenParam tweenParam { get { return m_TweenParam; } }

    /// <summary>
    /// Sound callbacks supplied from outside; each is invoked only when non-null, through the
    /// Audio* helpers near the end of the class.
    /// </summary>
    [NonSerialized]
    public System.Action<int> CharPressedSoundAction;
    [NonSerialized]
    public System.Action<int, bool> WordRightSoundAction;
    [NonSerialized]
    public System.Action<int> WordRepeatSoundAction;
    [NonSerialized]
    public System.Action<int> WordErrorSoundAction;
    [NonSerialized]
    public UnityEvent onStuck = new UnityEvent();

    /// <summary>
    /// Raised on every third consecutive single-letter tap outside the tutorial; see OnErrorAnswer.
    /// </summary>
    [NonSerialized]
    public UnityEvent onCharClickOver = new UnityEvent();
    [NonSerialized]
    public UnityEvent onWordRight = new UnityEvent();
    [NonSerialized]
    public UnityEvent onLevelUp = new UnityEvent();
    [NonSerialized]
    public UnityEvent onPressLengthError = new UnityEvent();
    [NonSerialized]
    public UnityEvent onPressedStrChanged = new UnityEvent();
    [NonSerialized]
    public UnityEvent onPressedStrDisAble = new UnityEvent(); 
    [NonSerialized]
    public UnityEvent onFindHideWordRepeat = new UnityEvent();
    [NonSerialized]
    public UnityEvent onFindHideWord = new UnityEvent();

    /// <summary>
    /// Raised from HandleCharIntoBoxTween charRevealTime seconds after each letter of a found word
    /// is opened; the word event fires together with the last letter.
    /// </summary>
    [NonSerialized]
    public WordRevealedEvent onWordRevealed = new WordRevealedEvent();
    [NonSerialized]
    public LetterRevealedEvent onLetterRevealed = new LetterRevealedEvent();

    public bool IsTutorialLevel
    {
        get { return isTutorialLevel; }
        set { isTutorialLevel = value; }
    }

    #endregion

    #region Member

    /// <summary>
    /// Selects which AY_Data key the progress record is saved and loaded under.
    /// </summary>
    [NonSerialized]
    public GameMode gameMode = GameMode.Easy;//标记当前关卡样式
    [NonSerialized]
    public bool isNewLevel = false;
    /// <summary>
    /// Counts finished swipes since the last InitLevel, right or wrong, including single taps.
    /// </summary>
    [NonSerialized]
    public int TryPressCount = 0;

    /// <summary>
    /// True from the first pressed letter until the result coroutine finishes; while set,
    /// pointer-enter extends the current swipe instead of starting one.
    /// </summary>
    private bool isMoving;
    private Coroutine enterAnimCoroutine;
    private bool isTutorialLevel;

    /// <summary>
    /// Index into m_AnswerLayoutParams and AnswerCharStyle.fontSizes, set by
    /// AnswerLayoutParamIndex.
    /// </summary>
    [NonSerialized]
    public int answerParamIndex;
    /// <summary>
    /// Words per answer column; see CalcAnswerLayout for how it is derived from the word count.
    /// </summary>
    [NonSerialized]
    public int answerLineCount;
    private int answerColumnCount;

    /// <summary>
    /// Board letters in a single row: map[0, i] holds the letter of the button named "0" + i,
    /// filled from levelInfo.queue in CreateMap.
    /// </summary>
    private char[,] map;

    private RectTransform guideHand;
    private Transform handImage;
    /// <summary>
    /// Per answer word, the cell path computed by LevelFactory for the tutorial; only each cell's y
    /// (the button column) is compared when deciding which buttons stay enabled.
    /// </summary>
    private List<List<CharVector2>> tutorialSln;
    private Coroutine simulateCoroutine;
    public Coroutine handClickCoroutine;

    /// <summary>
    /// Layout objects built by GenerateAnswerBoxes; answerBoxes[w] holds only the active letter
    /// boxes of word w, while allAnswerBoxes also holds the inactive ones.
    /// </summary>
    private List<GameObject> answerCloumns = new List<GameObject>();
    private List<GameObject> answerLines = new List<GameObject>();
    private List<AnswerBox> allAnswerBoxes = new List<AnswerBox>();
    private List<List<AnswerBox>> answerBoxes = new List<List<AnswerBox>>();
    /// <summary>
    /// Buttons greyed out during a tutorial step because they are not on the current word's path;
    /// cleared and re-enabled when the step changes.
    /// </summary>
    private List<CharButton> disableButtonChar = new List<CharButton>();

    /// <summary>
    /// Dictionary managers reached through GameApp; answerWordsMgr also stores hidden words per
    /// level.
    /// </summary>
    AnswerWordsMgr answerWordsMgr { get { return GameApp.answerWordsMgr; } }
    HintWordsMgr hintWordsMgr { get { return GameApp.hintWordsMgr; } }

    //动画部分
    IEnumerator ToWaitForFramesDo(int frameCount, System.Action callback)
    {
        // Yields frameCount times, so frameCount 1 runs the callback on the next frame and 0 runs
        // it right away; the callback is invoked without a null check.
        while (frameCount --> 0)
        {
            yield return null;
        }

        callback();
    }
    /// <summary>
    /// Starts ToWaitForFramesDo on this component, so StopAllCoroutines here also cancels the
    /// pending callback.
    /// </summary>
    private void WaitForFramesDo(int frameCount = 1, System.Action callback = null)
    {
        StartCoroutine(ToWaitForFramesDo(frameCount, callback));
    }

    IEnumerator ToWaitForSecondsDo(float seconds, System.Action callback)
    {
        yield return new WaitForSeconds(seconds);
        callback();
    }

    private void WaitForSecondsDo(float seconds = 1F, System.Action callback = null)
    {
        StartCoroutine(ToWaitForSecondsDo(seconds, callback));
    }

    /// <summary>
    /// Cleared while a result coroutine runs so that neither new swipes nor swipe completion are
    /// accepted until it ends.
    /// </summary>
    private bool canSwipeChar = true;
    /// <summary>
    /// The previous finished swipe, used by PressedCharRepeat to tell a repeated already-found word
    /// from a new one.
    /// </summary>
    private string lastPressWord = string.Empty;
    private int wordRepeat = 1;

    /// <summary>
    /// Checked every frame because the end of a swipe is detected by polling Input.GetMouseButtonUp
    /// rather than by a button event.
    /// </summary>
    private void Update()
    {
        OnFinishSelect();
    }

    /// <summary>
    /// When the app loses focus mid-swipe the mouse-up may never arrive, so one frame later the
    /// swipe is finished with ignoreInput set, which skips the mouse check.
    /// </summary>
    private void OnApplicationFocus(bool isFocus)
    {
        if (!isFocus)
        {
            WaitForFramesDo(1, () =>
            {
                OnFinishSelect(true);
            });
        }
    }

    /// <summary>
    /// Picks this level's button sprites by mapSize - 1 and the answer box sprites by the current
    /// answerParamIndex.
    /// </summary>
    private void InitSprites(int mapSize)
    {
        LayoutParam param = m_LayoutParams[mapSize - 1];
        m_CharStyle.background = param.charNormal;
        m_CharStyle.pressedBackground = param.charSelected;

        m_AnswerCharStyle.background = m_AnswerLayoutParams[answerParamIndex].answerBg;
        m_AnswerCharStyle.hintedBackground = m_AnswerLayoutParams[answerParamIndex].answerHinted;
        m_AnswerCharStyle.revealedBackground = m_AnswerLayoutParams[answerParamIndex].answerRevealed;
        m_AnswerCharStyle.repeatBackground = m_AnswerLayoutParams[answerParamIndex].answerReapeat;
    }

    ///初始化，构建所有字体
    public void Init()
    {
        // Creates 7 pooled buttons named "00" to "06"; the name is both the lookup key for
        // FindCharBtn and the position string passed to the handlers, where its first digit is the
        // map row and its second the map column. Both areas start a swipe on pointer-down, and the
        // hover area also extends a swipe on pointer-enter.
        P_PoolHelper.InitPool(m_CharButtonPool, 7);
        for (int i = 0; i < m_CharButtonPool.Count; i++)
        {
            CharButton charBtn = m_CharButtonPool.Pool[i].GetComponent<CharButton>();

            string name = "0" + i.ToString();
            charBtn.name = name;
            charBtn.HoverArea.name = name;
            charBtn.ClickArea.name = name;

            charBtn.ClickArea.Add<string>(OnCharBtnClick, charBtn.name, P_EventType.OnDown);
            charBtn.HoverArea.Add<string>(OnCharBtnClick, charBtn.name, P_EventType.OnDown);
            charBtn.HoverArea.Add<string>(OnCharBtnPointerEnter, charBtn.name, P_EventType.OnEnter);
        }
	}
    

    private float scalecoefficient = 1F;

    /// <summary>
    /// Chooses scalecoefficient, the factor applied to answer box sizes and fonts; for multiple
    /// columns it fits the width first and falls back to the height when the result is too tall.
    /// </summary>
    private void AdjustAnswerSize()
    {
        if (answerColumnCount > 1)
        {
            // Columns are as wide as their last word, so only the word at the bottom of each
            // column is summed; the final column uses the level's last word because it may be
            // shorter.
            int allCount = 0;
            for (int i = 0; i < answerColumnCount; i++)
            {
                if (i < answerColumnCount - 1)
                    allCount += levelInfo.words[(i + 1) * answerLineCount - 1].Length;
                else
                    allCount += levelInfo.words[levelInfo.words.Length - 1].Length;
            }

            // Total width in box units: all letters, the in-line gaps (each column of c letters
            // has c - 1 of them, hence allCount - columns), and the gaps between columns. For 2
            // columns whose last words have 4 and 5 letters, with coefficients 0.05 and 0.5 and
            // width 74, this is (9 + 0.35 + 0.5) * 74 = 728.9, giving a coefficient of 980 /
            // 728.9, about 1.344.
            float allAnswerLength = (allCount + (allCount - answerColumnCount) * m_AnswerSpaceXCoe + (answerColumnCount - 1) * answerSizeXCoe)* m_AnswerLayoutParams[answerParamIndex].answerSize.x;
            float coefficient = m_MaxAnswerBoxLength / (allAnswerLength);

            // Height needed at that scale, boxes plus lines + 1 vertical gaps. With the "2-5"
            // entry (height 74, spacing 93) it is 74 * 5 * 1.344 + 93 * 6, about 1055; in an
            // 800-high container the else branch gives (800 - 558) / 370, about 0.654.
            float canUseHeight = m_AnswerLayoutParams[answerParamIndex].answerSize.y * answerLineCount * coefficient
                + m_AnswerLayoutParams[answerParamIndex].spacing.y * (answerLineCount + 1);
            float realHeight = m_AnswerContainer.GetComponent<RectTransform>().rect.height;

            if (canUseHeight < realHeight)
            {
                scalecoefficient = coefficient;
            }
            else
            {
                scalecoefficient = (realHeight - m_AnswerLayoutParams[answerParamIndex].spacing.y * (answerLineCount + 1)) / (answerLineCount * m_AnswerLayoutParams[answerParamIndex].answerSize.y);
            }
        }
        else
        {
            // Single-column levels use fixed scales, and the tutorial keeps 1 even with three
            // lines.
            if (answerLineCount == 2)
                scalecoefficient = m_twoScale;
            else if (answerLineCount == 3 && !isTutorialLevel)
                scalecoefficient = m_threeScale;
            else
                scalecoefficient = 1F;
        }


    }

    /// 改变盘面上Chracter
    public void UpdateCBCharacter()
    {
        // Copies letters from map back onto the buttons, parsing the row and column from each
        // button's two-digit name; buttons that already show NULL_CHAR are skipped, and a button
        // whose letter has become NULL_CHAR is disabled.
        for (int i = 0; i < allCharButtons.Length; i++)
        {
            if (allCharButtons[i].Character.text != LevelInfo.NULL_CHAR.ToString())
            {
                allCharButtons[i].Character.text = map[int.Parse(allCharButtons[i].name[0].ToString()), int.Parse(allCharButtons[i].name[1].ToString())].ToString();

                if (allCharButtons[i].Character.text == LevelInfo.NULL_CHAR.ToString())
                {
                    allCharButtons[i].CharacterButtonDisable();
                }
            }
        }
    }

    /// <summary>
    /// 播放char退出动画
    /// </summary>
    public void PlayCharExitAnim()
    {
        // Scales every non-empty button to zero through RectTweenHelper; empty buttons keep their
        // scale.
        for (int i = 0; i < allCharButtons.Length; i++)
        {
            if (allCharButtons[i].Character.text != LevelInfo.NULL_CHAR.ToString())
            {
                RectTweenHelper.Tween(allCharButtons[i].GetComponent<RectTransform>(), Vector2.zero, RectTweenType.LocalScale); 
            }
        }
    }

    /// <summary>
    /// Char重置位置动画
    /// </summary>
    /// <param name="time"></param>
    public void CharResetPositionAnim(float time)
    {
        // Builds a random permutation that is one single cycle through every slot, so with two or
        // more buttons none keeps its place. Slot 0 is removed at the start and put back only for
        // the last pick, so the chain starts at 0 and must end at 0. For 3 buttons, picking 2 then
        // 1 gives 0 to 2, 2 to 1 and 1 to 0.
        int[] shuffleIndex = new int[allCharButtons.Length];

        System.Collections.Generic.List<int> countNumber = new System.Collections.Generic.List<int>();
        int currIndex = 0;
        var showCharButtons = new CharButton[allCharButtons.Length];

        for (int i = 0; i < allCharButtons.Length; i++)
        {
            countNumber.Add(i);
        }

        for (int j = 0; j < allCharButtons.Length; j++)
        {
            if (j == 0)
            {
                countNumber.Remove(0);
            }
            if (j == allCharButtons.Length - 1)
            {
                countNumber.Add(0);
            }
            int index = UnityEngine.Random.Range(0, countNumber.Count);
            shuffleIndex[currIndex] = countNumber[index];
            currIndex = countNumber[index];
            countNumber.Remove(countNumber[index]);
        }

        // Button i moves to slot shuffleIndex[i], and showCharButtons records which button ends up
        // in each slot.
        for (int i = 0; i < allCharButtons.Length; i++)
        {
            showCharButtons[shuffleIndex[i]] = allCharButtons[i];
            allCharButtons[i].transform.DOLocalMove(new Vector3(allCharPositions[shuffleIndex[i]].x, allCharPositions[shuffleIndex[i]].y, 0F), time).SetEase(Ease.OutQuint);
        }

        // allCharButtons is swapped only after the tweens end, so lookups during the move still
        // see the old order.
        StartCoroutine(ShuffleCanClick(time, showCharButtons));
    }



    /// <summary>
    /// Waits slightly longer than the tween, then adopts the reordered array so allCharButtons[i]
    /// sits at allCharPositions[i], and lets the shuffle button receive clicks again; in the
    /// tutorial it also restores interaction.
    /// </summary>
    private IEnumerator ShuffleCanClick(float time, CharButton[] resetChar)
    {
        yield return new WaitForSeconds(time + 0.05f);
        allCharButtons = resetChar;
        m_ShuffleBtn.GetComponent<Image>().raycastTarget = true;
        if (isTutorialLevel)
            interactable = true;
    }

    //遍历滑动的字体列表
    List<CharVector2> pressedButtons = new List<CharVector2>();

    /// <summary>
    /// (-1, -1) means no swipe is in progress; both positions are reset after every finished swipe.
    /// </summary>
    private CharVector2 currPressedButtonPos = new CharVector2(-1, -1);
    private CharVector2 lastPressedButtonPos = new CharVector2(-1, -1);

    /// <summary>
    /// Circle positions, indexed like allCharButtons and rebuilt by SetCharPosition on each layout.
    /// </summary>
    private List<Vector3> allCharPositions = new List<Vector3>();

    /// <summary>
    /// Starts at -1 so the first layout always pulls buttons from the pool; later levels of the
    /// same size reuse the buttons already placed.
    /// </summary>
    private int lastMapSize = -1;

    //开始滑动
    private int clickCount = 0;
    private int pressLengthCount = 0;

    /// <summary>
    /// Starts a swipe only when none is active: it plays the first-letter sound, records the
    /// position parsed from the two-digit name, pauses the tutorial gesture while keeping this
    /// button pressed, starts the drawn line and refreshes pressedString.
    /// </summary>
    public void OnCharBtnClick(string pos)
    {
        if (!IsInteractable())
            return;

        if (!canSwipeChar || isMoving)
        {
            return;
        }
        if (currPressedButtonPos.x == -1 && currPressedButtonPos.y == -1)
        {
            if (isTutorialLevel)
                m_PointLine.RemoveTutorialLine();
            isMoving = true;
            AudioOnCBClicks();
            FindCharBtn(pos).OnEffectivePress();
            int x = int.Parse(pos[0].ToString());
            int y = int.Parse(pos[1].ToString());
            CharVector2.Set(currPressedButtonPos, x, y);

            var charBtn = FindCharBtn(x, y);

            PauseSimulatePlay(charBtn.sortIndex);

            m_PointLine.OnBtnClick(charBtn.transform.localPosition);
            pressedButtons.Add(new CharVector2(int.Parse(pos[0].ToString()), int.Parse(pos[1].ToString())));
            DisplayPressedText();
        }

    }

    /// <summary>
    /// Extends an active swipe with any letter not yet used in it, so each button counts once per
    /// word; passing the sound index pressedButtons.Count lets the pitch follow the word length.
    /// </summary>
    private void OnCharBtnPointerEnter(string pos)
    {
        if (!IsInteractable())
            return;

        if (!canSwipeChar)
        {
            return;
        }
        if (isMoving)
        {
            if (currPressedButtonPos.x != -1 || currPressedButtonPos.y != -1)
            {
                CharButton btn = FindCharBtn(pos);
                int x = int.Parse(pos[0].ToString());
                int y = int.Parse(pos[1].ToString());

                bool notPressed = !IsPressed(x, y);

                if (notPressed)
                {
                    AudioOnCBClicks(pressedButtons.Count);
                    CharVector2.Set(lastPressedButtonPos, currPressedButtonPos);
                    CharVector2.Set(currPressedButtonPos, x, y);
                    pressedButtons.Add(new CharVector2(int.Parse(pos[0].ToString()), int.Parse(pos[1].ToString())));
                    var charBtn = FindCharBtn(x, y);
                    m_PointLine.OnBtnClick(charBtn.transform.localPosition);
                    btn.OnEffectivePress();
                    DisplayPressedText();
                }
            }
        }
        else
        {
            // The pointer entered a letter with the button already held and no swipe active, so
            // the drag is treated as starting here.
            if (Input.GetMouseButton(0))
            {
                OnCharBtnClick(pos);
            }
        }
    }

    //查找CharBtn
    private CharButton FindCharBtn(string pos)
    {
        // Linear search by button name; returns null when no active button has that name.
        for (int i = 0; i < allCharButtons.Length; i++)
        {
            if (allCharButtons[i].name == pos)
            {
                return allCharButtons[i];
            }
        }
        return null;
    }

    //根据XY查找Charbtn
    public CharButton FindCharBtn(int x, int y)
    {
        // Builds the name from the two numbers, so (0, 3) looks up "03"; this only matches when
        // both values are single digits.
        string pos = x.ToString() + y.ToString();
        for (int i = 0; i < allCharButtons.Length; i++)
        {
            if (allCharButtons[i].name == pos)
            {
                return allCharButtons[i];
            }
        }
        return null;
    }

    private bool ifNear(int a, int b)
    {
        return Mathf.Abs(a - b) <= 1;
    }

    private bool IsPressed(int x, int y)
    {
        // Scans from the newest pressed letter backwards; a match means the letter is already part
        // of the current swipe.
        for (int i = pressedButtons.Count - 1; i >= 0; i--)
        {
            if (pressedButtons[i].x == x && pressedButtons[i].y == y)
            {
                return true;
            }
        }
        return false;
    }

    //滑动结束

    /// <summary>
    /// 完成单词成绩检测
    /// </summary>
    public void OnFinishSelect(bool ignoreInput = false)
    {
        // Runs every frame from Update but acts only on the frame a swipe ends. It locks
        // interaction, classifies the pressed string and starts the matching result coroutine,
        // which unlocks interaction again when it finishes.
        if (isMoving && canSwipeChar)
        {
            if (Input.GetMouseButtonUp(0) || ignoreInput)
            {
                ++TryPressCount;
                interactable = false;

                int answerStyle = 0;
                int rightWordIndex = GetRightAnswerIndex(pressedString, out answerStyle);
                // During tutorial steps 1 and 2 only words up to the current step count, so with
                // GuidIndex 1 a match on word 1 or later is treated as an error.
                if ((GuidIndex > 0) && (GuidIndex <= 2) && (rightWordIndex > (GuidIndex - 1)))
                {
                    rightWordIndex = -1;
                }

                if (rightWordIndex > -1)
                {
                    // Style 2 is a newly found word and style 1 a word that is already open; the
                    // line stays drawn for both.
                    if (answerStyle == 2)
                    {
                        StartCoroutine(OnRightAnswer(rightWordIndex));   
                    }
                    else if (answerStyle == 1)
                    {
                        StartCoroutine(OnRepeatAnswer(rightWordIndex));
                    }
                    m_PointLine.OnBtnOut(true);
                }
                else
                {
                    // Styles 0 and 3, a rejected word or a possible hidden word, both go through
                    // OnErrorAnswer, which handles style 3 separately.
                    StartCoroutine(OnErrorAnswer(pressedString, answerStyle));
                    answerRepeatCount = 0;
                    ResumeSimulatePlay();
                }

                CharVector2.Set(currPressedButtonPos, -1, -1);
                CharVector2.Set(lastPressedButtonPos, -1, -1);

                onPressedStrDisAble.Invoke();
                
                // Set only after the coroutines have started; OnRepeatAnswer runs
                // PressedCharRepeat before its first yield, so that check still compares with the
                // previous swipe.
                lastPressWord = pressedString;
            }
        }
    }

    /// <summary>
    /// Counts presses whose length matches no unopened word; style 2 resets the count and single
    /// letters are ignored. On the third miss outside the tutorial it resets and raises
    /// onPressLengthError, but only while some word is still unopened.
    /// </summary>
    private void SetPopUpObj(int answerStyle)
    {
        if (answerStyle == 2)
        {
            pressLengthCount = 0;
        }
        else if (answerStyle == 1 || answerStyle == 0)
        {
            if (pressedString.Length != 1)
            {
                bool flag = true;
                for (int i = 0; i < levelInfo.words.Length; i++)
                {
                    if (!recordInfo.revealed[i] && pressedString.Length == levelInfo.words[i].Length)
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    pressLengthCount++;
                }
                else
                {
                    pressLengthCount = 0;
                }
            }
        }
        if (pressLengthCount >= 3 && pressedString.Length != 1 && answerStyle != 3 && !isTutorialLevel)
        {
            pressLengthCount = 0;
            for (int i = 0; i < levelInfo.words.Length; i++)
                if (!recordInfo.revealed[i])
                {
                    onPressLengthError.Invoke();
                    break;
                }
        }
    }

    /// <summary>
    /// Cancels the pressed look of every letter in the swipe, then handles three cases: a single
    /// tap, a possible hidden word, or a plain wrong word. After 0.2 s it clears the swipe and
    /// restores input.
    /// </summary>
    IEnumerator OnErrorAnswer(string pressStr, int answerStyle)
    {
        canSwipeChar = false;

        for (int i = 0; i < pressedButtons.Count; i++)
        {
            CharButton btn = FindCharBtn(pressedButtons[i].x, pressedButtons[i].y);
            btn.OnCancelPress(false);
            btn.TweenOnCancelPress();
        }

        if (pressedButtons.Count == 1)
        {
            // The counter runs 1, 2, 3 and then wraps to 0, so onCharClickOver fires on taps 3, 6,
            // 9 and so on.
            if (clickCount < 4)
            {
                ++clickCount;
                if (clickCount == 3)
                {
                    if (!isTutorialLevel)
                        onCharClickOver.Invoke();
                    clickCount = 0;
                }
            }
            m_PointLine.OnBtnOut();
        }
        else
        {
            if (answerStyle == 3)
            {
                // IsValidHideWords returns 0 for a newly found hidden word, which is then saved
                // per level, and 1 for one found before; any other value falls through with no
                // line or sound.
                int hideStyle = answerWordsMgr.IsValidHideWords(pressStr, level.ToString());
                if (hideStyle == 0)
                {
                    answerWordsMgr.SaveHiddenWords(pressStr, level.ToString());
                    onFindHideWord.Invoke();
                    m_PointLine.OnBtnOut(true);
                }
                else if (hideStyle == 1)
                {
                    if (!isTutorialLevel)
                        onFindHideWordRepeat.Invoke();
                    m_PointLine.OnBtnOut();
                }
            }
            else
            {
                m_PointLine.OnBtnOut();
                AudioOnErrorAnswer();
            }
        }

        yield return new WaitForSeconds(0.2f);

        pressedButtons.Clear();
        isMoving = false;
        canSwipeChar = true;

        interactable = true;
    }

    /// <summary>
    /// Marks every active letter of the word revealed and saves progress before animating, so the
    /// word is already stored if the coroutine is stopped. Afterwards it either ends the level or
    /// hands control back.
    /// </summary>
    IEnumerator OnRightAnswer(int answerIdx, bool isUseHint = false)
    {
        canSwipeChar = false;
        answerRepeatCount = 0;

        // The hint path waits 0.3 s so the last hinted letter can show before the reveal animation
        // starts.
        if (isUseHint)
        {
            yield return new WaitForSeconds(0.3F);
        }

        for (int i = 0; i < answerInfos[answerIdx].Count; i++)
        {
            if (!answerInfos[answerIdx][i].revealed)
            {
                answerInfos[answerIdx][i].revealed = true;
            }
        }

        SaveRecordInfo(false);

        onWordRight.Invoke();

        yield return StartCoroutine(PressedCharBtnToAnswerBox(answerIdx));

        for (int i = 0; i < allCharButtons.Length; i++)
        {
            allCharButtons[i].ResetAfterTween(m_CharContainer.transform);
        }
        pressedButtons.Clear();

        yield return new WaitForSeconds(0.3f);

        isMoving = false;
        canSwipeChar = true;

        // The win record resets per-word progress; see FormatRecordInfo. GuidIndex returns to 0 so
        // the next level is not limited by tutorial rules.
        if (IsAllAnswerRight())
        {
            OnWinSaveRecordInfo();

            yield return new WaitForSeconds(0.4f);
            onLevelUp.Invoke();
            GuidIndex = 0;
            if (isTutorialLevel)
            {
                isTutorialLevel = false;
            }
        }
        else
        {
            interactable = true;
            // right without isRevealed makes ResumeSimulatePlay advance the tutorial text instead
            // of replaying the gesture.
            ResumeSimulatePlay(right: true);
        }
    }

    private int answerRepeatCount = 0;
    public string pressedString { get { return m_PressedString; } }
    private string m_PressedString = string.Empty;
    /// <summary>
    /// With recover set it rebuilds the string from the current swipe and notifies listeners;
    /// without it, it only clears the string and raises no event.
    /// </summary>
    public void DisplayPressedText(bool recover = true)
    {
        if (recover)
        {
            m_PressedString = GetPressedString();
            onPressedStrChanged.Invoke();
        }
        else
        {
            m_PressedString = string.Empty;
        }
    }

    /// <summary>
    /// Handles a swipe that spells an already-open word: feedback comes from PressedCharRepeat, the
    /// letters are reset at once, and input returns after 0.3 s.
    /// </summary>
    IEnumerator OnRepeatAnswer(int answerIdx)
    {
        canSwipeChar = false;

        PressedCharRepeat(answerIdx);

        for (int i = 0; i < allCharButtons.Length; i++)
        {
            allCharButtons[i].ResetAfterTween(m_CharContainer.transform);
        }
        pressedButtons.Clear();

        yield return new WaitForSeconds(0.3f);

        isMoving = false;
        canSwipeChar = true;

        interactable = true;

        ResumeSimulatePlay(right: true, isRevealed: true);
    }

    /// <summary>
    /// True when no word is still unrevealed, judged by the first active letter of each word; with
    /// no words at all it is also true.
    /// </summary>
    public bool IsAllAnswerRight()
    {
        List<int> unRevealed = new List<int>();
        GetUnrevealedAnswerIndices(ref unRevealed);
        if (unRevealed.Count < 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Passes the board and the words that are still unrevealed to LevelFactory.ifMapStuck and
    /// returns its answer.
    /// </summary>
    private bool IsStuck()
    {
        List<int> unRevealed = new List<int>();
        GetUnrevealedAnswerIndices(ref unRevealed);
        List<string> unRevealStr = new List<string>();
        foreach (var item in unRevealed)
        {
            unRevealStr.Add(levelInfo.words[item]);
        }
        return LevelFactory.ifMapStuck(map, levelInfo.mapSize, unRevealStr);

    }

    /// <summary>
    /// Opens a found word's boxes in two passes: boxes in state 1 are opened first with the second
    /// argument true, and after a 0.3 s pause (none when no box was in that state) every box opens
    /// with its letter and starts its delayed letter event.
    /// </summary>
    private IEnumerator PressedCharBtnToAnswerBox(int answerIdx)
    {
        List<AnswerBox> selectedBoxes = new List<AnswerBox>(answerBoxes[answerIdx]);

        AudioOnRightAnswer(answerIdx);

        bool isHinted = false;
        for (int i = 0; i < levelInfo.words[answerIdx].Length; i++)
        {
            if (selectedBoxes[i].state == 1)
            {
                selectedBoxes[i].ToOpen(m_AnimParam.reavealAnswerUseAnim, true, answerInfos[answerIdx][i].value);

                isHinted = true;
            }
        }
        if (isHinted)
        {
            yield return new WaitForSeconds(0.3F);
        }
        else
        {
            yield return new WaitForSeconds(0F);
        }

        for (int i = 0; i < levelInfo.words[answerIdx].Length; i++)
        {
            selectedBoxes[i].ToOpen(m_AnimParam.reavealAnswerUseAnim, false, answerInfos[answerIdx][i].value);
            CharIntoBoxTween(selectedBoxes[i]);
        }
    }

    /// <summary>
    /// The count grows when the swipe equals the previous swipe or when there was none, and
    /// restarts at 1 otherwise. Outside the tutorial the second repeat in a row plays the repeat
    /// sound; otherwise "Highlight" plays and the boxes flash via ToRepeat. Errors and right
    /// answers set the count back to 0.
    /// </summary>
    private void PressedCharRepeat(int answerIdx)
    {
        List<AnswerBox> selectedBoxes = new List<AnswerBox>(answerBoxes[answerIdx]);

        if (pressedString.Equals(lastPressWord) || string.IsNullOrEmpty(lastPressWord))
        {
            ++answerRepeatCount;
        }
        else
        {
            answerRepeatCount = 1;
        }
        if (!isTutorialLevel &&  answerRepeatCount > 1)
        {
            AudioOnRepeatAnswer();
        }
        else
        {
            RalbeVex.Public.AY_AudioMgr.PlaySoundByUnity("Highlight");
            for (int i = 0; i < levelInfo.words[answerIdx].Length; i++)
            {
                selectedBoxes[i].ToRepeat();
            }
        }
    }

    /// <summary>
    /// Opens a box with no letter after charRevealTime.
    /// </summary>
    private IEnumerator AnswerBoxToOpen(AnswerBox answerBox)
    {
        yield return new WaitForSeconds(m_TweenParam.charRevealTime);
        answerBox.ToOpen(m_AnimParam.reavealAnswerUseAnim, false, null);
    }

    /// <summary>
    /// Waits charRevealTime so listeners hear about the letter once its reveal has had time to run;
    /// the word event is raised with the letter whose index is at least word length - 1.
    /// </summary>
    private IEnumerator HandleCharIntoBoxTween(int wordIdx, int letterIdx)
    {
        yield return new WaitForSeconds(m_TweenParam.charRevealTime);

        onLetterRevealed.Invoke(wordIdx, letterIdx);

        string word = levelInfo.words[wordIdx];
        if (letterIdx >= word.Length - 1)
        {
            onWordRevealed.Invoke(wordIdx);
        }
    }

    private void CharIntoBoxTween(AnswerBox answerBox)
    {
        StartCoroutine(HandleCharIntoBoxTween(answerBox.WordIndex, answerBox.CharIndex));
    }

    /// <summary>
    /// Empties the pressed cells, then for each column index i moves the next non-empty cell k
    /// above each empty cell j down into j, swapping the chars and tweening the button from k to
    /// j's position. When nothing is found above j, setting j to mapSize ends that column's scan.
    /// The wait afterwards is the fall time if anything moved, otherwise the reveal time.
    /// </summary>
    private IEnumerator CharFall()
    {
        bool ifFall = false;

        for (int i = 0; i < pressedButtons.Count; i++)
        {
            map[pressedButtons[i].x, pressedButtons[i].y] = LevelInfo.NULL_CHAR;
        }

        for (int i = 0; i < levelInfo.mapSize; i++)
        {
            for (int j = 0; j < levelInfo.mapSize - 1; j++)
            {
                if (map[j, i] == LevelInfo.NULL_CHAR)
                {
                    for (int k = j + 1; k < levelInfo.mapSize; k++)
                    {
                        if (map[k, i] != LevelInfo.NULL_CHAR)
                        {
                            char temp = map[k, i];
                            map[k, i] = map[j, i];
                            map[j, i] = temp;
                            var sBtn = FindCharBtn(k, i);
                            var eBtnPos = FindCharBtn(j, i).mPos;
                            sBtn.TweenOnFall(eBtnPos, m_TweenParam.charFallTime, m_AnimLayer.transform);
                            ifFall = true;
                            break;
                        }
                        else
                        {
                            if (k == levelInfo.mapSize - 1)
                            {
                                j = levelInfo.mapSize;
                            }
                        }
                    }
                }
            }
        }

        if (ifFall)
        {
            yield return new WaitForSeconds(m_TweenParam.charFallTime);
        }
        else
        {
            yield return new WaitForSeconds(m_TweenParam.charRevealTime);
        }
    }

    ///得到单词的行号
    private int GetRightAnswerIndex(string word, out int answerStyle)
    {
        // Returns the answer slot for a word and sets answerStyle: 0 rejected, 1 already open, 2
        // newly accepted, 3 possible hidden word. Accepting writes the word into
        // recordInfo.revealedWords and the answer infos, so the call has side effects. A slot is
        // not tied to one spelling: any dictionary word of the right length may fill the first
        // open slot of that length.
        int answerIndex = -1;
        answerStyle = 0;

        // Tutorial steps 1 to 5 accept only the level's own words, with no dictionary check.
        if (GuidIndex > 0 && GuidIndex <= 5)
        {
            // 提示第一步至第五步， 只可输入已经成功的，和下一个可显示的。  
            for (int i = 0; i < levelInfo.words.Length; i++)
            {
                if ((word.Length == levelInfo.words[i].Length) && recordInfo.revealed[i] && (word.Equals(recordInfo.revealedWords[i])))
                {
                    answerStyle = 1;
                    return i;
                }
            }

            for (int i = 0; i < levelInfo.words.Length; i++)
            {
                if (word == levelInfo.words[i])
                {
                    //成功
                    recordInfo.revealedWords[i] = word;
                    for (int j = 0; j < word.Length; j++)
                    {
                        answerInfos[i][j].value = word[j].ToString();
                        allAnswerInfos[i][j].value = word[j].ToString();
                    }

                    answerStyle = 2;
                    return i;
                }
            }
            return answerIndex;
        }

        bool isValidWord = false;

        // Two-letter words are checked against the hint dictionary and longer words against the
        // answer dictionary; one-letter words are never valid and end with style 0.
        if (word.Length == 2)
        {
            if (hintWordsMgr.IsValidHintWords(word))
            {
                isValidWord = true;
            }
        }
        else if (word.Length >= 2)
        {
            if (answerWordsMgr.IsValidAnswerWords(word))
            {
                isValidWord = true;
            }
        }
        if (isValidWord)
        {
            // 选择的答案正好是曾经选对的答案
            for (int i = 0; i < levelInfo.words.Length; i++)
            {
                // A word that matches what was earlier stored for a slot of the same length counts
                // as a repeat.
                if ((word.Length == levelInfo.words[i].Length) && (word.Equals(recordInfo.revealedWords[i])))
                {
                    answerStyle = 1;
                    return i;
                }
            }

            for (int i = 0; i < levelInfo.words.Length; i++)
            {
                if ((word.Length == levelInfo.words[i].Length) && !recordInfo.revealed[i])
                {
                    // An open slot with hinted letters only takes a word that starts with the
                    // hinted prefix; with hint "CA", "CAT" fits and "DOG" is skipped.
                    if ((recordInfo.hinted[i] > 0) && !word.Substring(0, recordInfo.hinted[i]).Equals(recordInfo.hintWords[i]))
                    {
                        continue;
                    }

                    answerIndex = i;
                    for (int j = 0; j < word.Length; j++)
                    {
                        recordInfo.revealedWords[answerIndex] = word;
                        answerInfos[answerIndex][j].value = word[j].ToString();
                        allAnswerInfos[answerIndex][j].value = word[j].ToString();
                    }

                    answerStyle = 2;
                    return answerIndex;
                }
            }

            // Reached when every open slot of this length rejected the word by its hint prefix;
            // the first open slot of the right length takes it anyway.
            for (int i = 0; i < levelInfo.words.Length; i++)
            {
                if ((word.Length == levelInfo.words[i].Length) && !recordInfo.revealed[i])
                {
                    answerIndex = i;
                    for (int j = 0; j < word.Length; j++)
                    {
                        recordInfo.revealedWords[answerIndex] = word;
                        answerInfos[answerIndex][j].value = word[j].ToString();
                        allAnswerInfos[answerIndex][j].value = word[j].ToString();
                    }

                    answerStyle = 2;
                    return answerIndex;
                }
            }

            // 不是所有的都打开了
            if (word.Length <= 2 || level < m_ExtraLimitLevel)
            {
                answerStyle = 0;
            }
            else
            {
                answerStyle = 3;
            }
        }

        return answerIndex;
    }

    /// <summary>
    /// 根据地图大小布局字母button
    /// </summary>
    private void LayoutCharButtons()
    {
        // Recomputes the circle positions every time. A new map size returns all buttons to the
        // pool and takes the ones named "00" up to "0" + (mapSize - 1); with the same size the
        // buttons already in use are put back in their original order.
        SetCharPosition(levelInfo.mapSize, m_CharStyle.charDistance[levelInfo.mapSize - 1]);

        if (levelInfo.mapSize != lastMapSize)
        {
            P_PoolHelper.BackToPool(m_CharButtonPool);

            lastMapSize = levelInfo.mapSize;

            allCharButtons = new CharButton[levelInfo.mapSize];

            for (int i = 0; i < levelInfo.mapSize; i++)
            {
                string btnName = "0" + i.ToString();
                GameObject charBtn = null;
                for (int j = 0; j < m_CharButtonPool.Count; j++)
                {
                    if (m_CharButtonPool.Pool[j].name == btnName)
                    {
                        charBtn = m_CharButtonPool.Pool[j];
                        break;
                    }
                }

                charBtn.SetActive(true);
                charBtn.transform.SetParent(m_CharContainer.transform, true);
                charBtn.transform.localScale = Vector3.one;
                charBtn.transform.localPosition = allCharPositions[i];
                allCharButtons[i] = charBtn.GetComponent<CharButton>();
                allCharButtons[i].sortIndex = i;
            }
            //初始化小手点击遮罩位置
            if(levelInfo.mapSize >= 7)
            {
                // Added as a child of the container with a colour alpha of 0; with
                // alphaHitTestMinimumThreshold 0.5 its hit area follows the sprite's own alpha
                // rather than the invisible colour.
                GameObject clickShader = new GameObject("clickShader");
                clickShader.transform.SetParent(m_CharContainer.transform);
                clickShader.transform.localPosition = new Vector3(0, -7, 0);
                clickShader.AddComponent<RectTransform>().sizeDelta = Vector2.one * 425;
                clickShader.transform.localScale = Vector3.one;
                var img = clickShader.AddComponent<Image>();
                img.sprite = m_ClickShader;
                img.color = new Color(1, 1, 1, 0);
                img.alphaHitTestMinimumThreshold = 0.5f;
                img.SetNativeSize();
            }
        }
        else
        {
            // Puts the buttons back in sortIndex order after a shuffle; reparenting each through
            // m_AnimLayer and back makes it the container's last child, so sibling order follows
            // sortIndex too.
            SortAllCharIndex();
            for (int i = 0; i < allCharButtons.Length; i++)
            {
                allCharButtons[i].transform.SetParent(m_AnimLayer.transform, true);
            }
            for (int i = 0; i < allCharButtons.Length; i++)
            {
                allCharButtons[i].gameObject.SetActive(true);
                allCharButtons[i].transform.SetParent(m_CharContainer.transform, true);
                allCharButtons[i].transform.localScale = Vector3.one;
                allCharButtons[i].transform.localPosition = allCharPositions[i];
            }
        }
    }

    #region Sort CharButton for GT_Animation
    /// <summary>
    /// Exchange sort, O(n^2) for at most 7 buttons, leaving allCharButtons ascending by sortIndex
    /// so that index i matches slot i again.
    /// </summary>
    void SortAllCharIndex()
    {
        for (int i = 0; i < allCharButtons.Length; i++)
        {
            for (int j = (i + 1); j < allCharButtons.Length; j++)
            {
                if (allCharButtons[j].sortIndex < allCharButtons[i].sortIndex)
                {
                    var temp = allCharButtons[j];
                    allCharButtons[j] = allCharButtons[i];
                    allCharButtons[i] = temp;
                }
            }
        }
    }
    #endregion

    //根据地图大小设置字体位置
    private void SetCharPosition(int mapSize, int distance)
    {
        // Places mapSize points evenly on a circle of radius distance, starting at the top and
        // going counter-clockwise. With 4 letters and distance 300 the steps are 90 degrees apart,
        // giving (0, 300), (-300, 0), (0, -300) and (300, 0).
        allCharPositions.Clear();
        for (int i = 0; i < mapSize; i++)
        {
            double rate = 360d / levelInfo.mapSize;
            Vector3 move = GetNewPoint(rate * i, Vector3.zero, Vector3.up) * distance;
            allCharPositions.Add(move);
        }
    }
    //获取旋转后的坐标
    private Vector3 GetNewPoint(double Rate, Vector3 CirPoint, Vector3 MovePoint)
    {
        // Turns the step angle into a unit vector rotated by an extra 90 degrees, so step 0 points
        // straight up; the two point arguments are not read.
        double angle = (Rate + 90) / 180 * Mathf.PI;
        return new Vector3(Mathf.Cos((float)angle), Mathf.Sin((float)angle)).normalized;
    }

    /// <summary>
    /// Turns interaction back on after a delay.
    /// </summary>
    private IEnumerator AutoEnable(float delay)
    {
        yield return new WaitForSeconds(delay);
        interactable = true;
    }

    /// <summary>
    /// 盘面字符进场动画
    /// </summary>
    /// <returns></returns>
    private IEnumerator CharEnterAnim(System.Action callback = null)
    {
        // Locks input while every non-empty button runs its enter tween, then waits charInitTime
        // plus 0.1 s before the callback and unlocking; the interval value is not used by the
        // loop.
        interactable = false;
        float interval = (m_TweenParam.charInitTimeAll - m_TweenParam.charInitTime) / allCharButtons.Length;
        int curr = 0;
        while (curr < allCharButtons.Length)
        {
            if (allCharButtons[curr].Character.text != LevelInfo.NULL_CHAR.ToString())
            {
                allCharButtons[curr].TweenOnInit();
            }
            curr++;
        }
        yield return new WaitForSeconds(m_TweenParam.charInitTime + 0.1f);

        if (callback != null)
        {
            callback();
        }
        interactable = true;

    }

    /// <summary>
    /// 播放盘面字符进场动画
    /// </summary>
    public void PlayCharEnterAnim(System.Action callback = null)
    {
        // Runs on this component, so UninitLevel or Reset stop it, and the callback then never
        // runs.
        StartCoroutine(CharEnterAnim(callback));
    }

    private void SetCharButtonsInfo()
    {
        // Each button's letter comes from map[0, column], where the column is the second digit of
        // its name; buttons whose letter is NULL_CHAR are disabled after Init.
        for (int i = 0; i < allCharButtons.Length; i++)
        {
            string c = map[0, int.Parse(allCharButtons[i].name[1].ToString())].ToString();
            m_CharStyle.fontSize = m_CharStyle.fontSizes[levelInfo.mapSize - 1];
            allCharButtons[i].Init(levelInfo.mapSize, c, m_CharStyle, m_LayoutParams[levelInfo.mapSize - 1].charSize);
            if (allCharButtons[i].Character.text == LevelInfo.NULL_CHAR.ToString())
            {
                allCharButtons[i].CharacterButtonDisable();
            }
        }


        // In the tutorial, every button whose column is not on the first word's solution path is
        // pressed, disabled and stored in disableButtonChar, so only the letters of the first word
        // can be used.
        if (isTutorialLevel)
        {
            tutorialSln = new List<List<CharVector2>>();
            LevelFactory.GetSimpleLevelSolutionEntrance(ref tutorialSln, levelInfo.words, map, levelInfo.mapSize);

            List<CharVector2> wordPath = tutorialSln[0];
            for (int i = 0; i < levelInfo.mapSize; i++)
            {
                bool find = false;
                for (int j = 0; j < wordPath.Count; j++)
                {
                    if (i == wordPath[j].y)
                    {
                        find = true;
                        break;
                    }
                }

                if (!find)
                {
                    CharButton btn = FindCharBtn("0" + i);
                    btn.OnEffectivePress();
                    btn.CharDisable();
                    disableButtonChar.Add(btn);
                }


            }
        }
    }

    //根据多词，更新盘面状态

    private void SetActiveAnswerBoxesState()
    {
        // Applies the loaded progress to the boxes. A word whose last active letter is hinted is
        // treated as fully revealed; a revealed word shows its stored spelling, or the level's own
        // word when none is stored; otherwise hinted letters show their hint. openWordsCount ends
        // up counting revealed letters, not words.
        openWordsCount = 0;
        for (int i = 0; i < answerBoxes.Count; i++)
        {
            for (int j = 0; j < answerBoxes[i].Count; j++)
            {
                if (answerBoxes[i][j].CharIndex > -1)
                {
                    // At j = 0 this marks letter 0 revealed before the check below reads it, so
                    // every letter of a fully hinted word takes the revealed path.
                    if (answerInfos[i][answerBoxes[i].Count - 1].hinted)
                        answerInfos[i][j].revealed = true;

                    if (answerInfos[i][0].revealed)
                    {
                        if (recordInfo.revealedWords[i] == null)
                        {
                            recordInfo.revealedWords[i] = levelInfo.words[i];
                        }

                        RevealAnswerBox(answerBoxes[i][j], recordInfo.revealedWords[i][j].ToString());
                        openWordsCount++;

                    }
                    else if (answerInfos[i][j].hinted)
                    {
                        HintAnswerBox(answerBoxes[i][j], recordInfo.hintWords[i][j].ToString());
                    }
                }
            }
        }
    }

    private void HintAnswerBox(AnswerBox box, string w = null)
    {
        box.ToHinted(w);
    }

    //获取之前存储的提示单词

    private string GetHintWord(int hintWordIndex)
    {
        // Returns the first level word of the same length that no slot has claimed through
        // revealedWords, or null if all are claimed. With words CAT, DOG, BIRD and slot 0 filled
        // by "DOG", a hint for slot 1 uses "CAT".
        for (int i = 0; i < levelInfo.words.Length; i++)
        {
            if (levelInfo.words[i].Length == levelInfo.words[hintWordIndex].Length)
            {
                bool flag = true;
                for (int j = 0; j < levelInfo.words.Length; j++)
                {
                    if (levelInfo.words[i].Equals(recordInfo.revealedWords[j]))
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    return levelInfo.words[i];
                }
            }
        }
        return null;
    }


    /// <summary>
    /// 由于有提示的字符，需要在构建答题框后替换字符
    /// </summary>
    private bool isLoadAnswerRight(string word)
    {
        // True when every letter of the word can be drawn from the level's letter queue, each
        // queue letter used at most once; a used letter is overwritten with '-'. With queue
        // "TACO", "TOT" fails because the second T has no queue letter left.
        char[] queLocal = levelInfo.queue.ToCharArray();

        int count = 0;
        for (int i = 0; i < word.Length; i++)
        {
            for (int j = 0; j < queLocal.Length; j++)
            {
                if (word[i] == queLocal[j])
                {
                    count++;
                    queLocal[j] = '-';
                    break;
                }
            }
        }

        if (count == word.Length)
            return true;
        else
            return false;
    }

    private void RevealAnswerBox(AnswerBox box, string w = null)
    {
        box.ToRevealed(w);
    }

    #region 设置AnswerBox样式与状态
    //初始化盘面上的字母位置，大小

    private void SetAllAnswerBoxInfo()
    {
        // Sizes every box from the layout's answerSize times scalecoefficient; punctuation boxes
        // are narrowed by punctuationSize.x and spaces (NULL_CHAR) by spaceSize.x. Boxes outside
        // the active letters get the inactive look.
        for (int i = 0; i < allAnswerBoxes.Count; i++)
        {
            if (allAnswerBoxes[i].CharIndexOfAll > -1)
            {
                int wordIdx = allAnswerBoxes[i].WordIndex;
                int charIdx = allAnswerBoxes[i].CharIndexOfAll;
                string c = allAnswerInfos[wordIdx][charIdx].value;
                Vector2 size = m_AnswerLayoutParams[answerParamIndex].answerSize * scalecoefficient;

                if (c != null && LevelInfo.PUNCTUATION_SET.Contains(c))
                {
                    size.x *= m_AnswerLayoutParams[answerParamIndex].punctuationSize.x;
                }
                else if (c == LevelInfo.NULL_CHAR.ToString())
                {
                    size.x *= m_AnswerLayoutParams[answerParamIndex].spaceSize.x;
                }


                m_AnswerCharStyle.fontSize = (int)(m_AnswerCharStyle.fontSizes[answerParamIndex] * scalecoefficient);
                allAnswerBoxes[i].Init(c, levelInfo.mapSize, m_AnswerCharStyle, size);

                if (allAnswerBoxes[i].CharIndex < 0)
                {
                    allAnswerBoxes[i].SetInactiveDisplay();
                }
            }
        }
    }

    /// <summary>
    /// 重新构建动画，解决动画的问题
    /// </summary>
    public void RebuildAnswerLayout()
    {
        // Enables the layout groups for one frame so Unity lays out the boxes, then turns them off
        // again; while disabled the groups leave positions alone, so later box movement is not
        // overwritten.
        m_AnswerContainer.GetComponent<HorizontalLayoutGroup>().enabled = true;
        for (int i = 0; i < answerCloumns.Count; i++)
        {
            answerCloumns[i].GetComponent<VerticalLayoutGroup>().enabled = true;
        }
        WaitForFramesDo(1, () =>
        {
            m_AnswerContainer.GetComponent<HorizontalLayoutGroup>().enabled = false;
            for (int i = 0; i < answerCloumns.Count; i++)
            {
                answerCloumns[i].GetComponent<VerticalLayoutGroup>().enabled = false;
            }
        });
    }

    /// <summary>
    /// Builds one column object with a vertical layout group and, inside it, one horizontal line
    /// per word with a box for every character of the original word. Only positions listed in
    /// charIndicesInOrig become active boxes with a CharIndex counting 0, 1, 2 and entries in
    /// answerBoxes. beginWordIdx is shared across calls, so word indices keep counting from column
    /// to column.
    /// </summary>
    private void GenerateAnswerLine(List<List<AnswerInfo>> wordsInCloumn, ref int beginWordIdx, float cloumnSpace)
    {

        GameObject answerCloumn = new GameObject("AnswerCloumn");
        VerticalLayoutGroup vlg = answerCloumn.AddComponent<VerticalLayoutGroup>();
        answerCloumn.transform.SetParent(m_AnswerContainer.transform);
        answerCloumn.transform.localScale = Vector3.one;
        LayoutElement cloumnEle = answerCloumn.AddComponent<LayoutElement>();

        if (answerColumnCount > 1)
        {
            vlg.childAlignment = TextAnchor.MiddleLeft;
        }
        else
        {
            vlg.childAlignment = TextAnchor.MiddleCenter;
        }
        vlg.childForceExpandWidth = false;
        vlg.childForceExpandHeight = false;

        vlg.spacing = Mathf.FloorToInt(cloumnSpace);

        answerCloumns.Add(answerCloumn);

        for (int j = 0; j < wordsInCloumn.Count; j++)
        {

            GameObject answerLine = new GameObject("AnswerLine");
            HorizontalLayoutGroup hlg = answerLine.AddComponent<HorizontalLayoutGroup>();
            answerLine.transform.SetParent(answerCloumn.transform);
            answerLine.transform.localScale = Vector3.one;
            LayoutElement lineEle = answerLine.AddComponent<LayoutElement>();

            hlg.childAlignment = TextAnchor.MiddleCenter;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;

            hlg.spacing = m_AnswerLayoutParams[answerParamIndex].answerSize.x * m_AnswerSpaceXCoe;

            answerLines.Add(answerLine);

            answerBoxes.Add(new List<AnswerBox>());
            var charInfoInOneLine = wordsInCloumn[j];

            #region 根据char下标判断是否隐藏

            List<int> charIndices = new List<int>(levelInfo.charIndicesInOrig[beginWordIdx]);

            int activeIdx = -1;
            #endregion

            GameObject box;
            AnswerBox answerBox = null;
            for (int k = 0; k < charInfoInOneLine.Count; k++)
            {
                box = Instantiate(m_AnswerCharPrefab);
                box.transform.SetParent(answerLine.transform, true);
                box.transform.localScale = Vector3.one;
                box.name = allAnswerInfos[beginWordIdx][k].value;
                answerBox = box.GetComponent<AnswerBox>();

                answerBox.WordIndex = beginWordIdx;
                answerBox.CharIndexOfAll = k;

                if (charIndices.IndexOf(k) > -1)
                {
                    ++activeIdx;
                    answerBox.CharIndex = activeIdx;
                    answerBoxes[beginWordIdx].Add(answerBox);
                }

                allAnswerBoxes.Add(answerBox);
            }

            // n boxes plus n - 1 in-line gaps; 5 boxes of width 74 with coefficient 0.05 at scale
            // 1 give 74 * 5.2 = 384.8.
            lineEle.minWidth = m_AnswerLayoutParams[answerParamIndex].answerSize.x * (charInfoInOneLine.Count + (charInfoInOneLine.Count - 1) * m_AnswerSpaceXCoe) * scalecoefficient;
            lineEle.minHeight = m_AnswerLayoutParams[answerParamIndex].answerSize.y * scalecoefficient;

            // The column takes the width of its last line, which matches the sum AdjustAnswerSize
            // uses.
            if (j == wordsInCloumn.Count - 1)
            {
                cloumnEle.minWidth = lineEle.minWidth;
            }

            beginWordIdx++;
        }



    }

    //根据布局参数初始化盘面以及答题块
    private void GenerateAnswerBoxes(int mapSize)
    {
        // Computes the vertical spacing, then splits the words into columns of answerLineCount and
        // builds each one with GenerateAnswerLine. The tutorial keeps 70 units free and a scale of
        // 1.
        float containerHeight = Mathf.Abs(m_AnswerContainer.GetComponent<RectTransform>().rect.height);

        if (isTutorialLevel)
        {
            containerHeight -= 70F;
            scalecoefficient = 1F;
        }

        //计算行间距

        float lineSpace = 0;

        // Free height is split evenly into answerLineCount + 1 gaps. A 500-high container with 5
        // lines of height 74 at scale 1 gives (500 - 370) / 6, about 21.7, which becomes a line
        // spacing of 21 and a top padding of 22.
        if(isTutorialLevel)
        {
            float allLineHeight = m_AnswerLayoutParams[answerParamIndex].answerSize.y * answerLineCount + m_AnswerLayoutParams[answerParamIndex].spacing.y * (answerLineCount - 1);

            if (allLineHeight < containerHeight)
                lineSpace = (containerHeight - allLineHeight) / (answerLineCount + 1);
            else
                lineSpace = 0;
        }
        else
        {
            float allLineHeight = scalecoefficient * m_AnswerLayoutParams[answerParamIndex].answerSize.y * answerLineCount;
            lineSpace = (containerHeight - allLineHeight) / (answerLineCount + 1);
        }

        HorizontalLayoutGroup container = m_AnswerContainer.GetComponent<HorizontalLayoutGroup>();
        // Gap between columns, as the box width scaled by answerSizeXCoe.
        container.spacing = m_AnswerLayoutParams[answerParamIndex].answerSize.x * scalecoefficient * answerSizeXCoe;
        if (isTutorialLevel)
            container.padding.top = Mathf.CeilToInt(lineSpace + 35);
        else
            container.padding.top = Mathf.CeilToInt(lineSpace);

        List<List<AnswerInfo>> infoInOneCloumn = new List<List<AnswerInfo>>(allAnswerInfos);
        List<List<AnswerInfo>> wordsInCol = new List<List<AnswerInfo>>();
        int beginIdx = 0;
        int colIdx = 1;
        // Closes a column after every answerLineCount words and after the last word, so 9 words in
        // lines of 5 make columns of 5 and 4.
        for (int i = 0; i < infoInOneCloumn.Count; i++)
        {
            wordsInCol.Add(infoInOneCloumn[i]);
            if (i >= colIdx * answerLineCount - 1 || i == infoInOneCloumn.Count - 1)
            {
                GenerateAnswerLine(wordsInCol, ref beginIdx, lineSpace);

                wordsInCol.Clear();
                colIdx++;
            }
        }
    }

    #endregion

    #region 设置单词区Layout
    /// <summary>
    /// Chooses columns and lines from the word count: up to 3 words use one column, 4 to 14 use two
    /// columns of ceil(n / 2), more use three columns of ceil(n / 3). For example 9 words give 2 by
    /// 5, and 16 words give 3 by 6.
    /// </summary>
    public void CalcAnswerLayout()
    {
        if (levelInfo == null)
        {
            Debug.LogError("level no init.");
        }
        int wordsCount = levelInfo.words.Length;
        if (wordsCount <= 3)
        {
            answerColumnCount = 1;
            answerLineCount = wordsCount;
        }
        else if (wordsCount > 3 && wordsCount <= 14)
        {
            answerColumnCount = 2;
            answerLineCount = Mathf.CeilToInt(wordsCount * (float)1 / (float)2);
        }
        else
        {

            answerColumnCount = 3;
            answerLineCount = Mathf.CeilToInt(wordsCount * (float)1 / (float)3);
        }
            
        answerSizeXCoe = m_AnswerSizeXCoe;
        if(wordsCount >= 11 && wordsCount <= 14)//这些关卡 无法将所有图案布满整个底盘  因此  把缝隙调整至一个图案的大小
        {
            answerSizeXCoe = 1;
        }

        AnswerLayoutParamIndex();
    }

    /// <summary>
    /// Single-column levels always use index 0. Otherwise the first entry whose name starts with
    /// the column count and ends with the line count wins: 2 by 5 matches "2-5" at index 4. Only
    /// single-digit counts can match, and without a match the index keeps its previous value.
    /// </summary>
    private void AnswerLayoutParamIndex()
    {
        for (int i = 0; i < m_AnswerLayoutParams.Length; i++)
        {
            if (answerColumnCount == 1)
            {
                answerParamIndex = 0;
                break;
            }
            if (int.Parse(m_AnswerLayoutParams[i].name[0].ToString()) == answerColumnCount)
            {
                if (int.Parse(m_AnswerLayoutParams[i].name[m_AnswerLayoutParams[i].name.Length - 1].ToString()) == answerLineCount)
                {
                    answerParamIndex = i;
                    break;
                }
            }
        }
    }
    #endregion

    #region 构建答题容器
    /// <summary>
    /// The order matters: the scale must be known before the boxes are sized, the boxes must exist
    /// before Init and state are applied, and the layout groups are switched off one frame later
    /// after Unity has placed the boxes.
    /// </summary>
    private void CreateAnswerPool(int mapSize)
    {
        OpenAnswerLayoutConstraint();
        GenerateAnswerBoxes(mapSize);
        SetAllAnswerBoxInfo();
        // Runs on GameApp.Instance, so StopAllCoroutines on this component cannot cancel the step
        // that switches the layout groups off.
        GameApp.Instance.StartCoroutine(CloseAnswerLayoutConstraint());
        SetActiveAnswerBoxesState();
    }

    private void OpenAnswerLayoutConstraint()
    {
        m_AnswerContainer.GetComponent<HorizontalLayoutGroup>().enabled = true;
        for (int i = 0; i < answerCloumns.Count; i++)
        {
            answerCloumns[i].GetComponent<VerticalLayoutGroup>().enabled = true;
        }
        AdjustAnswerSize();

    }

    private IEnumerator CloseAnswerLayoutConstraint()
    {
        yield return null;
        m_AnswerContainer.GetComponent<HorizontalLayoutGroup>().enabled = false;
        for (int i = 0; i < answerCloumns.Count; i++)
        {
            answerCloumns[i].GetComponent<VerticalLayoutGroup>().enabled = false;
        }

    }



    /// <summary>
    /// DestroyImmediate removes the old columns at once, so they are not still part of the
    /// container's layout when new columns are added in the same frame.
    /// </summary>
    public void DestroyAnswercloumn()
    {
        for (int i = 0; i < answerCloumns.Count; i++)
        {
            DestroyImmediate(answerCloumns[i]);
        }
    }

    /// <summary>
    /// charIdx counts active letters only, matching AnswerBox.CharIndex.
    /// </summary>
    public AnswerBox GetAnswerBox(int wordIdx, int charIdx)
    {
        return answerBoxes[wordIdx][charIdx];
    }

    public List<AnswerBox> GetAnswerBoxes(int wordIdx)
    {
        return answerBoxes[wordIdx];
    }

    #endregion

    //播放盘面退出动画
    public void PlayAnswerExitAnim()
    {
    }

    //播放盘面进场动画
    public void PlayAnswerEnterAnim()
    {
    }

    //地图信息
    private LevelInfo _levelInfo;
    public LevelInfo levelInfo { get { return _levelInfo; } }

    //当前关卡
    private int _level;
    public int level { get { return _level; } }

    //所有字母容器
    private CharButton[] allCharButtons;

    private bool _answerInited = false;

    #region record
    private RecordInfo recordInfo;

    /// 获取所有未揭晓单词的下标
    private void GetUnrevealedAnswerIndices(ref List<int> indices)
    {
        // Clears the list and fills it with every word whose first active letter is not revealed;
        // callers rely on index 0 being the first unsolved word.
        indices.Clear();

        for (int i = 0; i < answerInfos.Count; i++)
        {
            if (!answerInfos[i][0].revealed)
            {
                indices.Add(i);
            }
        }
    }



    /// <summary>
    /// Per word, answerInfos holds the active letters and allAnswerInfos every character of the
    /// original word; active entries are the same objects in both lists.
    /// </summary>
    List<List<AnswerInfo>> answerInfos = new List<List<AnswerInfo>>();
    List<List<AnswerInfo>> allAnswerInfos = new List<List<AnswerInfo>>();

    //获取pressString
    private string GetPressedString()
    {
        // Joins the map letters in press order, so pressing columns 2, 0 and 1 of "TAC" gives
        // "CTA".
        string appendString = string.Empty;
        for (int i = 0; i < pressedButtons.Count; i++)
        {
            appendString += map[pressedButtons[i].x, pressedButtons[i].y].ToString();
        }

        return appendString;
    }

    public bool answerInited { get { return _answerInited; } }

    /// <summary>
    /// Display state of one answer character; value stays null until a hint, a reveal or an
    /// accepted swipe fills it.
    /// </summary>
    private class AnswerInfo
    {
        public string value;
        public bool hinted = false;
        public bool revealed = false;
        public bool inactive = false;
        public bool repeat = false;
    }

    /// <summary>
    /// Saved progress for the level, built by LoadRecordInfo: per-word hint counts and hint
    /// prefixes, per-word revealed flags and spellings, and two flags written at the end of the
    /// save string.
    /// </summary>
    private class RecordInfo
    {
        public string valueString;
        public int[] hinted;
        public bool[] revealed;
        public bool isSolutioned;
        public bool isSolved;

        //存储提示的单词
        public string[] hintWords;

        //存储展示的单词
        public string[] revealedWords;
    }

    //主要为了对局面初始化
    /// <summary>
    /// 根据之前的字符信息，对盘面做特殊处理
    /// </summary>
    private void CreateMap()
    {
        // Resets all swipe state and rebuilds the board and the answer infos from the loaded
        // record, so LoadRecordInfo must have run first. Revealed letters take their value from
        // revealedWords and the first hinted[i] active letters of a word from hintWords.
        isMoving = false;
        canSwipeChar = true;
        CharVector2.Set(currPressedButtonPos, -1, -1);
        CharVector2.Set(lastPressedButtonPos, -1, -1);
        pressedButtons.Clear();

        // The board is a single row, map[0, i], one cell per letter button.
        map = new char[1, levelInfo.mapSize];
        for (int i = 0; i < levelInfo.mapSize; i++)
        {
            map[0, i] = levelInfo.queue[i];
        }

        _answerInited = false;

        answerInfos.Clear();
        allAnswerInfos.Clear();

        string[] wordsOrig = levelInfo.wordsOrig;
        for (int i = 0; i < wordsOrig.Length; i++)
        {
            answerInfos.Add(new List<AnswerInfo>());
            allAnswerInfos.Add(new List<AnswerInfo>());

            List<int> charIndices = new List<int>(levelInfo.charIndicesInOrig[i]);

            int activeIdx = -1;

            for (int j = 0; j < wordsOrig[i].Length; j++)
            {
                AnswerInfo answerInfo = new AnswerInfo();
                if (recordInfo.revealed[i] && (recordInfo.revealedWords[i] != null))
                {
                    answerInfo.value = wordsOrig[i][j].ToString();
                }

                if (charIndices.IndexOf(j) > -1)
                {
                    answerInfos[i].Add(answerInfo);

                    #region just for hint info
                    ++activeIdx;

                    if (recordInfo.revealed[i])
                    {
                        answerInfo.value = recordInfo.revealedWords[i][activeIdx].ToString(); //+++++ for hint horizontal stretch
                        answerInfo.revealed = true;
                    }
                    else if (activeIdx < recordInfo.hinted[i])
                    {
                        answerInfo.value = recordInfo.hintWords[i][activeIdx].ToString();//+++++ for hint horizontal stretch
                        answerInfo.hinted = true;
                    }
                    #endregion
                }
                else
                {
                    answerInfo.inactive = true;
                }

                allAnswerInfos[i].Add(answerInfo);
            }
        }
    }



    /// 解析地图信息，并且存储
    private void ParseJsonMapInfo(JSONNode levelJsn)
    {
        // The LevelInfo is built from the JSON node together with the current level number, so
        // _level must be set before this call.
        _levelInfo = new LevelInfo(levelJsn, _level);
    }
    #endregion

    #endregion

    #region API
    /// <summary>
    /// Setting it also updates the CanvasGroup, so false blocks all pointer input to the letters,
    /// not just the checks in the handlers.
    /// </summary>
    public virtual bool interactable
    {
        get { return _interactable; }
        set
        {
            _interactable = value;
            canvasGroup.interactable = value;
            canvasGroup.blocksRaycasts = value;
        }
    }
    private bool _interactable = true;

    /// <summary>
    /// Result of the parent CanvasGroup walk in OnCanvasGroupChanged; IsInteractable needs both
    /// this and interactable.
    /// </summary>
    private bool m_GroupsAllowInteraction = true;

    /// <summary>
    /// Layout comes first because SetCharButtonsInfo reads allCharButtons and the new circle
    /// positions.
    /// </summary>
    public void InitCharacters()
    {
        LayoutCharButtons();
        SetCharButtonsInfo();
    }

    /// <summary>
    /// Destroys and forgets the previous level's answer objects before creating new ones, so the
    /// box lists never mix two levels.
    /// </summary>
    public void InitAnswer()
    {
        if (answerCloumns != null)
        {
            DestroyAnswercloumn();
        }

        allAnswerBoxes.Clear();
        answerBoxes.Clear();
        answerLines.Clear();
        answerCloumns.Clear();
        CreateAnswerPool(levelInfo.mapSize);

        _answerInited = true;
    }

    /// <summary>
    /// Order matters: the layout must be computed before the record is read, and CreateMap needs
    /// both the parsed level and the loaded record. The visuals are built later through InitAnswer
    /// and InitCharacters.
    /// </summary>
    public void InitLevel(GameMode mode, JSONNode mapInfo, int level, bool isNewLevel)
    {
        gameMode = mode;
        this.isNewLevel = isNewLevel;
        _level = level;

        ParseJsonMapInfo(mapInfo);

        InitSprites(levelInfo.mapSize);

        TryPressCount = 0;
        clickCount = 0;
        answerRepeatCount = 0;

        m_PressedString = string.Empty;
        DisplayPressedText(false);
        CalcAnswerLayout();

        LoadRecordInfo();

        answerWordsMgr.LoadHiddenWord(level.ToString());

        CreateMap();
    }

    /// <summary>
    /// Stops every coroutine on this component and the guide, disables all buttons and drops the
    /// level data; Reset does nothing until InitLevel runs again.
    /// </summary>
    public void UninitLevel()
    {
        StopAllCoroutines();
        StopSimulatePlay();

        if(allCharButtons != null)
        {
            for(int i = 0; i < allCharButtons.Length; i++)
            {
                allCharButtons[i].CharacterButtonDisable();
            }
        }

        _levelInfo = null;
    }

    /// <summary>
    /// Restarts the current level from its saved record: the map and answer state come first, then
    /// the answer boxes and buttons that read them, then the enter animation.
    /// </summary>
    public void Reset()
    {
        if (_levelInfo != null)
        {
            StopAllCoroutines();

            StopSimulatePlay();

            m_PressedString = string.Empty;
            DisplayPressedText(false);
            CreateMap();
            InitAnswer();
            InitCharacters();

            PlayCharEnterAnim();
        }
    }

    /// <summary>
    /// True only when there is at least one word and every word's first active letter is revealed.
    /// </summary>
    public bool IsSolved()
    {
        int revealedCount = 0;
        for (int i = 0; i < answerInfos.Count; i++)
        {
            if (answerInfos[i][0].revealed)
                ++revealedCount;
        }
        return (answerInfos.Count > 0) && !(revealedCount < answerInfos.Count);
    }

    private void AudioOnCBClicks(int index = 0)
    {
        if (CharPressedSoundAction != null)
            CharPressedSoundAction(index);
    }

    /// <summary>
    /// Passes the word length minus one, so a 3-letter word gives 2; the index defaults to 1.
    /// </summary>
    private void AudioOnRightAnswer(int index = 1, bool ifLast = false)
    {
        if (WordRightSoundAction != null)
            WordRightSoundAction(levelInfo.words[index].Length - 1, ifLast);
    }

    private void AudioOnRepeatAnswer(int index = 1)
    {
        if (WordRepeatSoundAction != null)
            WordRepeatSoundAction(index);
    }

    private void AudioOnErrorAnswer(int index = 1)
    {
        if (WordErrorSoundAction != null)
            WordErrorSoundAction(index);
    }

    #region Hint

    /// <summary>
    /// Returns the first unrevealed word that still has an unhinted letter, or -1 when there is
    /// none.
    /// </summary>
    private int GetNextHintWordIndex()
    {
        int i = -1;
        for (int j = 0; j < answerInfos.Count; j++)
        {
            if (answerInfos[j][0].revealed)
                continue;

            for (int k = 0; k < answerInfos[j].Count; k++)
            {
                if (!answerInfos[j][k].hinted)
                {
                    i = j;
                    return i;
                }
            }
        }


        return i;
    }

    public bool CanUseHint()
    {
        return true;
    }

    /// <summary>
    /// 返回true表示提示步骤没走完
    /// </summary>
    public bool UseHint(bool saveHintInfo = true)
    {

        // Reveals one more letter of the next word that needs hints. Outside the guide the
        // spelling comes from GetHintWord, so a hint can point to another unclaimed word of the
        // same length. Returns true while the level is unsolved and this word is still open, or
        // when this hint completed the word.
        if (!CanUseHint())
            return false;

        int i = 0;
        bool needRight = false;
        int wordIndex = GetNextHintWordIndex();

        string t = string.Empty;
        if (GuidIndex > 0)
        {
            t = levelInfo.words[wordIndex];
        }
        else
        {
            t = GetHintWord(wordIndex);
        }

        if (t == null)
        {
            return false;
        }

        for (int j = 0; j < levelInfo.words[wordIndex].Length; j++)
        {

            if (!answerInfos[wordIndex][j].hinted)
            {
                // The stored prefix grows one letter per hint: with t "BIRD" and j 2 it becomes
                // "BIR".
                answerInfos[wordIndex][j].hinted = true;

                // answer存储已提示的单词
                recordInfo.hintWords[wordIndex] = t.Substring(0, j + 1);

                answerInfos[wordIndex][j].value = recordInfo.hintWords[wordIndex][j].ToString();
                HintAnswerBox(answerBoxes[wordIndex][j], answerInfos[wordIndex][j].value);
                // Hinting the last letter completes the word; input is locked and the normal
                // right-answer flow runs with its 0.3 s hint delay.
                if (j == answerInfos[wordIndex].Count - 1)
                {
                    interactable = false;

                    recordInfo.revealedWords[wordIndex] = t;

                    answerInfos[wordIndex][j].value = t[t.Length - 1].ToString();

                    StartCoroutine(OnRightAnswer(wordIndex, true));

                    needRight = true;
                }
                i = j;
                break;
            }

        }

        SaveRecordInfo();
        if(!isTutorialLevel)
            SetHintGTA(wordIndex, i);

        if ((!IsSolved() && !recordInfo.revealed[wordIndex]) || needRight)
            return true;

        return false;
    }

    /// <summary>
    /// Builds the key passed with the consumed hint item: word number, letter number (both from 1),
    /// the comma-joined revealed words of two or more letters, and the word count. A hint on letter
    /// 2 of word 3 with CAT and DOG found in a 5-word level gives "3|2|CAT,DOG|5".
    /// </summary>
    private void SetHintGTA(int hintWordIndex, int charIndex)
    {
        string generateHintKey = string.Empty;

        string revealedWordStr = string.Empty;
        for (int i = 0; i < levelInfo.words.Length; i++)
        {
            if (recordInfo.revealed[i] && recordInfo.revealedWords[i].Length >= 2)
            {
                revealedWordStr += "," + recordInfo.revealedWords[i];
            }
        }
        if (revealedWordStr.Length > 1)
        {
            revealedWordStr = revealedWordStr.Substring(1, revealedWordStr.Length - 1);
        }

        generateHintKey = ((hintWordIndex + 1) + "|" + (charIndex + 1) + "|" + revealedWordStr + "|" + levelInfo.words.Length);

        AY_ItemMgr.ConsumeItem("hint", 1, null, generateHintKey, "hint");

    }
    #endregion


    /// <summary>
    /// 游戏成功后，存储当前level的成功信息
    /// </summary>
    private void OnWinSaveRecordInfo()
    {
        SaveRecordInfo(true);
    }

    /// <summary>
    /// Progress is stored under a key per mode and per level number, or per fetched puzzle id in
    /// Fetched mode.
    /// </summary>
    private void SaveRecordInfo(bool isLevelUp = false)
    {
        if (gameMode == GameMode.Easy)//普通提示样式存档
        {
            AY_Data.SetString("hintrecorder", _level.ToString(), FormatRecordInfo(isLevelUp), true);
        }
        else if (gameMode == GameMode.Daily)//每日礼物存档
        {
            AY_Data.SetString("dailyrecorder", _level.ToString(), FormatRecordInfo(isLevelUp), true);
        }
        else if (gameMode == GameMode.Fetched)//抓取关卡存档
        {
            AY_Data.SetString("create_puzzle_recorder", GameApp.player.fetchedPuzzleID, FormatRecordInfo(isLevelUp), true);
        }
    }

    /// <summary>
    /// Brings the record up to date and serialises it as "q", then one hint count per word, then
    /// each revealed word or "0", then the two flags, all joined by "_". Three words with one hint
    /// on word 0 and "CAT" found in slot 1 give "q_1_0_0_0_CAT_0_0_0". Stored hint counts only
    /// grow, and on level up every word entry resets to 0 while isSolved is kept.
    /// </summary>
    private string FormatRecordInfo(bool isLevelUp = false)
    {
        if (!recordInfo.isSolved)
        {
            recordInfo.isSolved = IsSolved();
        }
        recordInfo.isSolutioned = false;

        int[] realHint = new int[levelInfo.words.Length];
        for (int i = 0; i < answerInfos.Count; i++)
        {
            if (isLevelUp)
            {
                //level up 要重置
                recordInfo.hinted[i] = 0;
                recordInfo.revealed[i] = false;
                recordInfo.revealedWords[i] = "0";
                recordInfo.hintWords[i] = "0";
            }
            else
            {
                for (int j = 0; j < answerInfos[i].Count; j++)
                {
                    if (answerInfos[i][j].hinted)
                    {
                        ++realHint[i];
                    }
                }

                if (recordInfo.hinted[i] < realHint[i])
                {
                    recordInfo.hinted[i] = realHint[i];
                }

                if (!recordInfo.revealed[i])
                {
                    if (answerInfos[i][0].revealed)
                    {
                        recordInfo.revealed[i] = true;
                    }
                }
            }
        }

        // The tutorial always saves zeros for every word, so its progress is never restored.
        string record = "q";
        if (!isTutorialLevel)
        {
            for (int i = 0; i < recordInfo.hinted.Length; i++)
            {
                record += "_" + recordInfo.hinted[i].ToString();
            }

            for (int i = 0; i < recordInfo.revealed.Length; i++)
            {
                record += "_" + (recordInfo.revealed[i] ? recordInfo.revealedWords[i] : "0");
            }
        }
        else
        {
            for (int i = 0; i < recordInfo.hinted.Length; i++)
            {
                record += "_" + 0;
            }

            for (int i = 0; i < recordInfo.revealed.Length; i++)
            {
                record += "_" + 0;
            }
        }

        record += "_" + (recordInfo.isSolutioned ? 1 : 0);
        record += "_" + (recordInfo.isSolved ? 1 : 0);

        return record;
    }

    private List<string> hintedRecord = new List<string>();
    private List<string> revealedRecord = new List<string>();
    /// <summary>
    /// A missing value ("n") or one not starting with 'q' is replaced by a blank record. Entries 1
    /// to length - 3 are hint counts for the first half and revealed words for the second; for
    /// "q_1_0_0_0_CAT_0_0_0" (9 parts) that gives hints [1, 0, 0] and revealed [0, CAT, 0].
    /// </summary>
    private void LoadRecordInfo()
    {
        recordInfo = new RecordInfo();
        string record = null;

        if (gameMode == GameMode.Easy)
        {
            record = AY_Data.GetString("hintrecorder", _level.ToString(), "n");
        }
        else if (gameMode == GameMode.Daily)
        {
            record = AY_Data.GetString("dailyrecorder", _level.ToString(), "n");
        }
        else if (gameMode == GameMode.Fetched)
        {
            record = AY_Data.GetString("create_puzzle_recorder", GameApp.player.fetchedPuzzleID, "n");
        }

        if (record == "n" || record[0] != 'q')
        {
            record = CreateNewRecordInfo();
        }

        recordInfo.valueString = record;

        string[] split = record.Split('_');

        hintedRecord.Clear();
        revealedRecord.Clear();

        for (int i = 1; i < split.Length - 2; i++)
        {
            if (i - 1 < (split.Length - 3) / 2)
            {
                hintedRecord.Add(split[i]);
            }
            else
            {
                revealedRecord.Add(split[i]);
            }
        }

        recordInfo.isSolved = split[split.Length - 1] == "1";
        recordInfo.isSolutioned = split[split.Length - 2] == "1";

        // Revealed words are parsed first because ParseHintedInfo calls GetHintWord, which needs
        // to know which words are already claimed.
        ParseRevealedInfo(revealedRecord);
        ParseHintedInfo(hintedRecord);
    }

    public bool SelectLevelIsSolved()
    {
        return recordInfo.isSolved;
    }

    /// <summary>
    /// Spreads a total number of hints round-robin over the words, never more than a word's length
    /// and never more than all letters. With word lengths 3 and 4 and a total of 5, the passes give
    /// 1-1, 2-2 and then 3-2. The result is saved at once.
    /// </summary>
    private void RebuildHintedInfo(int hintedCount)
    {
        recordInfo.hinted = new int[levelInfo.words.Length];

        int minCharCount = 0;

        foreach (var item in levelInfo.words)
        {
            minCharCount += item.Length;
        }

        hintedCount = Mathf.Min(hintedCount, minCharCount);

        while (hintedCount > 0)
        {
            for (int i = 0; i < levelInfo.words.Length; i++)
            {
                if (hintedCount > 0)
                {
                    if (recordInfo.hinted[i] < levelInfo.words[i].Length)
                    {
                        ++recordInfo.hinted[i];
                        --hintedCount;
                    }
                }
            }
        }

        SaveRecordInfo();
    }

    /// <summary>
    /// One "_0_0" per word stands for one hint entry and one revealed entry, plus two flag zeros,
    /// so 3 words give "q_0_0_0_0_0_0_0_0".
    /// </summary>
    private string CreateNewRecordInfo()
    {
        string record = "q";
        for (int i = 0; i < levelInfo.words.Length; i++)
        {
            record += "_0_0";
        }

        record += "_0_0";
        return record;
    }

    /// <summary>
    /// Missing entries count as "0", and each count is capped at the word length. The stored hint
    /// text is rebuilt as that many leading letters of GetHintWord(i), not read from the save; all
    /// three mode branches do the same.
    /// </summary>
    private bool ParseHintedInfo(List<string> splittedInfo)
    {
        recordInfo.hinted = new int[levelInfo.words.Length];
        recordInfo.hintWords = new string[levelInfo.words.Length];

        int tempValue;
        for (int i = 0; i < levelInfo.words.Length; i++)
        {
            if (i >= splittedInfo.Count)
            {
                splittedInfo.Add("0");
            }

            if (gameMode == GameMode.Easy)
            {
                tempValue = int.Parse(splittedInfo[i]);

                if (tempValue > levelInfo.words[i].Length)
                {
                    tempValue = levelInfo.words[i].Length;
                }
                recordInfo.hinted[i] = tempValue;
                if (tempValue != 0)
                {
                    string w = GetHintWord(i);
                    if (w != null)
                    {
                        // 存储提示的字符串；
                        recordInfo.hintWords[i] = w.Substring(0, recordInfo.hinted[i]);
                    }
                }
            }
            else if (gameMode == GameMode.Daily)
            {
                tempValue = int.Parse(splittedInfo[i]);

                if (tempValue > levelInfo.words[i].Length)
                {
                    tempValue = levelInfo.words[i].Length;
                }
                recordInfo.hinted[i] = tempValue;
                if (tempValue != 0)
                {
                    string w = GetHintWord(i);
                    if (w != null)
                    {
                        // 存储提示的字符串；
                        recordInfo.hintWords[i] = w.Substring(0, recordInfo.hinted[i]);
                    }
                }
            }
            else if (gameMode == GameMode.Fetched)
            {
                tempValue = int.Parse(splittedInfo[i]);

                if (tempValue > levelInfo.words[i].Length)
                {
                    tempValue = levelInfo.words[i].Length;
                }
                recordInfo.hinted[i] = tempValue;
                if (tempValue != 0)
                {
                    string w = GetHintWord(i);
                    if (w != null)
                    {
                        // 存储提示的字符串；
                        recordInfo.hintWords[i] = w.Substring(0, recordInfo.hinted[i]);
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// An entry longer than one character is accepted as a found spelling when its length fits the
    /// slot and its letters can come from the queue. A rejected entry is replaced by "1" in the
    /// list only, and the slot stays unrevealed. A stored "1" reveals the slot with the level's own
    /// word.
    /// </summary>
    private void ParseRevealedInfo(List<string> splittedInfo)
    {
        recordInfo.revealed = new bool[levelInfo.words.Length];
        recordInfo.revealedWords = new string[levelInfo.words.Length];
        for (int i = 0; i < levelInfo.words.Length; i++)
        {
            if (splittedInfo.Count > i)
            {
                if (splittedInfo[i].Length > 1)
                {
                    if (splittedInfo[i].Length == levelInfo.words[i].Length)
                    {
                        if (isLoadAnswerRight(splittedInfo[i]))
                        {
                            recordInfo.revealedWords[i] = splittedInfo[i];

                            recordInfo.revealed[i] = true;
                        }
                        else
                        {
                            splittedInfo[i] = "1";
                        }
                    }
                    else
                    {
                        splittedInfo[i] = "1";
                    }


                }
                else
                {
                    if (splittedInfo[i] == "1")
                    {
                        recordInfo.revealedWords[i] = levelInfo.words[i];
                        recordInfo.revealed[i] = true;
                    }
                    else if (splittedInfo[i] == "0")
                    {
                        recordInfo.revealed[i] = false;
                    }

                }
            }
            else
            {
                recordInfo.revealed[i] = false;
            }
        }
    }
    #endregion

    private CanvasGroup _canvasGroup;
    /// <summary>
    /// Created or fetched on first use and synced with the current interactable value, so setting
    /// interactable before first access still takes effect.
    /// </summary>
    public CanvasGroup canvasGroup
    {
        get
        {
            if (_canvasGroup == null)
            {
                _canvasGroup = gameObject.GetComponent<CanvasGroup>();
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
                _canvasGroup.interactable = interactable;
                _canvasGroup.blocksRaycasts = interactable;
            }
            return _canvasGroup;
        }
    }

    //canvasGroup改变时，刷新interactable和block，遍历父类
    private readonly List<CanvasGroup> m_CanvasGroupCache = new List<CanvasGroup>();
    /// <summary>
    /// Walks up from this object: any non-interactable CanvasGroup blocks interaction, and the walk
    /// stops at the first level that blocks or ignores parent groups. The result is kept in
    /// m_GroupsAllowInteraction.
    /// </summary>
    private void OnCanvasGroupChanged()
    {
        bool shouldBeAllowed = true;
        for (Transform t = transform; t != null; t = t.parent)
        {
            t.GetComponents<CanvasGroup>(m_CanvasGroupCache);

            bool ignoreParent = false;
            for (int i = 0; i < m_CanvasGroupCache.Count; i++)
            {
                if (!m_CanvasGroupCache[i].interactable)
                {
                    shouldBeAllowed = false;
                    ignoreParent = true;
                }

                if (m_CanvasGroupCache[i].ignoreParentGroups)
                {
                    ignoreParent = true;
                }
            }
            if (ignoreParent)
                break;
        }

        if (shouldBeAllowed != m_GroupsAllowInteraction)
        {
            m_GroupsAllowInteraction = shouldBeAllowed;
        }
    }

    /// <summary>
    /// Number of revealed answer letters, counted by SetActiveAnswerBoxesState and compared against
    /// the total letter count in IsUseHintLevelUp.
    /// </summary>
    private int openWordsCount = 0;
    #region api
    public virtual bool IsInteractable()
    {
        return m_GroupsAllowInteraction && interactable;
    }

    // 新手引导需求

#region Tutorial  
    private IEnumerator PlayGestureAnim(List<CharVector2> charList)
    {
        // One loop of the tutorial gesture: the hand fades in on the first letter, then moves to
        // each next letter every 0.5 s, pressing it and extending the guide line. After the last
        // letter it clears the presses, fades out and waits before starting itself again while
        // simulatePlaying is set.
        var charBtn = FindCharBtn(charList[0].x, charList[0].y);
        guideHand.GetComponent<RectTransform>().localPosition = charBtn.transform.localPosition;
        m_PointLine.AddTutorialLine(charBtn.transform.localPosition, guideHand.gameObject);
        guideHand.transform.localScale = Vector3.one;
		guideHand.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        guideHand.GetComponent<CanvasGroup>().alpha = 0f;
        guideHand.gameObject.SetActive(true);
        guideHand.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);

        yield return new WaitForSeconds(0.5f);
        charBtn.OnEffectivePress();

        for (int i = 1; i < charList.Count; i++)
        {
            charBtn = FindCharBtn(charList[i].x, charList[i].y);
            Vector3 newPos = charBtn.transform.localPosition;

            guideHand.DOLocalMove(newPos, 0.5f);
            yield return new WaitForSeconds(0.5f);
            m_PointLine.AddTutorialLine(newPos, guideHand.gameObject);
            charBtn.OnEffectivePress();

        }

        yield return new WaitForSeconds(0.3f);
        for (int i = 0; i < charList.Count; i++)
        {
            charBtn = FindCharBtn(charList[i].x, charList[i].y);
            charBtn.OnCancelPress(false);
        }
        m_PointLine.RemoveTutorialLine();
        guideHand.GetComponent<CanvasGroup>().DOFade(0f, 0.3f);
        yield return new WaitForSeconds(0.5f);
        guideHand.gameObject.SetActive(false);
        yield return new WaitForSeconds(1f);

        if (simulatePlaying)
            simulateCoroutine = StartCoroutine(PlayGestureAnim(charList));

    }

    /// <summary>
    /// Makes the hand bob over the shuffle button in step 3 or the hint button in step 4, and
    /// restarts itself every 1.1 s until pauseHandAnim stops it; other steps bob at the hand's
    /// current position.
    /// </summary>
    public IEnumerator GuidHandClickAnim()
    {
        Vector3 pos = guideHand.transform.position;
        if (GuidIndex == 3)
        {
            pos = m_ShuffleBtn.transform.position + new Vector3(0.1f, 0f, 0f);
			guideHand.localRotation = Quaternion.Euler (0f, 0f, 165f);
        }
        else if (GuidIndex == 4)
        {
            pos = m_HintGuidBtn.transform.position - new Vector3(0.1f, 0f, 0f);
			guideHand.localRotation = Quaternion.Euler (0f, 180F, 165f);
        }

        guideHand.transform.position = pos + new Vector3(0f, 0.4f, 0f);
        guideHand.transform.localScale = Vector3.one;
        handImage.transform.localScale =  Vector3.one;
        guideHand.GetComponent<CanvasGroup>().alpha = 1f;
        if(!guideHand.gameObject.activeSelf)
            guideHand.gameObject.SetActive(true);

        guideHand.transform.DOMoveY(pos.y + 0.1f, 0.5f);
        yield return new WaitForSeconds(0.5f);

        guideHand.transform.DOMoveY(pos.y + 0.4f, 0.5f);

        yield return new WaitForSeconds(0.6f);
        guideHand.GetComponent<CanvasGroup>().alpha = 1f;
        handClickCoroutine = StartCoroutine(GuidHandClickAnim());
    }

    /// <summary>
    /// Stops the bobbing loop, finishes its tweens and hides the hand.
    /// </summary>
    public void pauseHandAnim()
    {
        if (handClickCoroutine != null)
        {
            StopCoroutine(handClickCoroutine);
            guideHand.transform.DOKill(true);
            guideHand.gameObject.SetActive(false);
            handClickCoroutine = null;
        }
    }

    /// <summary>
    /// Stops the running gesture and cancels every pressed look except the button with sortIndex
    /// charindex, which is the letter the player just touched; -1 clears them all.
    /// </summary>
    private void PauseSimulatePlay(int charindex = -1)
    {
        if (simulateCoroutine != null)
        {
            StopCoroutine(simulateCoroutine);
            for (int i = 0; i < allCharButtons.Length; i++)
            {
                if(charindex != allCharButtons[i].sortIndex)
                    allCharButtons[i].OnCancelPress(true);
                else
                    continue;
                   
            }
            guideHand.transform.DOKill(true);
            guideHand.gameObject.SetActive(false);
            simulateCoroutine = null;
        }

    }

    /// <summary>
    /// Restarts the gesture for the first unsolved word when none is running. After a newly found
    /// word it advances the tutorial text instead, and that step change starts the gesture when it
    /// needs one.
    /// </summary>
    private void ResumeSimulatePlay(bool right = false, bool isRevealed = false)
    {
        if (simulateCoroutine == null && simulatePlaying && !IsSolved())
        {
            List<int> unRevealed = new List<int>();
            GetUnrevealedAnswerIndices(ref unRevealed);
            int wordIndex = unRevealed[0];

            //回答正确，不是揭晓，进行文本提示
            if (right && !isRevealed)
            {
                SetTutorialText(true, 0);
                return;
            }
            simulateCoroutine = StartCoroutine(PlayGestureAnim(tutorialSln[wordIndex]));
        }
    }


    private bool simulatePlaying = false;
    /// <summary>
    /// Current tutorial step, 0 outside the guide; steps 1 to 5 are driven by SetTutorialText and
    /// change the answer rules in GetRightAnswerIndex and OnFinishSelect.
    /// </summary>
    private int GuidIndex = 0;

    /// <summary>
    /// Creates the guide hand under m_AnimLayer with its own Canvas sorted on the "Mask" layer at
    /// order 2, starting invisible, then enters step 1 and shows the gesture for the first unsolved
    /// word.
    /// </summary>
    public void StartSimulatePlay()
    {
        GameObject guideHandObj = GameObject.Instantiate(m_GuideHandPrefab);
        guideHandObj.name = "GuideHand";
        guideHand = guideHandObj.GetComponent<RectTransform>();
        handImage = guideHandObj.transform.GetChild(0);
        Canvas tempcvs = guideHandObj.AddComponent<Canvas>();
        guideHand.SetParent(m_AnimLayer.transform);
        guideHand.localScale = Vector3.one;
        tempcvs.overrideSorting = true;
        tempcvs.sortingLayerName = "Mask";
        tempcvs.sortingOrder = 2;
        guideHandObj.AddComponent<CanvasGroup>().alpha = 0f;


        SetTutorialText(true, 0);
        simulatePlaying = true;
        if (!IsSolved())
        {
            List<int> indices = new List<int>();
            GetUnrevealedAnswerIndices(ref indices);
            int wordIndex = indices[0];
            simulateCoroutine = StartCoroutine(PlayGestureAnim(tutorialSln[wordIndex]));
        }
    }

    /// <summary>
    /// With isIncrement it moves to the next step; otherwise it jumps to index only when that is
    /// non-zero and different, and else changes nothing. Each step then sets its text and raises or
    /// lowers objects on the "Mask" sorting layer.
    /// </summary>
    public void SetTutorialText(bool isIncrement = true, int index = 0)
    {
        if (isIncrement == true)
        {
            GuidIndex += 1;
        }
        else if (GuidIndex != index && index != 0)
        {
            GuidIndex = index;
        }
        else
        {
            return;
        }

        if (m_TutorialBarText != null)
        {
            // Step 1 shows the first two letters of word 0 and the whole word; shuffle and hint go
            // below the mask and the first answer line above it.
            if (GuidIndex == 1)
            {
                string tempstr = AY_Localization.GetText("TutorialBar1");
                m_TutorialBarText.text = string.Format(tempstr, levelInfo.words[0][0], levelInfo.words[0][1], levelInfo.words[0]);


                SetMaskShowDepth(m_ShuffleBtn, -1);
                SetMaskShowDepth(m_HintGuidBtn, -1);
                SetMaskShowDepth(answerLines[GuidIndex - 1], 1);
            }
            else if (GuidIndex == 2)
            {
                string tempstr = AY_Localization.GetText("TutorialBar2");
                tempstr = string.Format(tempstr, levelInfo.words[1]);
                // Step 2 re-enables the letters held back in step 1 and holds back every letter
                // off word 1's path, as SetCharButtonsInfo did for word 0.
                for (int i = 0; i < disableButtonChar.Count; i++)
                {
                    disableButtonChar[i].OnCancelPress(true);
                    disableButtonChar[i].CharEnable();
                }

                disableButtonChar.Clear();

                List<CharVector2> wordPath = tutorialSln[1];
                for (int i = 0; i < levelInfo.mapSize; i++)
                {
                    bool find = false;
                    for (int j = 0; j < wordPath.Count; j++)
                    {
                        if (i == wordPath[j].y)
                        {
                            find = true;
                            break;
                        }
                    }

                    if (!find)
                    {
                        CharButton btn = FindCharBtn("0" + i);
                        btn.OnEffectivePress();
                        btn.CharDisable();
                        disableButtonChar.Add(btn);
                    }


                }

                SetMaskShowDepth(answerLines[GuidIndex - 1], 1);//面序时间问题
                TutorialPromptUpdate(tempstr);
                if (!IsSolved())
                {
                    List<int> unRevealed = new List<int>();
                    GetUnrevealedAnswerIndices(ref unRevealed);
                    int wordIndex = unRevealed[0];
                    simulateCoroutine = StartCoroutine(PlayGestureAnim(tutorialSln[wordIndex]));
                }
            }
            else if (GuidIndex == 3)
            {
                // Step 3 frees all letters, stops the gesture and points the hand at shuffle; the
                // shuffle button becomes clickable above the mask 0.3 s later.
                for (int i = 0; i < disableButtonChar.Count; i++)
                {
                    disableButtonChar[i].OnCancelPress(true);
                    disableButtonChar[i].CharEnable();
                }
                disableButtonChar.Clear();

                PauseSimulatePlay(-1);
                string tempstr = AY_Localization.GetText("TutorialBar3");
                tempstr = string.Format(tempstr);
                TutorialPromptUpdate(tempstr);
                m_CharRefreshImg.SetActive(true);
                SetMaskShowDepth(answerLines[0], -1);//设置上层渲染层级才生效
                SetMaskShowDepth(answerLines[1], -1);
                SetMaskShowDepth(m_CharContainer, 1);
                handClickCoroutine = StartCoroutine(GuidHandClickAnim());
                GameUtils.WaitForSecondsDo(0.3f, () => { SetMaskShowDepth(m_ShuffleBtn, 1, true); });
            }
            else if (GuidIndex == 4)
            {
                // Step 4 lowers shuffle, raises all three answer lines and makes the hint button
                // clickable above the mask.
                SetMaskShowDepth(m_ShuffleBtn, -1);
                string tempstr = AY_Localization.GetText("TutorialBar4");
                tempstr = string.Format(tempstr);
                TutorialPromptUpdate(tempstr);
                m_CharRefreshImg.SetActive(false);
                SetMaskShowDepth(answerLines[0], 1);//设置上层渲染层级才生效
                SetMaskShowDepth(answerLines[1], 1);
                SetMaskShowDepth(answerLines[2], 1);

                handClickCoroutine = StartCoroutine(GuidHandClickAnim());
                SetMaskShowDepth(m_HintGuidBtn, 1, true);

            }
            else if (GuidIndex == 5)
            {
                string tempstr = AY_Localization.GetText("TutorialBar5");
                tempstr = string.Format(tempstr);
                TutorialPromptUpdate(tempstr);

                SetMaskShowDepth(m_CharContainer, 1, true);
                SetMaskShowDepth(m_HintGuidBtn, -1);
                // Marks word 1 as revealed in the record directly before restarting the gesture
                // for the first unsolved word.
                recordInfo.revealed[1] = true;
                simulatePlaying = true;
                if (!IsSolved())
                {
                    List<int> unRevealed = new List<int>();
                    GetUnrevealedAnswerIndices(ref unRevealed);
                    int wordIndex = unRevealed[0];
                    simulateCoroutine = StartCoroutine(PlayGestureAnim(tutorialSln[wordIndex]));
                }
            }

        }
    }

    //显示提示文字
    private void TutorialPromptUpdate(string str)
    {

        // Sets the tutorial bar text and opens the prompt.
        m_TutorialBarText.text = str;
        m_TutorialPrompt.Open();
    }


    /// <summary>
    /// Gives the object its own Canvas that overrides sorting on the "Mask" layer at the given
    /// order. With isPress it adds or enables a GraphicRaycaster so the object can receive clicks
    /// while raised; otherwise an existing raycaster is disabled.
    /// </summary>
    private void SetMaskShowDepth(GameObject go, int depth = 1, bool isPress = false)
    {
        Canvas tempcvs = go.GetComponent<Canvas>();
        if (tempcvs == null)
        {
            tempcvs = go.AddComponent<Canvas>();
        }
        tempcvs.overrideSorting = true;
        tempcvs.sortingLayerName = "Mask";
        tempcvs.sortingOrder = depth;

        GraphicRaycaster tempRc = go.GetComponent<GraphicRaycaster>();
        if (isPress)
        {
            if (tempRc == null)
            {
                tempRc = go.AddComponent<GraphicRaycaster>();
            }
            else
            {
                tempRc.enabled = true;
            }

        }
        else
        {
            if (tempRc != null)
            {
                tempRc.enabled = false;
            }
        }

    }


    /// <summary>
    /// Ends the gesture loop for good and destroys the hand; StartSimulatePlay must run again to
    /// bring it back.
    /// </summary>
    public void StopSimulatePlay()
    {
        PauseSimulatePlay();

        if (this.guideHand != null)
        {
            GameObject.DestroyObject(guideHand.gameObject);
        }
        simulatePlaying = false;
    }

    /// <summary>
    /// Skips the level once the revealed letter count from SetActiveAnswerBoxesState reaches the
    /// total letters of all words.
    /// </summary>
    public void IsUseHintLevelUp() // 使用提示过关
    {
        int allCharCount = 0;
        for (int i = 0; i < levelInfo.words.Length; i++) {
            allCharCount += levelInfo.words[i].Length;
        }

        if (openWordsCount >= allCharCount) {
            SkipCourseLevel();
        }
    }

    /// <summary>
    /// Stops all guidance, frees every letter, makes the letter container clickable above the mask,
    /// saves the win record only the first time the level is solved, then raises onLevelUp and
    /// leaves tutorial mode.
    /// </summary>
    public void SkipCourseLevel()
    {
        StopSimulatePlay();

        this.pauseHandAnim();

        if (isTutorialLevel)
            m_PointLine.RemoveTutorialLine();

        for (int i = 0; i < allCharButtons.Length; i++)
        {
            allCharButtons[i].OnCancelPress(true);
            allCharButtons[i].CharEnable();
        }

        disableButtonChar.Clear();

        SetMaskShowDepth(m_CharContainer, 1, true);
        m_CharRefreshImg.SetActive(false);

        if (!recordInfo.isSolved) {
            recordInfo.isSolved = true;
            OnWinSaveRecordInfo();
        }

        onLevelUp.Invoke();
        GuidIndex = 0;
        if (isTutorialLevel) {
            isTutorialLevel = false;
        }
    }

    #endregion

    #endregion

    #region struct
    /// <summary>
    /// UnityEvent subclasses with the word index, or word and letter index, as arguments.
    /// </summary>
    public class WordRevealedEvent : UnityEvent<int> { }

    public class LetterRevealedEvent : UnityEvent<int, int> { }

    /// <summary>
    /// Board settings for one map size; the name is only a label, and lookups go by array position.
    /// </summary>
    [System.Serializable]
    public class LayoutParam
    {
        public Sprite charNormal;
        public Sprite charSelected;
        public Vector2 charSize = new Vector2(420F, 420F);

        public string name;
        public LayoutParam(string name = "0-0", Vector2 charSize = default(Vector2))
        {
            this.name = name;
            this.charSize = charSize;
        }
    }

    /// <summary>
    /// Answer area settings for one column-by-line arrangement; answerSize is scaled by
    /// scalecoefficient, and spaceSize.x and punctuationSize.x are multipliers on box width.
    /// </summary>
    [System.Serializable]
    public class AnswerLayoutParam
    {

        public Sprite answerBg;
        public Sprite answerHinted;
        public Sprite answerRevealed;
        public Sprite answerReapeat;
        public Vector2 answerSize = new Vector2(140F, 140F);
        public Vector2 spacing = new Vector2(10F, 10F);
        public Vector2 spaceSize = new Vector2(1f, 1f);
        public Vector2 punctuationSize = new Vector2(0.5f, 1f);

        public int maxCountInLine = 6;

        public string name;
        public AnswerLayoutParam(string name = "0-0", int maxCountInLine = 10, Vector2 answerSize = default(Vector2), Vector2 spacing = default(Vector2))
        {
            this.name = name;
            this.maxCountInLine = maxCountInLine;
            this.answerSize = answerSize;
            this.spacing = spacing;
        }
    }

    [System.Serializable]
    public class CharStyle
    {
        [NonSerialized]
        public Sprite background;

        [NonSerialized]
        public Sprite pressedBackground;
        public Color textColor = Color.black;
        public Color pressedTextColor = Color.white;
        /// <summary>
        /// Both arrays are indexed by mapSize - 1, like m_LayoutParams.
        /// </summary>
        public int[] fontSizes = new int[] { 60, 255, 170, 135, 115, 75, 60 };

        public int[] charDistance = new int[] { 300, 300, 300, 300, 300, 300, 300 };
        [NonSerialized]
        public int fontSize = 10;
    }

    [System.Serializable]
    public class AnswerCharStyle
    {

        [NonSerialized]
        public Sprite background;
        [NonSerialized]
        public Sprite hintedBackground;
        [NonSerialized]
        public Sprite revealedBackground;
        [NonSerialized]
        public Sprite repeatBackground;
        public Color textColor = Color.black;
        public Color hintedTextColor = new Color(255 / 255F, 189F / 255F, 104F / 255F);
        public Color revealedTextColor = Color.white;
        public Color inactiveTextColor = Color.white;
        public Color repeatTextColor = Color.white;
        /// <summary>
        /// Indexed by answerParamIndex, so it needs one entry per m_AnswerLayoutParams entry; 12
        /// here for 12 layouts.
        /// </summary>
        public int[] fontSizes = new int[] { 10, 80, 67, 60, 55, 42, 38, 38, 38, 38, 38, 38 };

        [HideInInspector]
        public int fontSize = 10;
    }

    /// <summary>
    /// Durations are in seconds; charRevealTime delays the letter and word events after a reveal,
    /// and charFallTime is the length of the fall tween and its wait.
    /// </summary>
    [System.Serializable]
    public class TweenParam
    {
        //字母出现
        public float charInitTimeAll = 0.6F;
        public float charInitTime = 0.15F;
        public AnimationCurve charInitCurve = AnimationCurve.Linear(0F, 0F, 1F, 1F);

        //字母到反馈区动画
        public float charRevealTime = 0.3F;
        public float charRevealInterval = 0.06F;
        public AnimationCurve charRevealPosCurve = AnimationCurve.Linear(0F, 0F, 1F, 1F);
        public AnimationCurve charRevealScaCurve = AnimationCurve.Linear(0F, 0F, 1F, 1F);

        //揭晓盘面
        public float charFallTime = 0.4F;
        public AnimationCurve charFallCurve = AnimationCurve.Linear(0F, 0F, 1F, 1F);

        //揭晓全部字母
        public float charReleaseTime = 0.4F;
        public AnimationCurve charReleaseCurve = AnimationCurve.Linear(0F, 0F, 1F, 1F);
    }

    /// <summary>
    /// reavealAnswerUseAnim is passed to every AnswerBox.ToOpen call when a word is revealed.
    /// </summary>
    [System.Serializable]
    public class AnimParam
    {
        //字母到反馈面行动画
        public bool toAnswerBoxAutoScale = false;
        public bool reavealAnswerUseAnim = true;
        public Vector3 toAnswerBoxCharScale = Vector3.zero;
    }
    #endregion
}
