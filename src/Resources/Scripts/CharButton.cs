/*
 * Drives one letter tile in a UI grid. Init styles and sizes its images, text and hit areas from a
 * style and from the parent controller's tween settings. Tweens then fade the letter in, squeeze
 * it on press, release it, or fly it to a new parent. WaitForReset marks a tile in flight until
 * Init or Reset clears it. Init must run before any tween method, and SetPos must record the start
 * position before a fall or answer-box move.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharButton : MonoBehaviour{
    public GameObject Content;		// 遊戲物件 - 按鈕內容物
    public Image BottomImage;		// 遊戲物件 - 字母按鈕底圖物件組件(實體表現)
    public Image CoverImage;		// 遊戲物件 - 字母按鈕下層覆蓋物件組件(實體表現)
    public Text Character;			// 遊戲物件 - 字母按鈕文字物件組件(實體表現)
    public P_BasicEventTrigger ClickArea;
    public P_BasicEventTrigger HoverArea;
	public TweenScale AnimScale;	// 遊戲物件 - 縮放動畫
	public TweenPosition AnimPos;	// 遊戲物件 - 位移動畫
    public TweenAlpha AnimAlp;		// 遊戲物件 - 透明度動畫
    public TweenAlpha CharacterAnimAlp;     // 遊戲物件 - 字母透明度動畫
    public bool WaitForReset = false;       // 是否正在等待動畫結束

    public Vector3 mPos;			// 字母按鈕初始的座標位置
    public int sortIndex;			// 字母按鈕初始的排序
	public Image triggerImg;

    /// <summary>
    /// Kept from Init so Reset and the press handlers can switch between the normal and pressed
    /// text colors.
    /// </summary>
    private CoreController.CharStyle style;     // 按鈕風格資訊
    private CoreController.TweenParam tweenParam;   // 動畫資訊
    /// <summary>
    /// Kept from Init and exposed through preferredWidth and preferredHeight.
    /// </summary>
    private Vector2 size;               // 按鈕物件大小

    // 初始化按鈕物件
    public void Init(int mapSize, string character, CoreController.CharStyle style, Vector2 sizeDelta) {
        this.style = style;
        this.size = sizeDelta;
        // Finds the nearest CoreController above this object, so the button must already sit under
        // one; every TweenOn method reads its curves and times from this.
        this.tweenParam = GetComponentInParent<CoreController>().tweenParam;

        // 所有動畫暫時停止
        AnimScale.enabled = false;
        AnimAlp.enabled = false;
        AnimPos.enabled = false;
 
        // Brings a reused button back to a shown, idle state in case it was left hidden or
        // mid-flight.
        CharacterButtonEnable();
        WaitForReset = false;

        // 初始動畫
        CharacterAnimAlp.PlayReverse();

        // 設定字母按鈕外型
        BottomImage.sprite = style.background;
        BottomImage.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        CoverImage.sprite = style.pressedBackground;
        CoverImage.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        // The pressed background starts fully transparent; OnCancelPress(true) puts it back to
        // this same value.
        CoverImage.color = new Color(1, 1, 1, 0);

        ClickArea.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        HoverArea.GetComponent<RectTransform>().sizeDelta = sizeDelta;

        // 設定文字和顏色
        Character.text = character;

        // 設定文字大小
        Character.fontSize = style.fontSize;
        // Text starts at alpha 0 so TweenOnInit can fade the letter in; Reset instead sets the
        // full style color directly.
        Color tmpColor = style.textColor;
        tmpColor.a = 0;
        Character.color = tmpColor;

    }

    // 年中自動調整功能使用的大小數值
    public float preferredWidth {
        get { return size.x; }
    }

    // 年中自動調整功能使用的大小數值
    public float preferredHeight {
        get { return size.y; }
    }

    // 重置字母按鈕
    public void Reset(string character) {
        // Unlike Init, keeps the stored style, size and tween settings and only restores
        // visibility, the cover and the text.
        CharacterButtonEnable();
        WaitForReset = false;

        CoverImage.color = new Color(1, 1, 1, 0);
        Character.text = character;
        Character.color = style.textColor;

    }

    public void SetPos() {
        // The captured local position is the start point of both TweenOnFall and
        // TweenOnToAnswerBox, so call this after layout has placed the button and before either
        // tween.
        this.mPos = this.transform.localPosition;
    }

    // 設定字母按鈕生成動畫
    public void TweenOnInit() {
        CharacterAnimAlp.style = UITweener.Style.Once;
        CharacterAnimAlp.animationCurve = tweenParam.charInitCurve;
        CharacterAnimAlp.enabled = true;
        CharacterAnimAlp.from = 0;
        CharacterAnimAlp.to = 1;
        
        // Rewinding lets a repeated call replay the fade from 0 instead of staying at 1.
        CharacterAnimAlp.ResetToBeginning();
        CharacterAnimAlp.PlayForward();
    }

    // 設定字母按鈕恢復原始外觀動畫
    public void TweenOnCancelPress() {
        AnimScale.style = UITweener.Style.Once;

        AnimScale.delay = 0;
        AnimScale.duration = tweenParam.charReleaseTime;
        AnimScale.animationCurve = tweenParam.charReleaseCurve;

        // Starts from whatever scale the press left, e.g. 0.925 halfway through the 0.1 s squeeze,
        // and returns to 1 over charReleaseTime.
        AnimScale.SetStartToCurrentValue();
        AnimScale.to = Vector3.one;

        AnimScale.ResetToBeginning();
        AnimScale.PlayForward();
    }

    // 設定字母按鈕掉落動畫
    public void TweenOnFall(Vector3 toPos, float durationTime, Transform newParent) {
        // Marks the button busy until Init or Reset clears the flag.
        WaitForReset = true;
        this.transform.SetParent(newParent);

        AnimPos.style = UITweener.Style.Once;

        AnimPos.animationCurve = tweenParam.charFallCurve;
        AnimPos.delay = 0f;
        AnimPos.duration = durationTime;
        AnimPos.from = mPos;
        AnimPos.to = toPos;
        
        AnimPos.ResetToBeginning();
        AnimPos.PlayForward();
    }

    // 設定字母按鈕移動到輸入框的動畫
    public void TweenOnToAnswerBox(Vector3 toPos, Vector3 toScale, float durationTime, Transform newParent) {
        WaitForReset = true;
        this.transform.SetParent(newParent);

        AnimPos.style = UITweener.Style.Once;

        AnimPos.animationCurve = tweenParam.charRevealPosCurve;
        AnimPos.delay = 0f;
        AnimPos.duration = durationTime;
        AnimPos.from = mPos;
        AnimPos.to = toPos;

        AnimPos.ResetToBeginning();
        AnimPos.PlayForward();

        // Stops any running press or release scale tween first, then snaps the scale to 1 so the
        // growth to toScale starts clean.
        AnimScale.enabled = false;
        AnimScale.style = UITweener.Style.Once;

        AnimScale.animationCurve = tweenParam.charRevealScaCurve;
        AnimScale.delay = 0;
        AnimScale.duration = durationTime;
        AnimScale.transform.localScale = Vector3.one;
        AnimScale.from = Vector3.one;
        AnimScale.to = toScale;

        AnimScale.ResetToBeginning();
        AnimScale.PlayForward();

    }

    // 動畫完成後的參數重置
    public void ResetAfterTween(Transform newParent) {
        // Takes the animated release path, scaling back to 1 and reversing the alpha tween.
        OnCancelPress(false);
    }

    // 關閉這個字母按鈕內容物
    public void CharacterButtonDisable() {
        this.Content.SetActive(false); 
        // Also reverses the letter fade toward its from value, so the letter is transparent when
        // it is shown again.
        CharacterAnimAlp.PlayReverse();
    }

    // 開啟這個字母按鈕內容物
    public void CharacterButtonEnable() {
        this.Content.SetActive(true);
    }

    // 按下時的動畫
    public void OnEffectivePress() {
        // Turns the cover image back on if it was off, so the pressed background can show.
        if (!CoverImage.IsActive()) {
            CoverImage.gameObject.SetActive(true);
        }

        AnimScale.style = UITweener.Style.Once;

        // A linear 0.1 s squeeze from full size to 85% in x and y, leaving z at 1.
        AnimScale.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        AnimScale.delay = 0;
        AnimScale.duration = 0.1f;
        AnimScale.from = Vector3.one;
        AnimScale.to = new Vector3(0.85f, 0.85f, 1);
        
        AnimScale.ResetToBeginning();
        AnimScale.PlayForward();
        AnimAlp.PlayForward();
        Character.color = style.pressedTextColor;
    }

    // 釋放時的動畫
    public void OnCancelPress(bool noAlp = false) {
        // With noAlp true, everything snaps back at once: the alpha tween is stopped and rewound,
        // the cover is made transparent and the scale is forced to 1. Otherwise the release and
        // alpha fade are animated.
        if (noAlp) {
            AnimAlp.enabled = false;
            AnimAlp.ResetToBeginning();
            CoverImage.color = new Color(1, 1, 1, 0);
            AnimScale.enabled = false;
            AnimScale.ResetToBeginning();
            AnimScale.transform.localScale = Vector3.one;
        } else {
            TweenOnCancelPress();
            AnimAlp.PlayReverse();
        }

        // Both paths restore the normal text color at once, even while an animation is still
        // running.
        Character.color = style.textColor;
    }

	// 停用字母按鈕時此按鈕讓 UGUI System 避免判斷滑鼠點擊事件
	public void CharDisable()
	{ if (triggerImg != null) triggerImg.raycastTarget = false; }

	// 啟用字母按鈕時此按鈕讓 UGUI System 開始判斷滑鼠點擊事件
	public void CharEnable()
	{ if (triggerImg != null ) triggerImg.raycastTarget = true;}

}
