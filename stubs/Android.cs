// Stand-in for the Android device behind Unity's AndroidJavaClass/AndroidJavaObject: the Java classes the game names, answered plainly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's AndroidJavaObject, which creates the Java object through JNI, this one only
    /// records the class name and arguments and answers calls from AndroidDevice's fixed table; an
    /// unknown method throws InvalidOperationException here, where Unity throws
    /// AndroidJavaException.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string m_ClassName;
        internal readonly object[] m_Args;
        internal readonly Dictionary<string, object> m_Fields = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
            m_Args = args ?? new object[0];
        }

        public void Call(string methodName, params object[] args) { AndroidDevice.Invoke(this, methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Result<T>(AndroidDevice.Invoke(this, methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { AndroidDevice.Invoke(this, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Result<T>(AndroidDevice.Invoke(this, methodName, args)); }
        public T GetStatic<T>(string fieldName) { return Result<T>(AndroidDevice.GetStatic(m_ClassName, fieldName)); }
        /// <summary>
        /// Empty here; in Unity, Dispose releases the Java reference.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// A plain cast, so a T that does not match the stored value throws; Unity converts the
        /// Java result to T instead.
        /// </summary>
        static T Result<T>(object value) { return value == null ? default(T) : (T)value; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        /// <summary>
        /// Accepts any class name; Unity's AndroidJavaClass looks the Java class up and fails for
        /// one that does not exist.
        /// </summary>
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// The device: what it holds for the user (alerts, share sheets, notifications) and what it was asked to do.
    public static class AndroidDevice
    {
        const string Activity = "com.unity3d.player.UnityPlayerActivity";
        const string Intent = "android.content.Intent";
        const string PackageName = "com.example.wordgame";
        const string ShareReceiver = "AY_ShareHelper";    // the name the Java side of NativeShare sends to
        const string DialogMethod = "OnDialogAction";      // AY_DialogHelper's receiver: "actionId,status"

        class Alert { public int id; public string receiver, title, message, ok, cancel, neutral; }
        class Share { public string sequence, text; }

        static readonly AndroidJavaObject s_Activity = new AndroidJavaObject(Activity);
        static readonly List<Alert> s_Alerts = new List<Alert>();
        static readonly List<Share> s_Shares = new List<Share>();
        static readonly SortedDictionary<int, string> s_Notifications = new SortedDictionary<int, string>();
        static int s_NextId;
        static readonly List<string> s_Sounds = new List<string>();

        public static readonly List<string> Events = new List<string>();
        public static readonly HashSet<string> InstalledPackages = new HashSet<string>();

        static AndroidDevice() { Reset(); }

        public static void Reset()
        {
            s_Alerts.Clear();
            s_Shares.Clear();
            s_Notifications.Clear();
            Events.Clear();
            InstalledPackages.Clear();
            InstalledPackages.Add("com.facebook.katana");
            InstalledPackages.Add("com.twitter.android");
            s_NextId = 0;
        }

        /// The alert on top (title, message, buttons), or null.
        public static string PendingAlert
        {
            get
            {
                if (s_Alerts.Count == 0) return null;
                Alert a = s_Alerts[s_Alerts.Count - 1];
                string buttons = string.Join(", ", new[] { Label("ok", a.ok), Label("cancel", a.cancel), Label("neutral", a.neutral) }.Where(s => s != null));
                return a.title + ": " + a.message + " (" + buttons + ")";
            }
        }

        /// Press a button of the alert on top: ok, cancel or neutral. False when there is no such alert or button.
        public static bool AnswerAlert(string which)
        {
            if (s_Alerts.Count == 0) return false;
            Alert a = s_Alerts[s_Alerts.Count - 1];
            int status = which == "ok" && a.ok != null ? 1 : which == "cancel" && a.cancel != null ? 0 : which == "neutral" && a.neutral != null ? 2 : -1;
            if (status < 0) return false;
            s_Alerts.Remove(a);
            UnitySendMessage(a.receiver, DialogMethod, a.id + "," + status);
            return true;
        }

        /// The share sheet on top, or null.
        public static string PendingShare { get { return s_Shares.Count == 0 ? null : s_Shares[s_Shares.Count - 1].text; } }

        /// Finish the share sheet on top: shared (ok) or cancelled.
        public static bool AnswerShare(bool ok)
        {
            if (s_Shares.Count == 0) return false;
            Share s = s_Shares[s_Shares.Count - 1];
            s_Shares.Remove(s);
            Events.Add((ok ? "shared: " : "share cancelled: ") + s.text);
            UnitySendMessage(ShareReceiver, ok ? "OnPositive" : "OnNegative", s.sequence);
            return true;
        }

        /// Scheduled notifications, one line each: id, when, title, message.
        public static IEnumerable<string> Notifications { get { return s_Notifications.Values.ToArray(); } }

        static string Label(string which, string label) { return label == null ? null : which + " = " + label; }

        // What the Java side does to reach the game: UnityPlayer.UnitySendMessage.
        static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            // Delivered at once, by object name; Unity's UnitySendMessage called from Java queues
            // the message for the main thread instead.
            GameObject go = GameObject.Find(gameObjectName);
            if (go != null) go.SendMessage(methodName, message, SendMessageOptions.DontRequireReceiver);
        }

        internal static object GetStatic(string className, string fieldName)
        {
            switch (className + "." + fieldName)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity": return s_Activity;
                case "com.google.android.gms.ads.AdSize.SMART_BANNER": return new AndroidJavaObject("com.google.android.gms.ads.AdSize");
                case Intent + ".ACTION_SEND": return "android.intent.action.SEND";
                case Intent + ".ACTION_VIEW": return "android.intent.action.VIEW";
                case Intent + ".EXTRA_EMAIL": return "android.intent.extra.EMAIL";
                case Intent + ".EXTRA_SUBJECT": return "android.intent.extra.SUBJECT";
                case Intent + ".EXTRA_TEXT": return "android.intent.extra.TEXT";
            }
            throw new InvalidOperationException("Android device stand-in: no static " + className + "." + fieldName);
        }

        internal static object Invoke(AndroidJavaObject obj, string method, object[] args)
        {
            args = args ?? new object[0];
            string cls = obj.m_ClassName;
            switch (cls + "." + method)
            {
                case Activity + ".moveTaskToBack": Events.Add("moved to back"); return true;
                case Activity + ".getPackageName": return PackageName;
                case Activity + ".getPackageManager": return new AndroidJavaObject("android.content.pm.PackageManager");
                case Activity + ".startActivity": Events.Add(DescribeIntent((AndroidJavaObject)args[0])); return null;
                case Activity + ".GetNotificationSource": return string.Empty;
                case Activity + ".ClearNotificationSource": return null;
                case "android.content.pm.PackageManager.getLaunchIntentForPackage":
                    return InstalledPackages.Contains((string)args[0]) ? new AndroidJavaObject(Intent) : null;
                case "android.net.Uri.parse": return new AndroidJavaObject("android.net.Uri", args[0]);
                case Intent + ".setAction": obj.m_Fields["action"] = args[0]; return obj;
                case Intent + ".setType": obj.m_Fields["type"] = args[0]; return obj;
                case Intent + ".setPackage": obj.m_Fields["package"] = args[0]; return obj;
                case Intent + ".putExtra": obj.m_Fields[(string)args[0]] = args[1]; return obj;
                // Returns the given intent itself; Android's Intent.createChooser wraps it in a
                // new chooser intent.
                case Intent + ".createChooser": return args[0];
                case "com.google.android.gms.ads.AdSize.getHeightInPixels": return 150;
                case "com.unity.nativedialog.NativeDialog.OpenAlertDialog": return OpenAlert(args);
                case "com.unity.nativedialog.NativeDialog.ShowToastText": Events.Add("toast: " + args[0]); return null;
                case "com.unity.nativeshare.NativeShare.RequestExternalPermission":
                    UnitySendMessage(ShareReceiver, "OnGrantPermissionSuccessed", (string)args[0]);
                    return null;
                case "com.unity.nativeshare.NativeShare.CheckExternalPermission": return true;
                case "com.unity.nativeshare.NativeShare.GetDeviceBuildVersion": return 28;
                case "com.unity.notification.UnityNotification.SetNotification": SetNotification(args); return null;
                case "com.unity.notification.UnityNotification.CancelNotification": s_Notifications.Remove((int)args[0]); return null;
                case "com.unity.notification.UnityNotification.CleanNotification":
                case "com.unity.notification.UnityNotification.CleanAllNotifications": return null;    // nothing is shown in the tray
                case "com.unity.notification.UnityNotification.AreNotificationsEnabled": return true;
                case "com.unity.notification.UnityNotification.OpenSettings":
                case "com.unity.notification.UnityNotification.OpenNotificationSettings": Events.Add("opened notification settings"); return null;
                case "com.selberix.nativeaudio.NativeAudio.LoadSound": return LoadSound((string)args[0]);
                case "com.selberix.nativeaudio.NativeAudio.PlaySound": AudioSource.Played.Add(s_Sounds[(int)args[0] - 1]); return null;
                case "com.unity.nativeinfo.NativeInfo.GetAndroidID": return "5f2b7c9e1a3d4086";
                case "com.unity.nativeinfo.NativeInfo.GetGoogleAdvertiseID": return "38400000-8cf0-11bd-b23e-10b96e40000d";
                case "com.unity.nativeinfo.NativeInfo.StartAddGoogleAccountIntent": Events.Add("opened add Google account"); return null;
                case "com.unity.nativeinfo.NativeInfo.CopyToClipboard": Events.Add("copied: " + args[0]); return null;
            }
            if (cls == "com.unity.nativeshare.NativeShare" && method.StartsWith("Share"))
            {
                string text = string.Join(" | ", args.Skip(1).Where(a => a != null && a.ToString() != "").Select(a => a.ToString()));
                s_Shares.Add(new Share { sequence = (string)args[0], text = method + ": " + text });
                return null;
            }
            throw new InvalidOperationException("Android device stand-in: no answer for " + cls + "." + method);
        }

        // NativeAudio: "Resources/NAME.mp3" is loaded; its id is its place in the loaded sounds, from 1
        static int LoadSound(string asset)
        {
            string name = asset.Substring("Resources/".Length, asset.Length - "Resources/".Length - ".mp3".Length);
            s_Sounds.Add(name);
            return s_Sounds.Count;
        }

        // (title, message, [ok, [cancel, [neutral]]], receiver); one label = the single button, answered as ok
        static int OpenAlert(object[] args)
        {
            string[] labels = args.Skip(2).Take(args.Length - 3).Select(a => (string)a).ToArray();
            Alert a = new Alert { id = ++s_NextId, title = (string)args[0], message = (string)args[1], receiver = (string)args[args.Length - 1] };
            a.ok = labels.Length > 0 ? labels[0] : null;
            a.cancel = labels.Length > 1 ? labels[1] : null;
            a.neutral = labels.Length > 2 ? labels[2] : null;
            s_Alerts.Add(a);
            return a.id;
        }

        // (id, afterDays, hour, minute, repeatTime, title, message, ticker, source)
        static void SetNotification(object[] args)
        {
            int id = (int)args[0];
            bool repeat = Convert.ToInt64(args[4]) != 0;
            DateTime when = DateTime.Today.AddDays((int)args[1]).AddHours((int)args[2]).AddMinutes((int)args[3]);
            if (repeat && when < DateTime.Now) when = when.AddDays(1);
            s_Notifications[id] = string.Format("#{0} {1:yyyy-MM-dd HH:mm}{2}: {3} - {4}", id, when, repeat ? " daily" : "", args[5], args[6]);
        }

        static string DescribeIntent(AndroidJavaObject intent)
        {
            object action;
            intent.m_Fields.TryGetValue("action", out action);
            if (action == null && intent.m_Args.Length == 2)
            {
                AndroidJavaObject uri = intent.m_Args[1] as AndroidJavaObject;
                return "opened " + (uri != null ? uri.m_Args[0] : intent.m_Args[1]);
            }
            object to, subject, text;
            intent.m_Fields.TryGetValue("android.intent.extra.EMAIL", out to);
            intent.m_Fields.TryGetValue("android.intent.extra.SUBJECT", out subject);
            intent.m_Fields.TryGetValue("android.intent.extra.TEXT", out text);
            if (to is string[])
                return "mail to " + string.Join(", ", (string[])to) + ": " + subject;
            return "sent: " + text;
        }
    }
}
