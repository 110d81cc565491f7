/*
 * On load, stretches the dialog over its parent and hides the previous and next arrow buttons.
 * When m_PreloadStreamAsset is set, it calls Load on every StreamTextureLoader under it, inactive
 * ones included. The arrow helpers step a P_ScrollCenterOnItem by one item and update which arrows
 * can be pressed.
 */
#region

using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class StackDialog : AY_DialogView
{
    [SerializeField]
    private bool m_PreloadStreamAsset;

    [SerializeField]
    private Button m_PrevBtn;

    [SerializeField]
    private Button m_NextBtn;

    private P_ScrollCenterOnItem scroller;

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        SYVORIX.UIFrame.AY_ViewUtil.TransformFullParent(rectTransform);

        m_PrevBtn.gameObject.SetActive(false);
        m_NextBtn.gameObject.SetActive(false);

        if (m_PreloadStreamAsset)
        {
            var streamTextures = GetComponentsInChildren<StreamTextureLoader>(true);
            foreach (var streamTexture in streamTextures) streamTexture.Load();
        }
    }

    /// <summary>
    /// At index 0 only next is pressable, and at the last index only previous; any index in between
    /// leaves both buttons as they were.
    /// </summary>
    private void UpdateArrowBtnEnabled()
    {
        if (scroller.GetCurrIndex() <= 0)
        {
            m_PrevBtn.interactable = false;
            m_NextBtn.interactable = true;
        }
        else if (scroller.GetCurrIndex() >= scroller.GetItemCount() - 1)
        {
            m_PrevBtn.interactable = true;
            m_NextBtn.interactable = false;
        }
    }

    private void OnArrowBtnClick(string direction)
    {
        if (direction == "prev")
        {
            scroller.DoChange(scroller.GetCurrIndex() - 1);
        }
        else if (direction == "next")
        {
            scroller.DoChange(scroller.GetCurrIndex() + 1);
        }

        UpdateArrowBtnEnabled();
    }
}
