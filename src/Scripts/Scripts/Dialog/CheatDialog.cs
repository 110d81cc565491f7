/*
 * Implements a cheat panel. Each toggle, named after one of Player's test flags, starts from that
 * flag's value and writes its new state back on every tap. The run button executes the code typed
 * in CheatCodeInput. A toggle whose name matches no flag reads as off, and its taps change
 * nothing.
 */
#region

using SYVORIX.UIFrame;
using UnityEngine.UI;

#endregion

// 作弊面板: the toggles (named after Player's test flags) switch the flags, btn_RunCheat runs the typed cheat code
public class CheatDialog : AY_DialogView
{
    public InputField CheatCodeInput;

    public override void OnInit()
    {
        base.OnInit();
        AY_ViewUtil.TransformFullParent(rectTransform);

        foreach (AY_Toggle toggle in GetComponentsInChildren<AY_Toggle>(true))
        {
            AY_Toggle t = toggle;
            t.isOn = GetFlag(t.name);
            // onClick fires after the toggle has flipped, so isOn is already the new state; the
            // flag argument is the toggle's GameObject name.
            t.onClick.AddListener(flag => SetFlag(flag, t.isOn));
        }
    }

    protected override void InitButton()
    {
        // Dictionary.Add throws if btn_RunCheat is already bound; base.InitButton then adds the
        // close buttons only when they are still free.
        BtnActions.Add("btn_RunCheat", BtnRunCheat);
        base.InitButton();
    }

    private void BtnRunCheat()
    {
        GameCheat.ExecuteCheatCode(CheatCodeInput.text, true);
    }

    private static bool GetFlag(string flag)
    {
        Player player = GameApp.player;
        switch (flag)
        {
            // This flag holds a level, with −1 meaning off; switching it on in SetFlag stores the
            // player's TopLevel.
            case "_showlevel_test": return player._showlevel_test > -1;
            case "_win_main_panel_test": return player._win_main_panel_test;
            case "_win_all_panel_test": return player._win_all_panel_test;
            case "_rate_test": return player._rate_test;
            case "_qu_test": return player._qu_test;
            case "_non_invitable_friends_test": return player._non_invitable_friends_test;
            case "_onekey_test": return player._onekey_test;
        }
        // Unknown names read as off.
        return false;
    }

    private static void SetFlag(string flag, bool isOn)
    {
        Player player = GameApp.player;
        switch (flag)
        {
            case "_showlevel_test": player._showlevel_test = isOn ? player.TopLevel : -1; break;
            case "_win_main_panel_test": player._win_main_panel_test = isOn; break;
            case "_win_all_panel_test": player._win_all_panel_test = isOn; break;
            case "_rate_test": player._rate_test = isOn; break;
            case "_qu_test": player._qu_test = isOn; break;
            case "_non_invitable_friends_test": player._non_invitable_friends_test = isOn; break;
            case "_onekey_test": player._onekey_test = isOn; break;
        }
    }
}
