/*
 * Runs a multi-page questionnaire that ends on a rating page. OnLoad loads the localized titles
 * and question texts as JSON arrays, shows the start page with the first question item, and fills
 * the reward texts from "qu_reward". Start sets currQuestionIdx to 0 and CommitQuestion shows that
 * item and listens to its toggle group. Picking an option enables Next, which tracks the answer,
 * unhooks the listener and starts NextQuestion. After 0.3 seconds, NextQuestion shows either the
 * next item or the rating page. cmplCount counts finished pages and is reported by whichever of
 * rate, back or close ends the dialog.
 */
using System.Collections;
using RalbeVex.Public;
using SYVORIX.UIFrame;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

//! @class QuestionnaireDialog
//! @brief This is the dialog for questionnaire
public class QuestionnaireDialog : AY_DialogView
{
    [SerializeField] private bool m_PreloadStreamAsset;
    [SerializeField] Text TitleText;
    [SerializeField] Text m_QuestionDesText;       //!< Text - the Question tex

    [SerializeField] Text m_StartHintText;
    [SerializeField] Text m_RateInfoText;
    [SerializeField] Text m_RateHintText;
    [SerializeField] GameObject m_StartObject;
    [SerializeField] GameObject m_QuestionObject;
    [SerializeField] GameObject m_RateObject;

    [SerializeField] GameObject m_Bar;

    [SerializeField] GameObject[] m_QuestionItems = new GameObject[0];
    [SerializeField] Image m_NextBtnImg;
    [SerializeField] Sprite m_BtnEnableImg;
    [SerializeField] Sprite m_BtnDisableImg;

    /// <summary>
    /// Stays at -1 until Start is pressed. From then on it indexes both m_QuestionItems and
    /// questionDes.
    /// </summary>
    private int currQuestionIdx = -1;
    /// <summary>
    /// -1 means no option is chosen on the current page. OnNextBtnClick ignores clicks while it
    /// holds -1 and resets it to -1 after each accepted answer.
    /// </summary>
    private int currSelectIdx = -1;
    /// <summary>
    /// titles[0] is the start page title, titles[i + 1] belongs to question i, and the last entry
    /// is the rating page title. The array therefore needs at least one more entry than
    /// m_QuestionItems.
    /// </summary>
    JSONArray titles;
    JSONArray questionDes;
    AY_ToggleGroup currToggleGroup;
    /// <summary>
    /// Incremented once per finished NextQuestion. It reaches m_QuestionItems.Length only after the
    /// last question has moved on to the rating page.
    /// </summary>
    int cmplCount;

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        
        AY_ViewUtil.TransformFullParent(rectTransform);

        // When enabled, loads every StreamTextureLoader below the dialog, including inactive
        // children.
        if (m_PreloadStreamAsset)
        {
            StreamTextureLoader[] streamTextures = GetComponentsInChildren<StreamTextureLoader>(true);
            foreach (StreamTextureLoader streamTexture in streamTextures)
            {
                streamTexture.Load();
            }
        }

