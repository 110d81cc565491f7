/*
 * Collects a redeem code, keeping only uppercase letters and digits, and submits it through
 * AY_Redeem.FetchRedeem behind a loading overlay. Input listeners are added in OnLoad and removed
 * in OnUnload, so reloading the dialog does not stack duplicate handlers. NormalClose closes
 * without a transition effect, and the _closing flag makes repeated close requests do nothing.
 */
using System;
using RalbeVex.Public;
using UnityEngine;
using UnityEngine.UI;
using SYVORIX.UIFrame;

public class RedeemDialog : AY_DialogView
{

    public InputField CodeInputField;

    public override void OnInit()
    {
        base.OnInit();
        AY_ViewUtil.TransformFullParent(rectTransform);
    }

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        CodeInputField.onValueChanged.AddListener(OnInputChanged);
        CodeInputField.onEndEdit.AddListener(OnInputEndEdit);
    }

    public override void OnUnload()
    {
        base.OnUnload();
        
        CodeInputField.onValueChanged.RemoveListener(OnInputChanged);
        CodeInputField.onEndEdit.RemoveListener(OnInputEndEdit);
    }

    protected override void NormalClose()
    {
        if (_closing == false)
        {
            _closing = true;

            onBeginClose.Invoke(closeDetail);
                
            viewManager.CloseDialog(viewName, AY_EffectType.None);
        }
    }

    void OnInputEndEdit(string s)
    {
        if (CodeInputField.placeholder != null && string.IsNullOrEmpty(s))
            CodeInputField.placeholder.enabled = true;
    }

    void OnInputChanged(string input)
    {
        // Empty input is left as it is, so a cleared field stays empty.
        if (string.IsNullOrEmpty(input)) return;

        string str = input.ToUpper();

        string newStr = string.Empty;
        for (int i = 0; i < str.Length; i++)
        {
            // ToUpper has already turned lowercase letters into capitals; every other character is
            // dropped. For example, "ab-1 c" becomes "AB1C".
            if ((str[i] >= 'A' && str[i] <= 'Z') || (str[i] >= '0' && str[i] <= '9'))
                newStr += str[i];
        }

        // Setting text raises onValueChanged again. The re-entered call sees text that is already
        // filtered and returns here, which ends the cycle.
        if (newStr == input) return;

        CodeInputField.text = newStr;

    }

    protected override void InitButton()
    {
        BtnActions.Add("btn_ExcuteRedeem", BtnExcuteRedeem);
        base.InitButton();
    }

    void BtnExcuteRedeem()
    {
        string code = CodeInputField.text;
        // An empty field sends no request.
        if(code == string.Empty) return;
        SetDisable();
        AY_ViewManager.SetLoadingHud(true, 0f);
        // Both the dialog's input lock and the main manager's lock are released in the callback,
        // whatever ret holds.
        AY_Redeem.FetchRedeem(code, (ret) =>
        {
            SetEnable();
            AY_ViewManager.main.SetEnable();
            AY_ViewManager.SetLoadingHud(false);
        });
    }


}
