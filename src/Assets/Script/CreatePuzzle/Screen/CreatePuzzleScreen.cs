/*
 * Lets the player type a phrase, builds a puzzle level from its words, previews it on a grid of
 * cells, uploads it and then offers to share the returned puzzle ID. Each edit to the field goes
 * through HandleInputFieldChange, which cleans the text with TrimToCapital. OnInputResultChanged
 * then picks a UI state and regenerates createdLevel through LevelFactory, and SetLevelSimulation
 * redraws the cells. The procedure value switches three panels: input (0), uploading (1) and
 * result (2). Sharing renders createdLevel with a separate screenshot prefab and passes the image
 * file to the share service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using RalbeVex.Public;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.UI;

public class CreatePuzzleScreen : AY_ScreenView
{
    public GameObject CharItemPrefab;
    public Grid2D PuzzleGird;
    /// <summary>
    /// Indexed by map size (2 to 7) in SetLevelSimulation, so this array and CPFontSize need
    /// entries up to index 7.
    /// </summary>
    public Sprite[] CPImage;
    public int[] CPFontSize;
    public SimpleInput CreateInputField;
    string puzzleID = string.Empty;

    /// <summary>
    /// Backing value for procedure; it is read by OnApplicationPause, the send button and the
    /// TextTailAnim loop.
    /// </summary>
    int _procedure;

    /// <summary>
    /// Write-only, and every assignment reruns SetProcedure even when the value is unchanged.
    /// </summary>
    private int procedure
    {
        set
        {
            this._procedure = value;
            SetProcedure(value);
        }
    }

    public GameObject[] Procedures;

    [SerializeField]
    private LevelInfo createdLevel = new LevelInfo();
    private string lastInput = string.Empty;

    public GameObject NoGridText;
    public GameObject Btns;
    public GameObject WordLengthError;
    public GameObject InputLengthError;

    /// <summary>
    /// Starts at -1 so that the first state = 0 in OnLoad differs from it and refreshes the UI.
    /// </summary>
    int _state = -1;

    private int state
    {
        get
        {
            return _state;
        }
        // UpdateScreenUI runs only on a real change, so repeating the same state leaves the error
        // texts as they are.
        set
        {
            if (_state != value)
            {
                _state = value;
                UpdateScreenUI(value);
            }
        }
    }

    public UnityEngine.UI.Text CreatingText;

    public Text PuzzleIDText;

    public GameObject CreateFailedBar;

    public GameObject ScreenshotCreaterPrefab;

    private bool isShare;

    /// <summary>
    /// Holds all 7×7 cells, created once in OnInit and reused for every map size; smaller maps
    /// close the unused cells.
    /// </summary>
    private U_CreatePuzzle[,] CPs;

    public override void OnInit()
    {
        CreatePuzzleInputFieldInit();
        CreatePuzzlePrefabInit();
        CreateFailedBar.SetActive(false);
        base.OnInit();
    }

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        procedure = 0;
        state = 0;
    }

    public override void OnEnterEnd()
    {
        base.OnEnterEnd();

        CreateInputField.ActivateInputField();
        viewManager.SetDisable(1f);
    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_Back", BtnBack);
        BtnActions.Add("btn_AndroidBack", BtnBack);
        BtnActions.Add("btn_Recreate", BtnRecreate);
        BtnActions.Add("btn_CreatePuzzleSend", BtnCreatePuzzleSend);
        BtnActions.Add("btn_Facebook", BtnFacebook);
        BtnActions.Add("btn_Twitter", BtnTwitter);
        BtnActions.Add("btn_Email", BtnEmail);
        BtnActions.Add("btn_SMS", BtnSMS);
        base.InitButton();
    }

    /// <summary>
    /// While on the input panel, losing focus closes the keyboard. On resume, touches are blocked
    /// for a second and the last processed input is restored after 0.5 s.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (_procedure == 0)
        {
            if (pauseStatus)
            {
                CreateInputField.DeactivateInputField(false);
            }
            else
            {
                SetDisable(1f);
                GameUtils.WaitForSecondsDo(0.5f, () =>
                {
                    CreateInputField.text = lastInput;
                    CreateInputField.ActivateInputField();
                });
            }
        }
    }

    /// <summary>
    /// All four indicators are hidden first, so each state turns on only its own. 0: no letters,
    /// grid hidden. 1, 3 and 4: word-length error, with the grid shown for 3 and 4. 2: input-length
    /// error. 5: action buttons.
    /// </summary>
    void UpdateScreenUI(int _state)
    {
        WordLengthError.SetActive(false);
        InputLengthError.SetActive(false);
        NoGridText.SetActive(false);
        Btns.SetActive(false);

        if (_state == 5)
        {
            Btns.SetActive(true);
            if (PuzzleGird.gameObject.activeInHierarchy == false)
            {
                PuzzleGird.gameObject.SetActive(true);
            }
        }
        else if (_state == 4)
        {
            WordLengthError.SetActive(true);
            if (PuzzleGird.gameObject.activeInHierarchy == false)
            {
                PuzzleGird.gameObject.SetActive(true);
            }
        }
        else if (_state == 2)
        {
            InputLengthError.SetActive(true);
        }
        else if (_state == 1)
        {
            WordLengthError.SetActive(true);
        }
        else if (_state == 0)
        {
            PuzzleGird.gameObject.SetActive(false);
            NoGridText.SetActive(true);
        }
        else if (_state == 3)
        {
            if (PuzzleGird.gameObject.activeInHierarchy == false)
            {
                PuzzleGird.gameObject.SetActive(true);
            }
            WordLengthError.SetActive(true);
        }
    }

    private void SetProcedure(int index)
    {
        if (index == 0)
        {
            Procedures[0].SetActive(true);
            Procedures[1].SetActive(false);
            Procedures[2].SetActive(false);
        }
        if (index == 1)
        {
            Procedures[0].SetActive(false);
            Procedures[1].SetActive(true);
            Procedures[2].SetActive(false);

            // The dot animation stops by itself once _procedure leaves 1.
            StartCoroutine(TextTailAnim());
        }
        if (index == 2)
        {
            Procedures[0].SetActive(false);
            Procedures[1].SetActive(false);
            Procedures[2].SetActive(true);

            // Moves the preview grid up for the result panel and puts the new puzzle ID into the
            // localized label.
            PuzzleGird.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 400f);

            PuzzleIDText.text = AY_Localization.GetText("CreatePuzzle7", new string[] { puzzleID });
        }
    }

    private void CreatePuzzleInputFieldInit()
    {
        CreateInputField.text = string.Empty;
        // Replaces any existing listener, so this method is the only handler for text changes.
        CreateInputField.onValueChanged = HandleInputFieldChange;
    }

    public void HandleInputFieldChange(string input)
    {
        bool isLevelChanged = false;
        int charCount = 0;

        // Caps the raw text at 74 characters before it is cleaned.
        if (input.Length > 74)
        {
            input = input.Substring(0, 74);
        }
        string result = TrimToCapital(input, out charCount);

        // When the cleaned text differs from the field, it is only written back. Level processing
        // happens on a call where the field already holds its cleaned form.
        if (CreateInputField.text != result)
        {
            CreateInputField.text = result;
        }
        else
        {
            OnInputResultChanged(charCount, result, out isLevelChanged);
            if (isLevelChanged)
            {
                SetLevelSimulation(createdLevel);
            }
        }
    }

    void OnInputResultChanged(int charCount, string result, out bool isLevelChanged)
    {
        isLevelChanged = false;

        // Input that matches the last processed result does nothing, which skips regenerating the
        // level on the echo call.
        if (lastInput == result)
        {
            return;
        }
        else
        {
            lastInput = result;
        }

        // charCount counts letters only. Above 49 the text cannot fit the 7×7 grid, so state 2 is
        // set.
        if (charCount == 0)
        {
            state = 0;
        }
        else if (charCount < 1)
        {
            state = 1;
        }
        else if (charCount > 49)
        {
            state = 2;
        }
        else
        {
            // GetMapSize picks the smallest square that fits the letters, for example 10 letters
            // give 4 (4×4 = 16).
            int size;
            GetMapSize(charCount, out size);
            string[] words;
            GetWords(result, out words);
            // A word longer than 10 letters gives state 3 and keeps the previous level. A word
            // under 2 letters still generates a level but shows state 4.
            if (!CheckWords(words, true, 10))
            {
                state = 3;
            }
            else if (!CheckWords(words, false, 2))
            {
                state = 4;
                createdLevel = new LevelInfo();
                string outputJson = LevelFactory.GenerateMap(size, words);
                createdLevel.FromJson(outputJson);
                isCreateLevelExist = true;
                isLevelChanged = true;
            }
            else
            {
                createdLevel = new LevelInfo();
                string outputJson = LevelFactory.GenerateMap(size, words);
                createdLevel.FromJson(outputJson);
                isCreateLevelExist = true;
                isLevelChanged = true;
                // The level is generated either way, and isExist decides between the preview
                // buttons (5) and the length error (2).
                state = createdLevel.isExist ? 5 : 2;
            }
        }
    }

    /// <summary>
    /// Uppercases the text, drops leading spaces and every character outside A–Z, and counts the
    /// kept letters. For example "hi, there!" becomes "HI THERE" with charCount 7.
    /// </summary>
    private string TrimToCapital(string input, out int charCount)
    {
        if (input == null)
        {
            input = string.Empty;
        }

        input = input.ToUpper().TrimStart(' ');
        List<char> list = new List<char>();
        charCount = 0;

        for (int i = 0; i < input.Length; i++)
        {
            if (input[i] >= 'A' && input[i] <= 'Z')
            {
                list.Add(input[i]);
                charCount++;
            }
            else if (input[i] == ' ' && list.Count > 0 && list[list.Count - 1] != ' ' && list.Count != 1 && list[list.Count - 2] != ' ')
            {
                list.Add(' ');
            }
        }

        return new string(list.ToArray());
    }

    /// <summary>
    /// Tries sizes 2 to 7 in order. It returns false with mapSize 0 above 49 letters, a case the
    /// caller has already excluded.
    /// </summary>
    private bool GetMapSize(int charCount, out int mapSize)
    {
        mapSize = 0;
        for (int i = 2; i <= 7; i++)
        {
            if (charCount <= (i * i))
            {
                mapSize = i;
                return true;
            }
        }
        return false;
    }

    private void GetWords(string input, out string[] words)
    {
        // TrimEnd keeps a trailing space from producing an empty word, which would fail the
        // two-letter minimum. The loop then reverses the word order, so "AB CD EF" gives EF, CD,
        // AB.
        words = input.TrimEnd().Split(' ');

        for (int i = 0; i < words.Length / 2; i++)
        {
            string swap = words[i];
            words[i] = words[words.Length - 1 - i];
            words[words.Length - 1 - i] = swap;
        }
    }

    /// <summary>
    /// With checkMax, this fails if any word is longer than length; otherwise it fails if any word
    /// is shorter.
    /// </summary>
    private bool CheckWords(string[] words, bool checkMax, int length)
    {
        if (checkMax)
        {
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Length > length)
                {
                    return false;
                }
            }
        }
        else
        {
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Length < length)
                {
                    return false;
                }
            }
        }
        return true;
    }

    #region BTN Action
    /// <summary>
    /// Has an effect only after some input has produced a level. It generates a new layout from the
    /// same map size and words.
    /// </summary>
    private void BtnRecreate()
    {
        if (isCreateLevelExist)
        {
            createdLevel = RebuildLevel(createdLevel);
            SetLevelSimulation(createdLevel);
        }
    }

    private static LevelInfo RebuildLevel(LevelInfo old)
    {
        LevelInfo newLevel = new LevelInfo();
        LevelFactory.GenerateMap(old.mapSize, old.words);
        newLevel.FromJson(LevelFactory.GenerateMap(old.mapSize, old.words));
        return newLevel;
    }

    /// <summary>
    /// With no network it shows the "unreachable" bar and stays on the input panel.
    /// </summary>
    void BtnCreatePuzzleSend()
    {
        CreateInputField.DeactivateInputField(false);

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            OpenCreateFailedBar(0);
        }
        else
        {
            // Guarded so that a second tap while uploading does not start another dot animation.
            if (_procedure != 1)
            {
                procedure = 1;
            }

            AY_Puzzle.CreatePuzzle(createdLevel.ToString(), delegate(string puzzleID)
            {
                // A callback that arrives after the player has left this screen is ignored.
                if (viewManager.GetCurrScreen() == this)
                {
                    if (IsCallbackIDEffective(puzzleID))
                    {
                        // Stored for the result label, the share texts and the screenshot.
                        this.puzzleID = puzzleID;
                        procedure = 2;
                    }
                    else
                    {
                        procedure = 0;
                        OpenCreateFailedBar(1);
                    }
                }
            });
        }
    }

    bool IsCallbackIDEffective(string puzzleID)
    {
        // Rejects both an empty reply and the literal text "null".
        return !string.IsNullOrEmpty(puzzleID) && puzzleID != "null";
    }

    #endregion

    private void CreatePuzzlePrefabInit()
    {
        int size = 7;
        CPs = new U_CreatePuzzle[size, size];
        for (int i = 0; i < size * size; i++)
        {
            U_CreatePuzzle prefab = Instantiate(CharItemPrefab).GetComponent<U_CreatePuzzle>();
            prefab.transform.SetParent(PuzzleGird.transform, true);
            prefab.transform.localScale = Vector3.one;
            // The cell's position is (row, column) from the flat index, for example i = 10 gives
            // (1, 3) and CPs[1, 3].
            prefab.position = new CharVector2(i / size, i % size);
            prefab.Close();
            CPs[i / size, i % size] = prefab;
        }
    }

    private void SetLevelSimulation(LevelInfo levelinfo)
    {
        // A missing or non-existent level leaves the previous preview on screen.
        if (levelinfo != null && levelinfo.isExist)
        {
            SetGrid(levelinfo.mapSize);
            SetAllPrefabUI(levelinfo, CPImage[levelinfo.mapSize], CPFontSize[levelinfo.mapSize]);
            SetAllPrefabPosition(levelinfo.mapSize);
        }
    }

    private void SetGrid(int size)
    {
        PuzzleGird.SetGrid2D(size, size);
    }

    private void SetAllPrefabUI(LevelInfo levelinfo, Sprite bottom, int fontSize)
    {
        int size = levelinfo.mapSize;
        for (int j = 0; j < size; j++)
        {
            for (int i = 0; i < size; i++)
            {
                // Only the row with j = 0 shows letters, taken from queue[i], so queue needs at
                // least mapSize entries. Every other cell shows NULL_CHAR.
                CPs[i, j].Set(size, (j == 0 ? levelinfo.queue[i] : LevelInfo.NULL_CHAR).ToString(), bottom, fontSize);
            }
        }
    }

    private void SetAllPrefabPosition(int size)
    {
        // Walks the full 7×7 array so that cells left over from a larger earlier map are closed.
        for (int j = 0; j < 7; j++)
        {
            for (int i = 0; i < 7; i++)
            {
                if (i < size && j < size)
                {
                    CPs[i, j].GetComponent<RectTransform>().anchoredPosition = PuzzleGird.GetCellPositon(i, j);
                }
                else
                {
                    CPs[i, j].Close();
                }
            }
        }
    }

    /// <summary>
    /// Type 1 is Facebook (image only), 2 Twitter, 3 email and 4 SMS. Email and SMS append the app
    /// share link to the message.
    /// </summary>
    private void Share(int type, string screenshotPath)
    {
        string shareTitle = AY_Localization.GetText("CreatePuzzleShareTitle");
        string content = string.Format(AY_Localization.GetText("CreatePuzzleShareMessage"), puzzleID);

        if (type == 1)
        {
            RalbeVex.Public.AY_Share.ShareWithFacebook(screenshotPath);
        }
        else if (type == 2)
        {
            string twContent = string.Format(AY_Localization.GetText("CreatePuzzleTWShareMessage"), puzzleID);
            RalbeVex.Public.AY_Share.ShareWithTwitter(twContent, screenshotPath);
        }
        else if (type == 3)
        {
            RalbeVex.Public.AY_Share.ShareWithEMail(shareTitle, content + " \n " + RalbeVex.Public.AY_Share.GetBaseShareLink("app"), screenshotPath);
        }
        else if (type == 4)
        {
            RalbeVex.Public.AY_Share.ShareWithSMS(content + " \n " + RalbeVex.Public.AY_Share.GetBaseShareLink("app"), screenshotPath);
        }
    }

    void BtnSMS()
    {
        RalbeVex.Public.AY_GTA.TrackeventShare("sms", "puzzle", puzzleID);
        StartCoroutine(SharePuzzle(4));
    }

    void BtnEmail()
    {
        RalbeVex.Public.AY_GTA.TrackeventShare("email", "puzzle", puzzleID);
        StartCoroutine(SharePuzzle(3));
    }

    void BtnTwitter()
    {
        RalbeVex.Public.AY_GTA.TrackeventShare("tw", "puzzle", puzzleID);
        StartCoroutine(SharePuzzle(2));
    }

    void BtnFacebook()
    {
        RalbeVex.Public.AY_GTA.TrackeventShare("fb", "puzzle", puzzleID);
        StartCoroutine(SharePuzzle(1));
    }

    private IEnumerator SharePuzzle(int type)
    {
        // isShare stops a second share from starting while a screenshot is being made.
        if (!isShare)
        {
            isShare = true;

            GameObject screenshotCreaterGo = GameObject.Instantiate(ScreenshotCreaterPrefab);
            PuzzleScreenshotCreater creater = screenshotCreaterGo.GetComponent<PuzzleScreenshotCreater>();
            creater.Init(createdLevel, puzzleID);

            // Every share overwrites the same file under internal storage; its folder is created
            // on first use.
            string screenshotPath = Path.Combine(RalbeVex.Public.AY_File.GetInternalStoragePath(), "images/create_puzzle_share_pic.png");

            string dir = Path.GetDirectoryName(screenshotPath);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            creater.TakeScreenshot(screenshotPath);

            // Waits two frame ends so the screenshot can be written before its path is handed to
            // the share call.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            Share(type, screenshotPath);

            screenshotCreaterGo.SetActive(false);
            DestroyObject(screenshotCreaterGo);

            isShare = false;
        }
    }

    private void BtnBack()
    {
        CreateInputField.DeactivateInputField(false);
        viewManager.GotoScreenBack("HomeScreen");
    }

    /// <summary>
    /// Set true once any input has produced a level, and read by the recreate button.
    /// </summary>
    bool isCreateLevelExist;

    // for text
    private IEnumerator TextTailAnim()
    {
        string text = AY_Localization.GetText("CreatePuzzle6");
        string[] tail = new string[] { ".", "..", "..." };
        int index = 0;

        // Cycles ".", "..", "..." after the localized text every half second until the procedure
        // changes.
        while (_procedure == 1)
        {
            CreatingText.text = text + tail[index];
            index++;
            if (index == tail.Length)
            {
                index = 0;
            }
            yield return new WaitForSeconds(.5f);
        }
    }

    /// <summary>
    /// Kept so that a new message can stop an earlier bar's timer before it hides the new bar.
    /// </summary>
    Coroutine failedBarCoroutine;

    private void OpenCreateFailedBar(int errortype)
    {
        // Type 0 means no network and type 1 means the server returned no valid ID.
        if (errortype == 0)
        {
            CreateFailedBar.GetComponentInChildren<Text>(true).text = AY_Localization.GetText("NetUnreachable");
        }
        else if (errortype == 1)
        {
            CreateFailedBar.GetComponentInChildren<Text>(true).text = AY_Localization.GetText("CreatePuzzle10");
        }

        if (failedBarCoroutine != null)
        {
            StopCoroutine(failedBarCoroutine);
        }

        failedBarCoroutine = StartCoroutine(CreateFailedBarAnim());
    }

    private IEnumerator CreateFailedBarAnim()
    {
        // Fades the bar in over 0.5 s, keeps it for 5 s, fades it to near zero, then deactivates
        // it after 0.6 s.
        CreateFailedBar.SetActive(true);
        CreateFailedBar.GetComponent<CanvasGroup>().alpha = 1f;
        AY_Tween.UGUIFadeFrom(CreateFailedBar, AY_Tween.Hash("alpha", 0, "time", .5f, "easetype", AY_Tween.EaseType.linear));

        yield return new WaitForSeconds(5f);

        AY_Tween.UGUIFadeTo(CreateFailedBar, AY_Tween.Hash("alpha", 0.01f, "time", .5f, "easetype", AY_Tween.EaseType.linear));

        yield return new WaitForSeconds(.6f);

        CreateFailedBar.SetActive(false);
    }
}
