using UnityEngine;
using SYVORIX.UIFrame;
using RalbeVex.Public;
using UnityEngine.UI;

public class DailyFailedDialog : AY_DialogView
{
    [SerializeField] private Text m_InfoText;

    public override void OnInit()
    {
        base.OnInit();

        AY_ViewUtil.TransformFullParent(rectTransform);
    }

    // 2: today's puzzle solved, 3: no puzzle for today, 4: the date went back (Player.GetDailyLevelState)
    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        m_InfoText.text = AY_Localization.GetText("DailyFailed" + GameApp.player.GetDailyLevelState());
    }
}
