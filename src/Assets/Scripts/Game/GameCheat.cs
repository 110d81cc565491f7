/*
 * Codes are trimmed and lower-cased, so " GotoLevel12 " means level 12. The level is clamped to
 * 1..levelCount, so gotolevel0 gives 1. It is saved, and the player reloads its record. Any other
 * code returns false and changes nothing.
 */
using UnityEngine;
using RalbeVex.Public;
using SYVORIX.UIFrame;

// 作弊码: "gotolevel<N>" moves the player's progress to level N
public static class GameCheat
{
    private const string GOTO_LEVEL = "gotolevel";

    public static bool ExecuteCheatCode(string code, bool showMsg)
    {
        int level;
        code = (code ?? string.Empty).Trim().ToLower();
        if (!code.StartsWith(GOTO_LEVEL) || !int.TryParse(code.Substring(GOTO_LEVEL.Length), out level))
        {
            return false;
        }

        level = Mathf.Clamp(level, 1, GameApp.levelMgr.levelCount);
        AY_Data.SetInt("apprecorder", RecordKey.Level, level, true);
        GameApp.player.GetLocalRecoder();
        if (showMsg)
        {
            AY_ViewManager.ShowMessage("Hint", GOTO_LEVEL + " " + level);
        }
        return true;
    }
}