        titles = AY_Data.GetJsonNode(AY_Localization.Language, "QuTitles").AsArray;
        questionDes = AY_Data.GetJsonNode(AY_Localization.Language, "QuDes").AsArray;
        m_StartObject.SetActive(true);
        m_QuestionObject.SetActive(false);
        m_RateObject.SetActive(false);
        for (int i = 0 ; i < m_QuestionItems.Length; i++)
        {
            m_QuestionItems[i].SetActive(false);
        }
        // Needs at least one question item; the start page shows the first one.
        m_QuestionItems[0].SetActive(true);
        TitleText.text = (string) titles[0];
        int giftNum = AY_Data.GetInt("appparams", "qu_reward", ParamsUtils.GetDefault<int>("qu_reward"));
        if (giftNum <= 1)
        {
            m_StartHintText.text = string.Format(AY_Localization.GetText("QuStartHint_Single"), giftNum);
            if (m_RateInfoText != null)
            {
                m_RateInfoText.text = string.Format(AY_Localization.GetText("QuRateInfo_Single"), giftNum);
            }
            m_RateHintText.text = string.Format(AY_Localization.GetText("QuRateHint_Single"), giftNum);
        }
        else
        {
            m_StartHintText.text = string.Format(AY_Localization.GetText("QuStartHint_Plural"), giftNum);
            if (m_RateInfoText != null)
            {
                m_RateInfoText.text = string.Format(AY_Localization.GetText("QuRateInfo_Plural"), giftNum);
            }
            m_RateHintText.text = string.Format(AY_Localization.GetText("QuRateHint_Plural"), giftNum);
        }
        RateHelper.HandleQuestionnaireBegin();
    }

    protected override void InitButton()
    {
        BtnActions.Add("StartBtn", OnStartBtnClick);
        BtnActions.Add("NextBtn", OnNextBtnClick);
        BtnActions.Add("RateBtn", OnRateBtnClick);

        base.InitButton();
    }

    void CommitQuestion()
    {
        m_QuestionItems[currQuestionIdx].SetActive(true);
        // Looks up the toggle group under the now-active item, which OnNextBtnClick later unhooks.
        currToggleGroup = m_QuestionItems[currQuestionIdx].GetComponentInChildren<AY_ToggleGroup>();
        currToggleGroup.onValueChanged.AddListener(OnQuestionSelectChanged);
        TitleText.text = (string) titles[currQuestionIdx + 1];
        m_QuestionDesText.text = (string) questionDes[currQuestionIdx];
        
        // The progress bar is itself a toggle group, and the selected toggle marks the current
        // question.
        m_Bar.GetComponent<AY_ToggleGroup>().SelectedIndex = currQuestionIdx;
        // Next stays unclickable and greyed out until OnQuestionSelectChanged reports a choice.
        if (currSelectIdx == -1)
        {
            m_NextBtnImg.raycastTarget = false;
            m_NextBtnImg.sprite = m_BtnDisableImg;
        }
    }

    IEnumerator NextQuestion()
    {
        yield return new WaitForSeconds(0.3f);
        m_QuestionItems[currQuestionIdx].SetActive(false);
        // With 5 items, index 4 is the last one, so the dialog switches to the rating page instead
        // of advancing.
        if (currQuestionIdx >= m_QuestionItems.Length - 1)
        {
            m_QuestionObject.SetActive(false);
            m_RateObject.SetActive(true);
            TitleText.text = (string) titles[titles.Count - 1];
        }
        else
        {
            currQuestionIdx ++;
            CommitQuestion();
        }

        cmplCount++;
    }
    
    void OnQuestionSelectChanged(int idx)
    {
        AY_AudioMgr.PlaySound("OnButtonClick");
        currSelectIdx = idx;
        // A value of -1 (nothing selected) disables Next again.
        if (currSelectIdx > -1)
        {
            m_NextBtnImg.raycastTarget = true;
            m_NextBtnImg.sprite = m_BtnEnableImg;
        }
        else
        {
            m_NextBtnImg.raycastTarget = false;
            m_NextBtnImg.sprite = m_BtnDisableImg;
        }
    }

    void OnStartBtnClick()
    {
        m_StartObject.SetActive(false);
        m_QuestionObject.SetActive(true);
        AY_AudioMgr.PlaySound("OnButtonClick");
        currQuestionIdx = 0;
        CommitQuestion();
    }

    void OnNextBtnClick()
    {

        if (currSelectIdx > -1)
        {
            AY_AudioMgr.PlaySound("OnButtonClick");
            currToggleGroup.onValueChanged.RemoveListener(OnQuestionSelectChanged);
            // The lock lasts exactly as long as NextQuestion's wait.
            SetDisable(0.3f);
            RateHelper.TrackQuestionCmpl(currQuestionIdx, currSelectIdx);
            StartCoroutine(NextQuestion());
            // The coroutine has only reached its first wait at this point, so currQuestionIdx
            // still names the answered page. On the last page, completion is reported and the bar
            // is moved past the final index.
            if (currQuestionIdx >= m_QuestionItems.Length - 1)
            {
                RateHelper.HandleQuestionnaireCmpl();
                m_Bar.GetComponent<AY_ToggleGroup>().SelectedIndex = m_QuestionItems.Length;
            }
        }
        else
        {
            return;
        }
        currSelectIdx = -1;
    }

    void OnRateBtnClick()
    {
        viewManager.CloseCurrDialogByDef();
        AY_AudioMgr.PlaySound("OnButtonClick");
        RateHelper.HandleRateBtnClicked("btn_QuCmplRate");


        // The last argument is 1 only when every page was completed; for example, 3 of 5 pages
        // gives 0.
        RateHelper.TrackQuestionnaireCmpl("btn_rate", cmplCount, cmplCount < m_QuestionItems.Length ? 0 : 1);
    }

    protected override void OnAndroidBackClick()
    {
        RateHelper.TrackQuestionnaireCmpl("btn_back", cmplCount, cmplCount < m_QuestionItems.Length ? 0 : 1);

        base.OnAndroidBackClick();
    }

    protected override void OnBtnCloseDialogClick()
    {

        RateHelper.TrackQuestionnaireCmpl("btn_x", cmplCount, cmplCount < m_QuestionItems.Length ? 0 : 1);

        base.OnBtnCloseDialogClick();
    }
}
