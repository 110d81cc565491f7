/*
 * Runs the word-puzzle play screen around CoreController: it loads the current Solo, Daily or
 * Fetched level into the controller and subscribes to its events. Those events become sounds,
 * rotating prompt bars, hint and extra-word button states, and a letter readout above the board.
 * The lifecycle runs OnInit, then OnLoad (InitCurrLevel, StartPlay, ShowCourseObj), then
 * OnEnterEnd (letter entrance, then tutorial and condition events), then OnExitBegin. A level up
 * opens a per-mode win dialog held in winView, winDailyView or winFetchedView; a non-null
 * reference marks that win state. Its close handlers either load the next level in place or leave
 * for another screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using AY_Common;
using SYVORIX.UIFrame;
using RalbeVex.Public;
using Facebook.Unity;

public class PlayGroundScreen : AY_ScreenView
{

    /// <summary>
    /// Owns the board, answers and input; nearly every handler here reads its state or calls into
    /// it, so it must be assigned before OnInit runs.
    /// </summary>
    [SerializeField]private CoreController m_CoreController;
    
    [SerializeField]private TitleDefault m_TitleDefault;
    /// <summary>
    /// Tag passed to GetSpecialMainLevelTitle when m_TitleDefault is PackSpecTitle; other title
    /// modes ignore it.
    /// </summary>
    [SerializeField]private string m_SpecTitleTag;

    [SerializeField]private ITitleUpdater m_TitleUpdater;
    [SerializeField]private ITitleAnim m_TitleAnim;

    [SerializeField]private GameObject m_RevealLetterParticle;
    [SerializeField]private GameObject m_TitleImage;
    [SerializeField]private Text m_TitleText;
    [SerializeField]private Text m_SolvedText;
    [SerializeField]private PromptBar m_StuckPrompt;
    [SerializeField]private PromptBar m_TutorialPrompt;
    /// <summary>
    /// Pool of prompt bars shared by every short message; m_HideWordsPromptText and
    /// HidePromptCanvas are indexed in parallel with it, so all three must have the same length and
    /// order, and the list must not be empty because several handlers take an index modulo its
    /// count.
    /// </summary>
    [SerializeField]private List<PromptBar> m_HideWordsPrompt;
    [SerializeField]private GameObject m_ReloadButton;
    [SerializeField]private GameObject m_ShuffleButton;

    [SerializeField]private GameObject m_HintButton;
    [SerializeField]private GameObject m_HintOverButton;
    [SerializeField]private GameObject m_MoreHintButton;
    [SerializeField]private GameObject m_HintGuidButton;
    [SerializeField]private GameObject m_SkipButtion;
    [SerializeField]private GameObject m_HideWordsButton;
    [SerializeField]private GameObject m_OneKeyBtn;

    [SerializeField]private Text m_HintCountText;
    [SerializeField]private Text m_HintOverText;
    [SerializeField]private List<Text> m_HideWordsPromptText;
    [SerializeField]private Text m_ExtraCountText;

    /// <summary>
    /// When false, win dialogs are not closed through CloseView; their close handlers run at once
    /// instead.
    /// </summary>
    [SerializeField]private bool m_CloseWinviewOnExit = true;
    /// <summary>
    /// When true, the more-hint button always opens the shop instead of checking the share flags.
    /// </summary>
    [SerializeField]private bool m_MoreHintBtnOpenShop;
    /// <summary>
    /// Chooses whether the title text falls back to GetTitleDefault or to empty when no letters are
    /// pressed.
    /// </summary>
    [SerializeField]private bool m_ReleasedShowDfltTitle = true;

    [SerializeField]private GameObject m_MaskImg;
    [SerializeField]private GameObject m_TopObj;

    /// <summary>
    /// Number of numbered click sounds to cycle through; must be at least 1 since AudioOnCharClick
    /// takes the index modulo it.
    /// </summary>
    [SerializeField]private int m_CharClickAudioCount = 1;
    [SerializeField]private int m_WordRightAudioCount = 1;
    [SerializeField]private float m_CntHeightOutAnswer = 1100f;
    /// <summary>
    /// Duration handed to CharResetPositionAnim on shuffle; the tutorial text change waits this
    /// long plus 0.1 s so it appears after the letters settle.
    /// </summary>
    [SerializeField]private float m_ShuffleClickInteTime = 0.3f;

    /// <summary>
    /// Result of the last level win, filled by HandleLevelUp and read by the win-dialog close
    /// handlers to pick the next screen.
    /// </summary>
    private Player.LevelWinInfo winInfo;
    
    /// <summary>
    /// Non-null only while the Solo win dialog is open; IsWinState and BtnBack rely on it being
    /// cleared in the dialog's close callback.
    /// </summary>
    private AY_DialogView winView;
    private AY_DialogView winDailyView;
    private AY_DialogView winFetchedView;

    /// <summary>
    /// Level numbers parsed from the "tutorial_levels" parameter; IsTutorialLevel looks the current
    /// level up here, and the list is only filled once, in OnInit.
    /// </summary>
    private List<int> tutorialLevels = new List<int>();
    private bool isTutorialLevel;

    /// <summary>
    /// Canvas of each prompt bar, same index as m_HideWordsPrompt, so sortingOrder can raise the
    /// newest bar above older ones.
    /// </summary>
    private List<Canvas> HidePromptCanvas = new List<Canvas>();

    /// <summary>
    /// Count of prompt messages shown so far; it both picks the next bar (modulo the pool size) and
    /// becomes that bar's sorting order, so later messages draw on top.
    /// </summary>
    private int hideRepeatCount;
    /// <summary>
    /// Index of the bar last used by OnHideWordBtnClick; it moves on only when some bar is still
    /// animating.
    /// </summary>
    private int forwardHidePromptindex;

    private string btnClickAudio = "OnButtonClick";

    [SerializeField] private GameObject m_SingleCharTexts;
    [SerializeField] private GameObject m_DoubleCharTexts;
    [SerializeField] private List<Text> singleSelectTexts;
    [SerializeField] private List<Text> doubleSelectTexts;

    /// <summary>
    /// Running fade coroutine for the pressed-letter readout, or null; PausePressStrAnimPlay uses
    /// it to know whether a fade must be cancelled.
    /// </summary>
    private Coroutine PressStrCoroutine;

    /// <summary>
    /// Cached lazily in PlayPressStrAnim; stays null until the first fade, which is why every use
    /// checks for null.
    /// </summary>
    private CanvasGroup singleCharCanvas;
    private CanvasGroup doubleCharCanvas;

    Player player
    {
        get
        {
            return GameApp.player;
        }
    }

    LevelMgr levelMgr
    {
        get { return GameApp.levelMgr; }
    }

    /// <summary>
    /// One-time setup: parses tutorial levels, hooks hint count changes and the interstitial-hide
    /// message, then initialises the controller and collects prompt canvases.
    /// </summary>
    public override void OnInit()
    {
        base.OnInit();

        // Expects a comma list such as "1,2,5"; RemoveEmptyEntries drops gaps, so "1,,2" still
        // yields two entries.
        string tutorialLvlStr = AY_Data.GetString("gameparams", "tutorial_levels", ParamsUtils.GetDefault<string>("tutorial_levels"));
        string[] tutorialLvlArray = tutorialLvlStr.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        for(int i = 0; i < tutorialLvlArray.Length; i++){
            int tutoriallvl;
            // The parse result is ignored; an entry that fails to parse is added as 0 because
            // int.TryParse writes 0 to its out value on failure.
            int.TryParse(tutorialLvlArray[i], out tutoriallvl);
            tutorialLevels.Add(tutoriallvl);
        }

        // Both increase and decrease refresh the count text and button states; OnUninit removes
        // these listeners again.
        HintMgr.onHintIncrease.AddListener(OnHintCountChanged);
        HintMgr.onHintDecrease.AddListener(OnHintCountChanged);

        // After an interstitial ad hides, OnADMouseUp ends any selection so a drag interrupted by
        // the ad doesn't stay half-pressed; this listener is removed in OnExitBegin.
        viewManager.AddListener("adinterstitial_hide", this.OnADMouseUp);

        m_CoreController.Init();
        // Must run after the prompt list is assigned, since every prompt handler indexes
        // HidePromptCanvas in step with m_HideWordsPrompt.
        GetHideCanvas();
    }

    /// <summary>
    /// InitCurrLevel comes first because it sets isTutorialLevel, which ShowCourseObj reads to
    /// switch tutorial objects on or off.
    /// </summary>
    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        InitCurrLevel();
        FitAdBanner(false);
        StartPlay();
        ShowCourseObj();
    }

    /// <summary>
    /// Only the hint listeners are removed here; the interstitial listener and controller listeners
    /// are handled in OnExitBegin and StopPlay.
    /// </summary>
    public override void OnUninit()
    {
        base.OnUninit();

        HintMgr.onHintIncrease.RemoveListener(OnHintCountChanged);
        HintMgr.onHintDecrease.RemoveListener(OnHintCountChanged);
    }

    /// <summary>
    /// Input stays disabled from here until the letter entrance animation finishes; only then do
    /// the tutorial and the condition-event dialogs start.
    /// </summary>
    public override void OnEnterEnd()
    {
        base.OnEnterEnd();


        SetDisable();
        m_CoreController.InitCharacters();
        // Two frames give the freshly created letters time to be laid out before their entrance
        // animation reads positions.
        WaitForFramesDo(2, () =>
        {
            m_CoreController.PlayCharEnterAnim(() =>
            {
                SetEnable();
                StartForTutorial();

                CheckConditionEvents();
            });
        });
        // Runs on a fixed 0.5 s timer, independent of the entrance animation callback.
        WaitForSecondsDo(0.5f, m_CoreController.IsUseHintLevelUp);
    }

    /// <summary>
    /// Closes every prompt at once (no close animation) and hides tutorial-only objects so nothing
    /// lingers during the exit transition.
    /// </summary>
    public override void OnExitBegin()
    {
        base.OnExitBegin();


        if (m_StuckPrompt != null)
        {
            m_StuckPrompt.CloseNow();
        }
        if (m_TutorialPrompt != null)
        {
            m_TutorialPrompt.CloseNow();
        }
        for (int i = 0; i < m_HideWordsPrompt.Count; i++)
        {
            m_HideWordsPrompt [i].CloseNow ();
        }

        if (m_MaskImg != null)
        {
            m_MaskImg.SetActive(false);
        }
        if (m_SkipButtion != null)
        {
            m_SkipButtion.SetActive(false);
        }
        if (m_HideWordsButton != null)
        {
            m_HideWordsButton.SetActive(false);
        }

        // Stops the tutorial's simulated play before the exit animation so the scripted hand
        // doesn't keep driving letters.
        m_CoreController.StopSimulatePlay();
        m_CoreController.PlayCharExitAnim();

        viewManager.RemoveListener("adinterstitial_hide", this.OnADMouseUp);
    }
    /// <summary>
    /// Maps button names to handlers before the base class wires them; the skip and one-key buttons
    /// share OnSkipBtnClick, and both back buttons share BtnBack.
    /// </summary>
    protected override void InitButton()
    {

        BtnActions.Add("btn_Help", OnHelpBtnClick);
        BtnActions.Add("btn_Reload", OnBtnReloadClick);
        BtnActions.Add("btn_Shuffle", OnBtnShuffleClick);
        BtnActions.Add("btn_Hint", OnBtnHintClick);
        BtnActions.Add("btn_MoreHint", OnMoreHintBtnClick);
        BtnActions.Add("btn_HintGuid", OnHintGuidBtnClick);
        BtnActions.Add("btn_Skip", OnSkipBtnClick);
        BtnActions.Add("btn_OneKey", OnSkipBtnClick);
        BtnActions.Add("btn_ExtraWords", OnExtraBtnClick);
        BtnActions.Add("btn_Back", BtnBack);
        BtnActions.Add("btn_AndroidBack", BtnBack);

        base.InitButton();
    }

    private void OnWordRight()
    {
        UpdateHintButton();
    }

    /// <summary>
    /// Starts the reload button spinning as a visual cue; OnBtnReloadClick stops it. The
    /// stuck-mention prompt is requested through the player's condition-event system.
    /// </summary>
    private void OnCoreStuck()
    {
        RotationAnim anim = m_ReloadButton.GetComponent<RotationAnim>();
        if (anim != null)
        {
            anim.StartRotate();
        }
        player.ConditionEvent("StackMention", EventStuckMention, 0);
    }

    /// <summary>
    /// Shows the swipe prompt on the next bar in the pool. Example with three bars: the fourth
    /// message uses bar 0 with sortingOrder 3, above bars 1 and 2, while any other bar still
    /// mid-animation is closed.
    /// </summary>
    private void OnCoreCharClickOver(){
        int index = hideRepeatCount % m_HideWordsPrompt.Count;
        m_HideWordsPromptText [index].text = AY_Localization.GetText ("PlaySwipProm");
        for (int i = 0; i < m_HideWordsPrompt.Count; i++) {
            if (i != index && !m_HideWordsPrompt [i].isAnimComplete) {
                m_HideWordsPrompt [i].Close ();
            }
        }
        m_HideWordsPrompt [index].Open ();
        HidePromptCanvas [index].sortingOrder = hideRepeatCount;
        hideRepeatCount++;
    }

    /// <summary>
    /// Fills HidePromptCanvas in the same order as m_HideWordsPrompt; a bar without a Canvas adds
    /// null and fails later when its sortingOrder is set.
    /// </summary>
    void GetHideCanvas(){
        for (int i = 0; i < m_HideWordsPrompt.Count; i++) {
            HidePromptCanvas.Add (m_HideWordsPrompt [i].GetComponent<Canvas> ());
        }
    }
        
    /// <summary>
    /// Called when the player finds an extra word; tutorial levels skip all feedback.
    /// </summary>
    private void OnFindHideWord(){  

        if(isTutorialLevel)
            return;
        
        AY_AudioMgr.PlaySoundByUnity("ExtraWord");

        int hidewordsCount = AnswerWordsMgr.LoadAnswerWordsCount;
        bool IsShowAnswer = AnswerWordsMgr.IsShowAnswerBtn;

        // A count of exactly 1 means this is the first extra word found, which triggers the
        // introduction dialog.
        if (hidewordsCount == 1)
        {
            StartCoroutine(ShowHidewordFindDialog());
        }
        
        // When the extra-word button is already shown, it pulses from 1.3× scale and its count
        // text flashes from white over 0.6 s before the count is refreshed.
        if (IsShowAnswer)
        {
            AY_AudioMgr.PlaySoundByUnity(btnClickAudio);
            AY_Tween.ScaleFrom(m_HideWordsButton, AY_Tween.Hash("x", 1.3f, "y", 1.3f, "time", 0.6f, "easetype", AY_Tween.EaseType.linear));
            AY_Tween.ColorFrom(m_ExtraCountText.gameObject, AY_Tween.Hash("color", Color.white, "time", 0.6f, "easetype", AY_Tween.EaseType.linear));
        }
        HideWordsCountUpdate();

    }

    /// <summary>
    /// Yielding WaitForSeconds(0) defers the condition event by at least one frame, after
    /// OnFindHideWord has finished updating the button.
    /// </summary>
    private IEnumerator ShowHidewordFindDialog()
    {
        yield return new WaitForSeconds(0);
        player.ConditionEvent("ExtraWordsShow", EventHideWordShow, 0);
    }
    
    /// <summary>
    /// Same rotating-bar routine as OnCoreCharClickOver, with the "already found" message and an
    /// error sound.
    /// </summary>
    private void OnFindHideWordRepeat()
    {

        if(isTutorialLevel)
            return;
        
        AY_AudioMgr.PlaySoundByUnity("Error");

        int index = hideRepeatCount % m_HideWordsPrompt.Count;
        m_HideWordsPromptText[index].text = AY_Localization.GetText("ExtraPrompt1");
        for (int i = 0; i < m_HideWordsPrompt.Count; i++) {
            if (i != index && !m_HideWordsPrompt [i].isAnimComplete) {
                m_HideWordsPrompt [i].Close ();
            }
        }
        m_HideWordsPrompt [index].Open ();
        HidePromptCanvas [index].sortingOrder = hideRepeatCount;
        hideRepeatCount++;
        
    }

    /// <summary>
    /// Same rotating-bar routine, shown when the pressed letters have a length the level doesn't
    /// accept.
    /// </summary>
    private void OnPressLengthError()
    {

        if(isTutorialLevel)
            return;
  
        AY_AudioMgr.PlaySoundByUnity("Error");

        int index = hideRepeatCount % m_HideWordsPrompt.Count;
        m_HideWordsPromptText[index].text = AY_Localization.GetText("LengthErrorPrompt");
        for (int i = 0; i < m_HideWordsPrompt.Count; i++) {
            if (i != index && !m_HideWordsPrompt [i].isAnimComplete) {
                m_HideWordsPrompt [i].Close ();
            }
        }
        m_HideWordsPrompt [index].Open ();
        HidePromptCanvas [index].sortingOrder = hideRepeatCount;
        hideRepeatCount++;
    }

    /// <summary>
    /// Chooses one of three states: hints exhausted for this level (over button), no hints owned
    /// (more-hint button) or normal hint button; tutorial levels keep the buttons set by
    /// ShowCourseObj.
    /// </summary>
    private void UpdateHintButton()
    {
        if(isTutorialLevel)
            return;
        
        if (!m_CoreController.CanUseHint())
        {
            // Once every answer is solved the buttons are left as they are, so the win flow isn't
            // disturbed.
            if(m_CoreController.IsAllAnswerRight())
                return;

            m_HintButton.SetActive(false);
            m_HintOverButton.SetActive(true);
            // The over button shows the same formatted count as the normal button when hints
            // remain, else the plain "Hint" text.
            if (HintMgr.hintCount > 0)
            {
                m_HintOverText.text = m_HintCountText.text;
            }
            else
            {
                m_HintOverText.text = AY_Localization.GetText("Hint");
            }
            m_MoreHintButton.SetActive(false);
        }
        else
        {
            m_HintOverButton.SetActive(false);
            if (HintMgr.hintCount <= 0)
            {
                m_MoreHintButton.SetActive(true);
                m_HintButton.SetActive(false);
            }
            else
            {
                m_HintButton.SetActive(true);
                m_MoreHintButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Formats the owned hint count into the localized pattern; an empty or missing pattern falls
    /// back to "{0}", so 3 hints shows "3".
    /// </summary>
    private void HintCountUpdate()
    {
        string hintStr = AY_Localization.GetText("HintCount");
        hintStr = string.IsNullOrEmpty(hintStr)? "{0}": hintStr;
        m_HintCountText.text = string.Format(hintStr, HintMgr.hintCount.ToString());
    }

    /// <summary>
    /// The extra-word button appears only when its flag is set and the level reaches
    /// ExtraLimitLevel; on tutorial levels the method returns without touching the button.
    /// </summary>
    private void HideWordsCountUpdate()
    {
        bool IsShowAnswer = AnswerWordsMgr.IsShowAnswerBtn;
        if (IsShowAnswer && m_CoreController.level >= m_CoreController.ExtraLimitLevel)
        {
            if(isTutorialLevel)
                return;
            
            m_ExtraCountText.text = string.Format(AY_Localization.GetText("HideWordBtn"), AnswerWordsMgr.LoadAnswerWordsCount.ToString());
            m_HideWordsButton.SetActive(true);
        }else
        {
            m_HideWordsButton.SetActive(false);
        }

    }

    private void OnHintCountChanged(int count)
    {
        HintCountUpdate();
        UpdateHintButton();
    }

    /// <summary>
    /// Ignored once the level is complete. Unless m_MoreHintBtnOpenShop forces the shop, the shop
    /// opens only when both share flags are recorded; otherwise the more-hint dialog opens.
    /// </summary>
    private void OnMoreHintBtnClick()
    {
        if (m_CoreController.levelInfo != null && m_CoreController.IsAllAnswerRight())
            return;
        
        AY_AudioMgr.PlaySound(btnClickAudio);
        if (m_MoreHintBtnOpenShop)
        {
            viewManager.PopupDialogByDef("ShopDialog");
        }
        else
        {
            if(AY_Data.GetBool("apprecorder", "FBShare", false) && AY_Data.GetBool("apprecorder", "TwitterShare", false))
            {
                viewManager.PopupDialogByDef("ShopDialog");
            }else
            {
                viewManager.PopupDialogByDef("MoreHintDialog");
            }
        }
    }

    /// <summary>
    /// Spends a hint through the controller and refreshes the text and buttons at once, without
    /// waiting for the hint-count event.
    /// </summary>
    private void OnBtnHintClick()
    {
        if (m_CoreController.levelInfo != null && m_CoreController.IsAllAnswerRight())
            return;

        AY_AudioMgr.PlaySound(btnClickAudio);
        m_CoreController.UseHint(true);

        HintCountUpdate();
        UpdateHintButton();
    }

   
    /// <summary>
    /// Acts only on a tutorial level whose first how-to-play flag is still set: it closes prompts,
    /// pauses the hand animation, reveals a hint and switches the tutorial text to step 5.
    /// </summary>
    private void OnHintGuidBtnClick()
    {
        AY_AudioMgr.PlaySound(btnClickAudio);

        if(isTutorialLevel && AY_Data.GetBool("eventrecorder", "FirstHTP", true))
        {
            if (m_StuckPrompt != null)
            {
                m_StuckPrompt.Close();
            }

            if (m_TutorialPrompt != null)
            {
                m_TutorialPrompt.CloseNow();
            }
            
            m_CoreController.pauseHandAnim();
            m_CoreController.UseHint(true);
            m_CoreController.SetTutorialText(false, 5);
        }
    }

    /// <summary>
    /// Reports the extra-word count on the next prompt bar, choosing the "ExtraPrompt2" text for
    /// more than one word and "ExtraPrompt3" otherwise.
    /// </summary>
    private void OnExtraBtnClick()
    {
        if (isTutorialLevel)
            return;
        
        AY_AudioMgr.PlaySoundByUnity(btnClickAudio);

        int index = hideRepeatCount % m_HideWordsPrompt.Count;
        if (AnswerWordsMgr.LoadAnswerWordsCount > 1)
        {
            m_HideWordsPromptText [index].text = string.Format(AY_Localization.GetText ("ExtraPrompt2"), AnswerWordsMgr.LoadAnswerWordsCount);
        } else
        {
            m_HideWordsPromptText [index].text = string.Format(AY_Localization.GetText ("ExtraPrompt3"), AnswerWordsMgr.LoadAnswerWordsCount);
        }
        for (int i = 0; i < m_HideWordsPrompt.Count; i++) {
            if (i != index && !m_HideWordsPrompt [i].isAnimComplete) {
                m_HideWordsPrompt [i].Close ();
            }
        }
        m_HideWordsPrompt [index].Open ();
        HidePromptCanvas [index].sortingOrder = hideRepeatCount;
        hideRepeatCount++;

    }

    /// <summary>
    /// The skip itself waits 0.15 s in SetSkipAction, so the click sound plays before the level
    /// changes.
    /// </summary>
    private void OnSkipBtnClick()
    {
        AY_AudioMgr.PlaySound(btnClickAudio);

        StartCoroutine(SetSkipAction());

    }

    private void OnTestAudioBtnClick(){
        viewManager.PopupDialogByDef("TestAudioDialog");
    }

    /// <summary>
    /// Closes the tutorial prompt first so it doesn't stay over the next level.
    /// </summary>
    private IEnumerator SetSkipAction()
    {
        yield return new WaitForSeconds(0.15f);

        if (m_TutorialPrompt != null)
        {
            m_TutorialPrompt.CloseNow();
        }

        m_CoreController.SkipCourseLevel();
    }

    /// <summary>
    /// Shows the extra-word count on a bar; when any bar is still animating it moves to the next
    /// bar and closes the old one, so two bars don't overlap. Example with two bars, index 0 busy:
    /// bar 1 opens and bar 0 closes.
    /// </summary>
    private void OnHideWordBtnClick()
    {
        AY_AudioMgr.PlaySound(btnClickAudio);

        bool isExistShow = false;
        int index = forwardHidePromptindex;
        for(int i=0; i<m_HideWordsPrompt.Count; i++){
            if (!m_HideWordsPrompt [i].isAnimComplete) {
                isExistShow = true;
            }
        }

        if (isExistShow) {
            forwardHidePromptindex = (forwardHidePromptindex + 1) % m_HideWordsPrompt.Count;
        }
        
        int answerWordsCount = AnswerWordsMgr.LoadAnswerWordsCount;
        if (answerWordsCount <= 1)
        {
            m_HideWordsPromptText[forwardHidePromptindex].text = string.Format(AY_Localization.GetText ("HideWordBar_Single"), answerWordsCount);
        }else{
            m_HideWordsPromptText[forwardHidePromptindex].text = string.Format(AY_Localization.GetText ("HideWordBar_Plural"), answerWordsCount);
        }

        // Fixed font size applied only on this path.
        m_HideWordsPromptText[forwardHidePromptindex].fontSize = 55;
        m_HideWordsPrompt [forwardHidePromptindex].Open ();
        if (isExistShow) {
            m_HideWordsPrompt [index].Close ();
        }

        // Blocks clicks on the button for one second (see SetHideButtonType) to avoid reopening
        // bars mid-animation.
        m_HideWordsButton.GetComponent<Image>().raycastTarget = false;
        StartCoroutine(SetHideButtonType());

    }

    private IEnumerator SetHideButtonType()
    {
        yield return new WaitForSeconds(1.0f);
        m_HideWordsButton.GetComponent<Image>().raycastTarget = true;
    }

    /// <summary>
    /// Prompts close and the spin stops before the completion check, so they are cleared even when
    /// the level is already solved.
    /// </summary>
    private void OnBtnReloadClick()
    {

        if (m_StuckPrompt != null)
        {
            m_StuckPrompt.Close();
        }
        if (m_TutorialPrompt != null)
        {
            m_TutorialPrompt.CloseNow();
        }

        RotationAnim anim = m_ReloadButton.GetComponent<RotationAnim>();
        if (anim != null)
        {
            anim.StopRotate(true);
        }

        if (m_CoreController.levelInfo != null && m_CoreController.IsAllAnswerRight())
            return;

        AY_AudioMgr.PlaySound(btnClickAudio);
        m_CoreController.Reset();

        UpdateHintButton();

        // Waits for the full character reset animation plus 0.05 s before restarting the tutorial;
        // a shorter delay would start the hand while letters are still moving.
        float delay = m_CoreController.tweenParam.charInitTimeAll + 0.05f;
        WaitForSecondsDo(delay, StartForTutorial);
    }

    /// <summary>
    /// Shuffles the letters with m_ShuffleClickInteTime as the animation time and disables clicks
    /// on the shuffle button; on tutorial levels board input is also turned off.
    /// </summary>
    private void OnBtnShuffleClick()
    {

        if (m_StuckPrompt != null)
        {
            m_StuckPrompt.Close();
        }
        if (m_TutorialPrompt != null)
        {
            m_TutorialPrompt.CloseNow();
        }

        if (m_CoreController.levelInfo != null && m_CoreController.IsAllAnswerRight())
            return;

        AY_AudioMgr.PlaySound(btnClickAudio);

        if (isTutorialLevel)
        {
            m_CoreController.interactable = false;
        }

        m_ShuffleButton.GetComponent<Image>().raycastTarget = false;
        m_CoreController.CharResetPositionAnim (m_ShuffleClickInteTime);

        // In the first-time tutorial the text moves to step 4 just after the shuffle finishes.
        if (isTutorialLevel && AY_Data.GetBool("eventrecorder", "FirstHTP", true))
        {
            m_CoreController.pauseHandAnim();
            GameUtils.WaitForSecondsDo(m_ShuffleClickInteTime + 0.1f, () => {
                m_CoreController.SetTutorialText(false, 4);
            });
        }

    }

    private void OnHelpBtnClick()
    {
        if (m_CoreController.levelInfo != null && m_CoreController.IsAllAnswerRight())
            return;

        AY_AudioMgr.PlaySound(btnClickAudio);
        viewManager.PopupDialogByDef("HelpDialog");
    }

    /// <summary>
    /// Passes false to OnFinishSelect; this runs when an interstitial ad is hidden.
    /// </summary>
    private void OnADMouseUp()
    {
        m_CoreController.OnFinishSelect(false);
    }

    /// <summary>
    /// Solo levels may show the size notice, Daily levels the how-to-play dialog; Fetched levels
    /// trigger neither.
    /// </summary>
    private void CheckConditionEvents()
    {
        if(GameApp.Mode == GameMode.Solo)
        {      
            player.ConditionEvent("SizeMention", this.EventSizeMention, 0);
        }else if(GameApp.Mode == GameMode.Daily){
            player.ConditionEvent("FirstHTP", EventFirstHTP, 0);
        }
    }

    /// <summary>
    /// Subscribes this screen to every controller event and installs the sound callbacks; StopPlay
    /// undoes the same list and then uninitialises the level.
    /// </summary>
    private void StartPlay()
    {
        m_CoreController.onLevelUp.AddListener(OnLevelUp);
        m_CoreController.onWordRight.AddListener(OnWordRight);
        m_CoreController.onStuck.AddListener(OnCoreStuck);
        m_CoreController.onCharClickOver.AddListener (OnCoreCharClickOver);
        m_CoreController.onPressLengthError.AddListener (OnPressLengthError);
        m_CoreController.onLetterRevealed.AddListener(OnLetterRevealed);
        m_CoreController.onPressedStrChanged.AddListener(OnPressedStrChanged);
        m_CoreController.onPressedStrDisAble.AddListener(onPressedStrDisAble);
        m_CoreController.onFindHideWord.AddListener(OnFindHideWord);
        m_CoreController.onFindHideWordRepeat.AddListener(OnFindHideWordRepeat);

        // These are plain delegates, not events, so each assignment replaces any earlier callback.
        m_CoreController.CharPressedSoundAction = AudioOnCharClick;
        m_CoreController.WordRightSoundAction = AudioOnWordRight;
        m_CoreController.WordRepeatSoundAction = AudioOnWordRepeat;
        m_CoreController.WordErrorSoundAction = AudioOnWordError;
    }

    private void StopPlay()
    {
        m_CoreController.onLevelUp.RemoveListener(OnLevelUp);
        m_CoreController.onWordRight.RemoveListener(OnWordRight);
        m_CoreController.onStuck.RemoveListener(OnCoreStuck);
        m_CoreController.onCharClickOver.RemoveListener (OnCoreCharClickOver);
        m_CoreController.onPressLengthError.RemoveListener (OnPressLengthError);
        m_CoreController.onLetterRevealed.RemoveListener(OnLetterRevealed);
        m_CoreController.onPressedStrChanged.RemoveListener(OnPressedStrChanged);
        m_CoreController.onPressedStrDisAble.RemoveListener(onPressedStrDisAble);
        m_CoreController.onFindHideWord.RemoveListener(OnFindHideWord);
        m_CoreController.onFindHideWordRepeat.RemoveListener(OnFindHideWordRepeat);
        
        m_CoreController.UninitLevel();
    }
        

    /// <summary>
    /// Builds the level for the current mode, sets the title and solve text, starts the controller
    /// and tracking, then finishes the answer layout two frames later.
    /// </summary>
    private void InitCurrLevel()
    {
        // The previous level is torn down first, since this also runs from the win dialog to load
        // the next level in place.
        m_CoreController.UninitLevel();

        JSONNode levelInfo = new JSONNode();
        bool isNewLevel = true;
        int currLevel = 1;
        string solveText = string.Empty;
        if (GameApp.Mode == GameMode.Solo)
        {
            // A value above -1 forces a specific level: it is split into pack and sub-level, then
            // reset to -1 so it applies once.
            if(player._showlevel_test > -1)
            {
                player.SelectedMainLevel = levelMgr.ConvertToPack(player._showlevel_test);
                player.SelectedSubLevel = levelMgr.ConvertToSubLevel (player._showlevel_test);
                player._showlevel_test = -1;
            }
            levelInfo = levelMgr.GetLevelInfo("levels", player.SelectedLevel);;
            currLevel =  player.SelectedLevel;
            isNewLevel = player.IsNewLevel();
            float percent = levelMgr.SolvePercentGet(player.SelectedLevel);
            string solveStr = AY_Localization.GetText("PlayGround1");
            solveStr = string.IsNullOrEmpty(solveStr)? "{0}": solveStr;
            // A zero or negative percent leaves the text empty; 12.5 becomes "12.50" via the "f2"
            // format.
            solveText = (percent > 0) ? string.Format(solveStr, percent.ToString("f2")) : string.Empty;
        }
        else if (GameApp.Mode == GameMode.Daily)
        {
            levelInfo = levelMgr.GetLevelInfo("levels_daily", levelMgr.CurrentDailyLevel);;
            currLevel = levelMgr.CurrentDailyLevel;
            solveText = string.Empty;
        }
        else if (GameApp.Mode == GameMode.Fetched)
        {
            levelInfo = player.fetchedPuzzle.ToJson();
            solveText = string.Empty;
        }

        if (m_TitleText != null)
        {
            if(m_ReleasedShowDfltTitle)
            {
                m_TitleText.text = GetTitleDefault ();
            }else{
                m_TitleText.text = null;
            }
        }
        // Image titles switch the title image on here; OnPressedStrChanged hides it while letters
        // are pressed.
        if(m_TitleDefault == TitleDefault.ImageTitle){
            m_TitleImage.SetActive(true);
        }
        if (m_SolvedText != null)
        {
            m_SolvedText.text = solveText;
        }

        // IsTutorialLevel must follow this call because it reads the level number the controller
        // has just stored.
        m_CoreController.InitLevel(GameApp.Mode, levelInfo, currLevel, isNewLevel);
        IsTutorialLevel();
        
        if (m_TitleUpdater != null)
        {
            m_TitleUpdater.UpdateDisplay();
        }
        

        LevelInfo currLevelInfo = m_CoreController.levelInfo;
        int levelID = 1;
        string wordsStr = string.Empty;
        // Tracking IDs: Solo uses the level number, Daily adds 990000 (level 5 gives 990005), and
        // Fetched negates the puzzle ID, keeping the three ranges apart while Solo levels stay
        // below 990000.
        if(GameApp.Mode == GameMode.Solo){
            levelID = currLevel;
        }else if(GameApp.Mode == GameMode.Daily){
            levelID =  990000 + currLevel;
        }else if (GameApp.Mode == GameMode.Fetched) {
            levelID = player.fetchedPuzzleID_Base10 * -1;
        }
        if (currLevelInfo.words != null && currLevelInfo.words.Length > 0)
        {
            wordsStr = string.Join(",", currLevelInfo.words);
        }
        AY_GTA.TrackeventLevelBegin(levelID, currLevelInfo.mapSize, wordsStr);

        // Answer boxes are built two frames later so layout has settled; the button refreshes wait
        // too because they depend on answer state.
        WaitForFramesDo(2, () => {
            m_CoreController.InitAnswer();
            HintCountUpdate();
            HideWordsCountUpdate();
            UpdateHintButton();
        });
    }

    /// <summary>
    /// Starts the scripted tutorial (prompt and simulated play) only on a tutorial level whose
    /// first how-to-play flag is still true.
    /// </summary>
    private void StartForTutorial()
    {
        if (isTutorialLevel && AY_Data.GetBool("eventrecorder", "FirstHTP", true))
        {
            m_TutorialPrompt.Open();
            m_CoreController.StartSimulatePlay();
        }
    }

    /// <summary>
    /// Title shown when no letters are pressed: Solo may use the level trace, a special pack title,
    /// nothing, or "pack title - sub-level" (for example "Title - 3"); Daily uses the trace,
    /// nothing, or "DailyExercise"; Fetched always uses "FindPuzzle1".
    /// </summary>
    string GetTitleDefault()
    {
        string title = string.Empty;
        if (GameApp.Mode == GameMode.Solo)
        {
            if (m_TitleDefault == TitleDefault.Trace)
            {
                LevelInfo levelInfo = new LevelInfo();
                levelInfo.FromJson(levelMgr.GetLevelInfo("levels", player.SelectedLevel));
                title = levelInfo.trace;
            }
            else if (m_TitleDefault == TitleDefault.PackSpecTitle)
            {
                title = levelMgr.GetSpecialMainLevelTitle (m_SpecTitleTag, player.SelectedMainLevel) + " - " + player.SelectedSubLevel;
            }
            else if (m_TitleDefault == TitleDefault.ImageTitle)
            {
                title = string.Empty;
            }
            else
            {
                title = levelMgr.GetMainLevelTitle(player.SelectedMainLevel) + " - " + player.SelectedSubLevel;
            }
        }
        else if (GameApp.Mode == GameMode.Daily)
        {
            if (m_TitleDefault == TitleDefault.Trace)
            {
                LevelInfo levelInfo = new LevelInfo();
                levelInfo.FromJson(levelMgr.GetLevelInfo("levels_daily", levelMgr.CurrentDailyLevel));
                title = levelInfo.trace;
            }
            else if (m_TitleDefault == TitleDefault.ImageTitle)
            {
                title = string.Empty;
            }
            else
            {
                title = AY_Localization.GetText("DailyExercise");
            }
        }else if (GameApp.Mode == GameMode.Fetched) {
            title = AY_Localization.GetText("FindPuzzle1");
        }

        return title;
    }

    /// <summary>
    /// Selects the source used by GetTitleDefault; the numeric values match what the inspector
    /// stores, so reordering them changes saved scenes.
    /// </summary>
    public enum TitleDefault
    {
        PackTitle = 0,
        PackSpecTitle = 1,
        Trace = 2,
        ImageTitle = 3,
    }

    /// <summary>
    /// Redraws the readout of pressed letters, centred in one of two rows of text slots chosen by
    /// the string's parity, and cancels any running fade first.
    /// </summary>
    void OnPressedStrChanged()
    {
        string str = m_CoreController.pressedString;

        PausePressStrAnimPlay ();

        // With nothing pressed, the title comes back and every slot is emptied, set to white and
        // has its alpha tween rewound.
        if (string.IsNullOrEmpty (str))
        {
            if (m_TitleImage != null) {
                m_TitleImage.SetActive (true);
            }

            if (m_TitleText != null) {
                if (m_ReleasedShowDfltTitle)
                {
                    m_TitleText.text = GetTitleDefault ();
                }else{
                    m_TitleText.text = string.Empty;
                }
            }

            for (int i = 0; i < singleSelectTexts.Count; i++) {
                singleSelectTexts [i].text = string.Empty;
                singleSelectTexts [i].color = Color.white;
                singleSelectTexts [i].GetComponent<TweenAlpha> ().ResetToBeginning ();
            }

            for (int i = 0; i < doubleSelectTexts.Count; i++) {
                doubleSelectTexts [i].text = string.Empty;
                doubleSelectTexts [i].color = Color.white;
                doubleSelectTexts [i].GetComponent<TweenAlpha> ().ResetToBeginning ();
            }
        } else {

            if (singleCharCanvas != null){
                singleCharCanvas.alpha = 1f;
            }

            if (doubleCharCanvas != null){
                doubleCharCanvas.alpha = 1f;
            }

            if (m_TitleImage != null)
            {
                m_TitleImage.SetActive (false);
            }

            // Even lengths use the double row, centred between slots 2 and 3. Example "ABCD": half
            // 2, so slots 1 to 4 get A to D and the rest are cleared.
            if (str.Length % 2 == 0) {
                m_SingleCharTexts.SetActive (false);
                m_DoubleCharTexts.SetActive (true);
                int length = str.Length / 2;
                int count = 0;
                for (int i = 0; i < doubleSelectTexts.Count; i++) {
                    if (i >= 3 - length && i <= 2 + length) {
                        doubleSelectTexts [i].text = str [count].ToString ();
                        count++;
                    } else {
                        doubleSelectTexts [i].text = string.Empty;
                    }
                }

            } else {
                m_SingleCharTexts.SetActive (true);
                m_DoubleCharTexts.SetActive (false);
                int length = str.Length / 2;
                int count = 0;
                for (int i = 0; i < singleSelectTexts.Count; i++) {
                    // Odd lengths use the single row, centred on slot 3. Example "ABC": half 1, so
                    // slots 2 to 4 get A, B, C.
                    if (i >= 3 - length && i <= 3 + length) {
                        singleSelectTexts [i].text = str [count].ToString ();
                        count++;
                    } else {
                        singleSelectTexts [i].text = string.Empty;
                    }
                }
            }
        }

        if (m_TitleAnim != null)
        {
            m_TitleAnim.AnimWithSize();
        }
    }

    /// <summary>
    /// Stores the coroutine so a new press can cancel the fade through PausePressStrAnimPlay.
    /// </summary>
    void onPressedStrDisAble()
    {
        PressStrCoroutine = StartCoroutine(PlayPressStrAnim());
    }

    /// <summary>
    /// After 0.5 s the visible row fades out over 1 s; then alphas are restored, the controller
    /// clears its pressed text and the readout is redrawn empty.
    /// </summary>
    IEnumerator PlayPressStrAnim()
    {
        yield return new WaitForSeconds (0.5f);

        // Reads the pressed string again after the wait, so the row faded is the one for the
        // current length's parity.
        string str = m_CoreController.pressedString;
        if (str.Length % 2 == 0) {
            AY_Tween.UGUIFadeTo (m_DoubleCharTexts, AY_Tween.Hash ("alpha", 0, "time", 1f, "easetype", AY_Tween.EaseType.linear));
        } else {
            AY_Tween.UGUIFadeTo (m_SingleCharTexts, AY_Tween.Hash ("alpha", 0, "time", 1f, "easetype", AY_Tween.EaseType.linear));
        }

        if (singleCharCanvas == null){
            singleCharCanvas = m_SingleCharTexts.GetComponent<CanvasGroup>();
        }

        if (doubleCharCanvas == null){
            doubleCharCanvas = m_DoubleCharTexts.GetComponent<CanvasGroup>();
        }

        yield return new WaitForSeconds (1f);

        if (singleCharCanvas != null){
            singleCharCanvas.alpha = 1f;
        }
        
        if (doubleCharCanvas != null){
            doubleCharCanvas.alpha = 1f;
        }

        m_CoreController.DisplayPressedText (false);
        OnPressedStrChanged ();
    }

    /// <summary>
    /// Cancels a running fade: stops the coroutine and destroys every AY_Tween component on both
    /// rows, since the tween would otherwise keep lowering alpha after the letters change.
    /// </summary>
    void PausePressStrAnimPlay()
    {
        if (PressStrCoroutine != null) {
            StopCoroutine (PressStrCoroutine);

            AY_Tween [] doubleAnims = m_DoubleCharTexts.GetComponents<AY_Tween> ();
            List<AY_Tween> doubleItems = new List<AY_Tween> (doubleAnims);
            while (doubleItems.Count > 0) {
                doubleItems [0].enabled = false;
                Object.Destroy (doubleItems [0]);
                doubleItems.RemoveAt (0);
            }
            doubleItems = null;
            doubleAnims = null;

            AY_Tween [] singleAnims = m_SingleCharTexts.GetComponents<AY_Tween> ();
            List<AY_Tween> singleItems = new List<AY_Tween> (singleAnims);
            while (singleItems.Count > 0) {
                singleItems [0].enabled = false;
                Object.Destroy (singleItems [0]);
                singleItems.RemoveAt (0);
            }
            singleItems = null;
            singleAnims = null;

            PressStrCoroutine = null;
        }
    }
       
    /// <summary>
    /// Cycles numbered click sounds. With three sounds, index 4 plays "OnClickCB/2" (4 % 3 + 1).
    /// </summary>
    void AudioOnCharClick(int index)
    {
        string sound = "OnClickCB/" + (index % m_CharClickAudioCount + 1);
        AY_AudioMgr.PlaySound(sound);
    }

    /// <summary>
    /// Same cycling for correct-word sounds; ifLast is not used.
    /// </summary>
    void AudioOnWordRight(int index, bool ifLast = false)
    {
        string sound = "OnCBToHP/" + (index % m_WordRightAudioCount + 1);
        AY_AudioMgr.PlaySoundByUnity(sound);
    }

    /// <summary>
    /// Plays no sound; it shows the repeated-word message on the next rotating prompt bar.
    /// </summary>
    void AudioOnWordRepeat(int index)
    {
        int repeatIndex = hideRepeatCount % m_HideWordsPrompt.Count;
        m_HideWordsPromptText [repeatIndex].text = AY_Localization.GetText ("PlayRepeatProm");
        for (int i = 0; i < m_HideWordsPrompt.Count; i++) {
            if (i != repeatIndex && !m_HideWordsPrompt [i].isAnimComplete) {
                m_HideWordsPrompt [i].Close ();
            }
        }
        m_HideWordsPrompt [repeatIndex].Open ();
        HidePromptCanvas [repeatIndex].sortingOrder = hideRepeatCount;
        hideRepeatCount++;
    }

    void AudioOnWordError(int index)
    {
        AY_AudioMgr.PlaySoundByUnity("Error");
    }

    bool IsFetchedWinState()
    {
        return winFetchedView != null;
    }

    bool IsDailyWinState()
    {
        return winDailyView != null;
    }

    bool IsWinState()
    {
        return winView != null;
    }

    /// <summary>
    /// Runs after the Solo win dialog is gone: finishing everything goes to the finish screen,
    /// finishing a main level on a new level goes to the main-level win screen, otherwise the
    /// already loaded next level is brought in.
    /// </summary>
    void HandleWinViewClose()
    {
        // The test flags force these screens regardless of winInfo.
        if (winInfo.IsAllLevelFinished || player._win_all_panel_test)
        {
            viewManager.GotoScreen("FinishGameScreen", GetEffectParam("FinishGameScreen", viewName, 1, SCREEN_FORWARD), winInfo);
        }
        else if (winInfo.IsNewLevel && winInfo.IsMainLevelFinished || player._win_main_panel_test)
        {
            viewManager.GotoScreen("WinMainLevelScreen", GetEffectParam("WinMainLevelScreen", viewName, 1, SCREEN_FORWARD), winInfo);
        }
        else
        {
            // Ordinary next level: restores the banner, tutorial objects and letters, and replays
            // the same entrance sequence as OnEnterEnd, except input is not disabled first.
            UpdateAdBannerByEnter();
            ShowCourseObj();
            m_CoreController.InitCharacters();
            WaitForFramesDo(2, () =>
            {
                m_CoreController.PlayCharEnterAnim(()=>{
                    StartForTutorial();

                    CheckConditionEvents();

                });
            });

            HideWordsCountUpdate();

            WaitForSecondsDo(0.5f, m_CoreController.IsUseHintLevelUp);
        }
    }

    /// <summary>
    /// Intercepts the win dialog's close so this screen decides how it ends; the listener removes
    /// itself so it fires once.
    /// </summary>
    void OnWinViewBeginClose(int detail) {
        winView.onBeginClose.RemoveListener (OnWinViewBeginClose);

        // The dialog's own close is cancelled; CloseView below closes it with the chosen effect,
        // or it stays open when the next screen takes over.
        winView.CancelClose ();
        if (isTutorialLevel && m_HintGuidButton != null){
            m_HintGuidButton.SetActive(false);
        }

        // Declared null first so the lambda can reference itself and unsubscribe.
        UnityEngine.Events.UnityAction<int> onWinViewClose = null;
        onWinViewClose = (int d) =>
        {
            winView.onClose.RemoveListener(onWinViewClose);
            winView = null;

            WaitForFramesDo(8, HandleWinViewClose);

        };

        // Precedence is (IsNewLevel && IsMainLevelFinished) || test flag. Both "finished" cases
        // leave the dialog open for the next screen's transition; only the plain case closes it.
        bool bClose = true;
        Hashtable closeParam = null;
        if (winInfo.IsNewLevel && winInfo.IsMainLevelFinished || player._win_main_panel_test)
        {
            closeParam = GetEffectParam(viewName, "WinSubLevelDialog", 1, SUB_VIEW_CLOSE);
            bClose = false;
        }else if (winInfo.IsAllLevelFinished || player._win_all_panel_test){
            closeParam = GetEffectParam(viewName, "WinSubLevelDialog", 2, SUB_VIEW_CLOSE);
            bClose = false;
        }
        else
        {
            // The next level is loaded now, while the dialog still covers the board, so it is
            // ready when the dialog closes.
            InitCurrLevel();

            UpdateAdBannerByExit();
            FitAdBanner(false);
 
            closeParam = GetEffectParam(viewName, "WinSubLevelDialog", SUB_VIEW_CLOSE);
        }

        // If the dialog is not closed, HandleWinViewClose runs straight away with winView still
        // set.
        if (bClose || m_CloseWinviewOnExit)
        {
            winView.onClose.AddListener(onWinViewClose);
            CloseView(winView, bClose, closeParam);
        }
        else
        {
            HandleWinViewClose();
        }
    }

    /// <summary>
    /// Daily wins always end on the home screen after level-end tracking; the dialog is either
    /// closed with an effect first or skipped.
    /// </summary>
    private void OnDailyWinBeginClose(int detail)
    {
        winDailyView.onBeginClose.RemoveListener(OnDailyWinBeginClose);
        
        winDailyView.CancelClose();

        UnityEngine.Events.UnityAction<int> winDailyViewClose = null;
        winDailyViewClose = (int d) =>
        {
            winDailyView.onClose.RemoveListener(winDailyViewClose);
            TrackLevelEnd();
            viewManager.GotoScreen ("HomeScreen", GetEffectParam ("HomeScreen", viewName, 1, SCREEN_BACK));
            winDailyView = null;
        };

        if (m_CloseWinviewOnExit)
        {
            winDailyView.onClose.AddListener(winDailyViewClose);
            CloseView(winDailyView, true, GetEffectParam(viewName, "FinishDailyDialog", 1, SUB_VIEW_CLOSE));
        }
        else
        {
            // Called directly with the dialog's closeDetail when dialogs are not closed on exit.
            winDailyViewClose(winDailyView.closeDetail);
        }
    }

    /// <summary>
    /// Unlike the other handlers this one doesn't call CancelClose; the detail from the begin-close
    /// event picks the destination, where 1 opens the puzzle creation screen and anything else goes
    /// home.
    /// </summary>
    private void OnFetchedWinBeginClose(int detail){
        winFetchedView.onBeginClose.RemoveListener(OnFetchedWinBeginClose);

        UnityEngine.Events.UnityAction<int> winFetchedViewClose = null;
        winFetchedViewClose = (int d) =>
        {
            winFetchedView.onClose.RemoveListener(winFetchedViewClose);
            TrackLevelEnd();

            if(detail == 1){
                viewManager.GotoScreen("CreatePuzzleScreen", GetEffectParam ("CreatePuzzleScreen", viewName, 1, SCREEN_FORWARD));
            }else {
                viewManager.GotoScreen("HomeScreen", GetEffectParam ("HomeScreen", viewName, 1, SCREEN_BACK));
            }
            winFetchedView = null;
        };

        if (m_CloseWinviewOnExit)
        {
            winFetchedView.onClose.AddListener(winFetchedViewClose);
            CloseView(winFetchedView, true, GetEffectParam(viewName, "FinishCreatePuzzleDialog", 1, SUB_VIEW_CLOSE));
        }
        else
        {
            winFetchedViewClose(winFetchedView.closeDetail);
        }
    }

    /// <summary>
    /// Reports a successful end with map size and press count; only Solo passes its level number,
    /// the other modes pass 0.
    /// </summary>
    void TrackLevelEnd(){
        
        if (m_CoreController.gameMode == GameMode.Solo)
        {
            AY_GTA.TrackeventLevelEnd(AY_GTA.LevelEndStatus.Successed, m_CoreController.levelInfo.mapSize, m_CoreController.TryPressCount, player.SelectedLevel);
        }else if(m_CoreController.gameMode == GameMode.Daily){
            AY_GTA.TrackeventLevelEnd(AY_GTA.LevelEndStatus.Successed, m_CoreController.levelInfo.mapSize, m_CoreController.TryPressCount, 0);
        }else if(m_CoreController.gameMode == GameMode.Fetched)
        {
            AY_GTA.TrackeventLevelEnd(AY_GTA.LevelEndStatus.Successed, m_CoreController.levelInfo.mapSize, m_CoreController.TryPressCount, 0);
        }

    }

    /// <summary>
    /// Records the win with the player for the current mode and opens that mode's win dialog,
    /// storing its reference and hooking its begin-close handler.
    /// </summary>
    void HandleLevelUp()
    {
        if (m_CoreController.gameMode == GameMode.Solo)
        {
            // A forced test level advances by one per win until it equals the selected level, then
            // switches off.
            if (player._showlevel_test > -1) {
                if (player._showlevel_test == player.SelectedLevel) {
                    player._showlevel_test = -1;
                } else {
                    player._showlevel_test ++;
                }
            }

            winInfo = player.HandleNormalLevelUp(m_CoreController.TryPressCount, m_CoreController.levelInfo.mapSize);
            // SetIgnoreParentInteractable lets the dialog take input while this screen's controls
            // are disabled.
            winView = AddView(AY_ViewType.Dialog, "WinSubLevelDialog", GetEffectParam("WinSubLevelDialog", viewName, SUB_VIEW_OPEN), winInfo) as AY_DialogView;
            winView.SetIgnoreParentInteractable(true);
            winView.onBeginClose.AddListener(OnWinViewBeginClose);
        }
        else if (m_CoreController.gameMode == GameMode.Daily)
        {
            winInfo = player.HandleDailyLevelWin(m_CoreController.level, m_CoreController.levelInfo.mapSize, m_CoreController.TryPressCount);
            winDailyView = AddView(AY_ViewType.Dialog, "FinishDailyDialog", GetEffectParam("FinishDailyDialog", viewName, SUB_VIEW_OPEN), winInfo) as AY_DialogView;
            winDailyView.SetIgnoreParentInteractable(true);
            winDailyView.onBeginClose.AddListener(OnDailyWinBeginClose);
        }else if (m_CoreController.gameMode == GameMode.Fetched) {
            winInfo = player.HandleFetchedLevelWin(m_CoreController.levelInfo.mapSize, m_CoreController.TryPressCount);
            winFetchedView = AddView(AY_ViewType.Dialog, "FinishCreatePuzzleDialog", GetEffectParam("FinishCreatePuzzleDialog", viewName, SUB_VIEW_OPEN), winInfo) as AY_DialogView;
            winFetchedView.SetIgnoreParentInteractable(true);
            winFetchedView.onBeginClose.AddListener(OnFetchedWinBeginClose);
        }
    }
    




    /// <summary>
    /// Board input is turned off before the win dialog opens two frames later, so no further
    /// letters can be pressed on a solved board.
    /// </summary>
    void OnLevelUp()
    {
        if (isTutorialLevel)
        {
            StartCoroutine(SetTutorialState());
        }
        m_CoreController.interactable = false;
        WaitForFramesDo (2, HandleLevelUp);
    }

    /// <summary>
    /// Half a second after a tutorial win, hides the mask and skip button and removes the shuffle
    /// button's own Canvas and GraphicRaycaster, so it draws and receives clicks through its parent
    /// canvas again.
    /// </summary>
    IEnumerator SetTutorialState()
    {
        yield return new WaitForSeconds(0.5f);
        m_MaskImg.SetActive(false);
        m_SkipButtion.SetActive(false);

        if (m_ShuffleButton != null)
        {
            GraphicRaycaster raycaster = m_ShuffleButton.GetComponent<GraphicRaycaster>();
            if (raycaster != null)
            {
                Destroy (raycaster);
            }
            Canvas canvas = m_ShuffleButton.GetComponent<Canvas>();
            if(canvas != null)
            {
                Destroy (canvas);
            }
        }

    }

    /// <summary>
    /// Leaving mid-level still tracks a level end, then returns to the screen matching the mode.
    /// </summary>
    void HandleBack()
    {
        TrackLevelEnd();
        
        if (m_CoreController.gameMode == GameMode.Solo)
        {
            viewManager.GotoScreen("SubLevelScreen", GetEffectParam("SubLevelScreen", viewName, SCREEN_BACK));
        }
        else if (m_CoreController.gameMode == GameMode.Daily)
        {
            viewManager.GotoScreen("HomeScreen", GetEffectParam("HomeScreen", viewName, SCREEN_BACK));
        }
        else if (m_CoreController.gameMode == GameMode.Fetched)
        {
            viewManager.GotoScreenBack ("HomeScreen", GetEffectParam ("HomeScreen", viewName, SCREEN_BACK));
        }
    }

    /// <summary>
    /// Back has priority order: an open win dialog is closed first; only with no win dialog does it
    /// leave the level.
    /// </summary>
    void BtnBack()
    {
        bool playSound = false;
        // closing is set before invoking so repeated back presses don't start the close twice.
        if (IsWinState() && winView.interactable && !winView.closing) {
            winView.closing = true;
            winView.onBeginClose.Invoke (1);

            // No click sound when the main-level win screen is about to appear.
            if (!winInfo.IsNewLevel || !winInfo.IsMainLevelFinished)
            {
                playSound = true;
            }
        } else if (IsDailyWinState () && winDailyView.interactable) {
            winDailyView.onBeginClose.Invoke (0);
            playSound = true;
        } else if (IsFetchedWinState () && winFetchedView.interactable) {
            winFetchedView.onBeginClose.Invoke (0);
            playSound = true;
        } else {
            // Back is ignored on tutorial levels and on a solved board; disabling input first
            // stops a second press from running HandleBack again.
            if(isTutorialLevel)
                return;
            
            if (m_CoreController.interactable && !m_CoreController.IsAllAnswerRight ()) {
                m_CoreController.interactable = false;
                playSound = true;
                HandleBack ();
            }
        }

        if (playSound) {
            AY_AudioMgr.PlaySound (btnClickAudio);
        }

    }
        
    /// <summary>
    /// Returns true only when no local notification registration is reported.
    /// </summary>
    private bool EventNotificationRequestPop(){

        if (AY_Notification.IsLocalRegistered() > 0) {
            return false;
        }
        return true;
    }
        
    /// <summary>
    /// Tutorial levels exist only in Solo mode; the result is copied to the controller so both
    /// sides agree.
    /// </summary>
    void IsTutorialLevel(){
        if (GameApp.Mode == GameMode.Solo && tutorialLevels.IndexOf(m_CoreController.level) > -1)
        {
            isTutorialLevel = true;
            AY_GTA.TrackeventTutorialView("tutorialLevel", "auto");
        }else{
            isTutorialLevel = false;
        }
        m_CoreController.IsTutorialLevel = isTutorialLevel;
    }

    /// <summary>
    /// Shows how-to-play and, on a tutorial level, starts the scripted tutorial once that dialog
    /// closes; returns true after showing.
    /// </summary>
    public bool EventFirstHTP()
    {
        AY_GTA.TrackeventTutorialView("howtoplay", "autohowtoplay");
        viewManager.PopupDialogByDef("HowToPlayDialog");
        if (isTutorialLevel)
        {
            AY_DialogView htpView = viewManager.GetDialog("HowToPlayDialog");
            UnityEngine.Events.UnityAction<int> OnHTPDlgClose = null;
            OnHTPDlgClose = (int detail) =>
            {
                htpView.onClose.RemoveListener(OnHTPDlgClose);
                StartForTutorial();
            };
            htpView.onClose.AddListener(OnHTPDlgClose);
        }
        return true;
    }

    private bool EventSwipeMention()
    {
        AY_GTA.TrackeventTutorialView("howtoswipe", "autoswipe");
        viewManager.PopupDialogByDef("SwipeDialog");
        return true;
    }

    /// <summary>
    /// Saves the button-shown state before the dialog opens, so later finds take the pulse path in
    /// OnFindHideWord; the dialog receives the word just pressed.
    /// </summary>
    private bool EventHideWordShow()
    {
        AY_GTA.TrackeventTutorialView("ExtraWord1", "auto");

        AnswerWordsMgr.SaveIsShowBtnState();

        viewManager.PopupDialogByDef("ExtraWord1Dialog", m_CoreController.pressedString);
        viewManager.GetDialog("ExtraWord1Dialog").onClose.AddListener(OnHidewordFindDialogClose);
        return true;
    }

    /// <summary>
    /// Reveals the extra-word button with the current count, pulsing from 1.5× scale while the text
    /// flashes from white.
    /// </summary>
    void OnHidewordFindDialogClose(int detail)
    {
        m_ExtraCountText.text = string.Format(AY_Localization.GetText("HideWordBtn"), AnswerWordsMgr.LoadAnswerWordsCount.ToString());
        AY_Tween.ScaleFrom(m_HideWordsButton, AY_Tween.Hash("x", 1.5f, "y", 1.5f, "time", 0.6f, "easetype", AY_Tween.EaseType.linear));
        AY_Tween.ColorFrom(m_ExtraCountText.gameObject, AY_Tween.Hash("color", Color.white, "time", 0.6f, "easetype", AY_Tween.EaseType.linear));

        m_HideWordsButton.SetActive(true);
    }

    /// <summary>
    /// Shows the size notice only when the level is new and the pack size changes from the first to
    /// the second number of "level_size_prompt" (default 2 then 3).
    /// </summary>
    private bool EventSizeMention()
    {
        if(player.TopLevel > 1)
        {
            string sizePro = AY_Data.GetString("gameparams", "level_size_prompt", ParamsUtils.GetDefault<string>("level_size_prompt"));
            // A value with fewer than two parts keeps the defaults; a part that fails to parse
            // becomes 0, which then never matches a pack size.
            string[] sizeProArr = sizePro.Split(new char[]{'-'}, System.StringSplitOptions.RemoveEmptyEntries);
            int lastSize = 2;
            int currSize = 3;
            if (sizeProArr.Length >= 2){
                int.TryParse(sizeProArr[0], out lastSize);
                int.TryParse(sizeProArr[1], out currSize);
            }


            // No notice while a forced test level is active.
            if (player._showlevel_test > -1)
            {
                return false;
            }

            // ConvertToPack returns a 1-based pack, hence Pack - 1; only the x size of each pack
            // is compared.
            int Pack = levelMgr.ConvertToPack(player.SelectedLevel);
            int currLevelSize = (int)levelMgr.packs[Pack-1].size.x;

            Pack = levelMgr.ConvertToPack(player.SelectedLevel - 1);
            int lastLevelSize = (int)levelMgr.packs[Pack-1].size.x;

            if(m_CoreController.isNewLevel && lastLevelSize == lastSize && currLevelSize == currSize){
                viewManager.PopupDialogByDef("SizeMentionDialog");
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Opens the stuck prompt bar, or falls back to a message popup when the screen has no bar.
    /// </summary>
    private bool EventStuckMention()
    {
        AY_GTA.TrackeventTutorialView("tipstoreset", "getstuck");
        if (m_StuckPrompt != null)
        {
            m_StuckPrompt.Open();
        }
        else
        {
            AY_ViewManager.ShowMessage("Stuck", AY_Localization.GetText("StuckBar"));
        }
        return true;
    }


    /// <summary>
    /// Waits one cycle of the particle's duration, then stops it and destroys its object.
    /// </summary>
    IEnumerator DestroyParticleOnComplete(ParticleSystem particle)
    {
        yield return new WaitForSeconds(particle.duration);
        particle.Stop();
        DestroyObject(particle.gameObject);
    }

    /// <summary>
    /// Returns the world-space centre of a rect from its corners; min and max keep the result right
    /// even if the rect is flipped.
    /// </summary>
    Vector2 GetLetterCenter(RectTransform trans)
    {
        Vector3[] worldPos = new Vector3[4];
        trans.GetWorldCorners(worldPos);
        float left = Mathf.Min(worldPos[0].x, worldPos[2].x);
        float right = Mathf.Max(worldPos[0].x, worldPos[2].x);
        float bottom = Mathf.Min(worldPos[0].y, worldPos[1].y);
        float top = Mathf.Max(worldPos[0].y, worldPos[1].y);

        return new Vector2((right + left) / 2f, (top + bottom) / 2f);
    }

    /// <summary>
    /// Two frames are skipped so the revealed letter's box has its final position before the effect
    /// is placed there.
    /// </summary>
    IEnumerator HandleLetterRevealed(int wordIdx, int letterIdx)
    {
        yield return null;
        yield return null;

        if (m_RevealLetterParticle != null)
        {
            List<AnswerBox> boxes = m_CoreController.GetAnswerBoxes(wordIdx); GameObject newParticle = Instantiate(m_RevealLetterParticle);
            newParticle.transform.SetParent(transform);
            // z of -1 places the particle in front of the board.
            newParticle.transform.position = new Vector3(boxes[letterIdx].transform.position.x, boxes[letterIdx].transform.position.y, -1 );
            newParticle.transform.localScale = Vector3.one;
            ParticleSystem particle = newParticle.GetComponent<ParticleSystem>();
            StartCoroutine(DestroyParticleOnComplete(particle));
        }
        else
        {
            // Only the path without a particle prefab re-enables input here.
            m_CoreController.interactable = true;
        }
        if (isTutorialLevel)
        {
            if (m_TutorialPrompt != null)
            {
                m_TutorialPrompt.CloseNow();
            }
        }
        else {
            if (m_TutorialPrompt != null)
            {
                m_TutorialPrompt.Close();
            }
        }
    }

    /// <summary>
    /// Input is locked while the reveal effect is prepared.
    /// </summary>
    void OnLetterRevealed(int wordIdx, int letterIdx)
    {
        m_CoreController.interactable = false;

        StartCoroutine(HandleLetterRevealed(wordIdx, letterIdx));
    }

    /// <summary>
    /// After the banner hides the screen regains space, so the answer layout is rebuilt, but only
    /// once answers exist.
    /// </summary>
    protected override void OnAdBannerHide()
    {
        FitAdBanner (false);
        if(m_CoreController.answerInited){
            m_CoreController.RebuildAnswerLayout();
        }
    }

    protected override void OnAdBannerShow()
    {
        FitAdBanner (false);
    }

    /// <summary>
    /// Banners taller than 240 are not shown on this screen; UpdateAdBannerByEnter and
    /// UpdateAdBannerByExit compare against this value.
    /// </summary>
    public override float GetAdBannerMaxHeight()
    {
        return 240;
    }

    /// <summary>
    /// Shows the banner only if this screen wants one and its height fits within
    /// GetAdBannerMaxHeight.
    /// </summary>
    void UpdateAdBannerByEnter(){
        if(GetAdBannerMode() == ADBannerMode.show && this.GetAdBannerMaxHeight() >= AY_AdsUtils.GetADBannerHeight()){
            AY_AdsUtils.ShowADBanner(true, "default");
        }
    }

    /// <summary>
    /// Hides the banner if this screen doesn't want one or it is taller than the allowed height.
    /// </summary>
    void UpdateAdBannerByExit(){
        if(GetAdBannerMode() == ADBannerMode.hide || this.GetAdBannerMaxHeight() < AY_AdsUtils.GetADBannerHeight()){
            AY_AdsUtils.HideADBanner(true);
        }
    }

    /// <summary>
    /// On a tutorial level it shows the mask and the guide button, hides the hint buttons and
    /// offers skip only for an already solved level; on other levels it hides the tutorial objects,
    /// and m_MaskImg must then be assigned since it is not null-checked.
    /// </summary>
    void ShowCourseObj(){
        if (isTutorialLevel)
        {            
            if (m_MaskImg != null){
                m_MaskImg.SetActive(true);
            }
                         
            if(m_CoreController.SelectLevelIsSolved()){
                m_SkipButtion.SetActive(true);
            }else{
                m_SkipButtion.SetActive(false);
            }

            m_HintGuidButton.SetActive(true);
            m_HintButton.SetActive(false);
            m_HintOverButton.SetActive(false);
            m_MoreHintButton.SetActive(false);
        }else{
            m_MaskImg.SetActive(false);
            m_SkipButtion.SetActive(false);
            m_HintGuidButton.SetActive(false);
        }

        // The one-key button appears only under its test flag and is never hidden here.
        if (player._onekey_test && m_OneKeyBtn != null){
            m_OneKeyBtn.SetActive(true);
        }

    }

    /// <summary>
    /// Raises the screen's bottom edge by the banner height when a banner is (or will be) shown,
    /// else by a fixed 86 units.
    /// </summary>
    public override void FitAdBanner(bool forAlreadyShow = false)
    {
        // True checks the banner already on screen; false predicts from this screen's banner mode
        // and height limit.
        if (forAlreadyShow) {
            if (AY_AdsUtils.IsADBannerAlreadyShow ()) {
                AY_ViewUtil.TransformSetBottomOffset (rectTransform, AY_AdsUtils.GetADBannerHeight ());
            } else {
                AY_ViewUtil.TransformSetBottomOffset (rectTransform, 86f);
            }
        } else {
            if (AY_AdsUtils.IsADBannerWillShow (mADBannerMode, GetAdBannerMaxHeight (), "default")) {
                AY_ViewUtil.TransformSetBottomOffset (rectTransform, AY_AdsUtils.GetADBannerHeight ());
            } else {
                AY_ViewUtil.TransformSetBottomOffset (rectTransform, 86f);
            }
        }
    }
}
