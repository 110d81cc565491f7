/*
 * Schedules the repeating daily-puzzle local notification under one fixed id, at a time of day
 * read from the dp_nt_t app setting, with a random localized message. Init chooses the day offset
 * from LevelMgr's daily state, so GameApp.levelMgr must already be initialized. Once today's
 * puzzle is finished, ModifyDailyNotificationOnDailyFinished schedules it for one day later.
 */
using UnityEngine.UI;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using RalbeVex.Public;
using SimpleJSON;
using UnityEngine;

// 通知管理类
public static class NotificationMgr
{

    private static int notifyHour = 18;
    private static int notifyMinute;

    private const int dailyPuzzleNotificationId = 99;

    // 初始化，应用运行时本地通知
    public static void Init()
    {
        ModifyDailyNotificationOnRun(GetNotificationMessages());
    }

    // 得到本地通知语句
    public static JSONArray GetNotificationMessages()
    {
        // Messages are read from the current language's data under this key.
        return AY_Data.GetJsonNode(AY_Localization.Language, "NotifacationMessages").AsArray;
    }
        
    // 应用运行时修改每日一题通知
    private static void ModifyDailyNotificationOnRun(JSONArray notificationMessages)
    {
        // The setting must have the form "hour:minute", such as "18:00"; a part that fails to
        // parse becomes 0, because TryParse writes 0 on failure.
        string[] splits = AY_Data.GetString("appparams", "dp_nt_t", ParamsUtils.GetDefault<string>("dp_nt_t")).Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        int.TryParse(splits[0], out notifyHour);
        int.TryParse(splits[1], out notifyMinute);

        string title = AY_Localization.GetText("NotifacationAndroidTitle");
        string ticker = AY_Localization.GetText("NotifacationAndroidTicker");
        // Random.Range with int bounds excludes the upper bound, so every message index can be
        // chosen.
        string msg = (string)notificationMessages[UnityEngine.Random.Range(0, notificationMessages.Count)];
        bool isRepeat = true;
        string notificationSource = string.Empty;

        LevelMgr lvlMgr = GameApp.levelMgr;

        // Nothing is scheduled when today's daily number is outside the level table.
        if (lvlMgr.IsReasonableDailyLevel)
        {
            if (lvlMgr.IsEffectiveDailyLevel)
            {
                // 明天发送每日一题通知
                AY_Notification.AddNotification(title, msg, ticker, msg, dailyPuzzleNotificationId, 0, notifyHour, notifyMinute, isRepeat, notificationSource);
            }
            else
            {
                // 过几天发送每日一题通知
                int offset = lvlMgr.NextEffectiveDailyLevel - lvlMgr.CurrentDailyLevel;
                // The offset is the number of days until the next playable daily level: with today
                // 10, reached 12 and finished 11, it is max(12, 12) − 10 = 2.
                AY_Notification.AddNotification(title, msg, ticker, msg, dailyPuzzleNotificationId, offset, notifyHour, notifyMinute, isRepeat, notificationSource);
            }
        }
    }

    // 当今日每日一题完成，修改通知，明天提醒
    public static void ModifyDailyNotificationOnDailyFinished()
    {
        string[] splits = AY_Data.GetString("appparams", "dp_nt_t", ParamsUtils.GetDefault<string>("dp_nt_t")).Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        int.TryParse(splits[0], out notifyHour);
        int.TryParse(splits[1], out notifyMinute);

        string title = AY_Localization.GetText("NotifacationAndroidTitle");
        string ticker = AY_Localization.GetText("NotifacationAndroidTicker");
        JSONArray notificationMessages = GetNotificationMessages();

        string msg = (string)notificationMessages[UnityEngine.Random.Range(0, notificationMessages.Count)];
        bool isRepeat = true;
        // Always one day ahead, whatever the daily-level state.
        int afterDays = 1;
        string notificationSource = string.Empty;

        AY_Notification.AddNotification(title, msg, ticker, msg, dailyPuzzleNotificationId, afterDays, notifyHour, notifyMinute, isRepeat, notificationSource);
    }

}
