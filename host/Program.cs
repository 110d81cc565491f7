/*
 * Drives the game headlessly from standard input. Boot builds the first scene and lets it settle.
 * Each input line then goes through Execute, which turns it into simulated taps, swipes, typing,
 * key presses, waits or device answers, and settles again. After boot and after every command,
 * ScreenText prints the active views, their texts and the buttons a finger can reach, plus the
 * sounds, device events and Facebook requests logged since the last print. Views and TopViews fix
 * the on-screen order that FindTappable and ScreenText share, so a printed NAME#1-N range matches
 * the index a tap command takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SYVORIX;
using SYVORIX.UIFrame;

// The start: does what the phone and the Unity player would do. It builds the first scene, runs the frames,
// turns typed commands into touches and keys, and prints the screen after each command.
public class Program
{
    /// <summary>
    /// Every command is followed by at least this much simulated time before Settle checks whether
    /// the game is still busy.
    /// </summary>
    const float SettleSeconds = 1f;
    /// <summary>
    /// Cap, in game time, on the extra frames Settle runs while work or tweens are pending, so a
    /// looping animation cannot stall the run.
    /// </summary>
    const float SettleLimit = 10f;

    public static int Main(string[] args)
    {
        // The data folder comes from the first argument, else GAME_DATA_DIR, else run/data under
        // the working directory; it becomes the persistent data path, so saved progress lives
        // there.
        string dataDir = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_DATA_DIR");
        if (string.IsNullOrEmpty(dataDir))
        {
            dataDir = Path.Combine(Directory.GetCurrentDirectory(), "run", "data");
        }
        Boot(dataDir);
        Console.Write(ScreenText());
        string line;
        // Reads commands until input ends or quit is typed; blank lines and lines starting with #
        // are skipped with no echo and no screen print.
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            if (line == "quit")
            {
                break;
            }
            // A failing command prints its message after "!" and the loop goes on, still printing
            // the screen, so one bad line does not end a scripted run.
            try
            {
                Execute(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
            Console.Write(ScreenText());
        }
        // Sends the quit notice, then steps one more frame after it.
        EngineLoop.ApplicationQuit();
        EngineLoop.Step();
        return 0;
    }

    public static void Boot(string dataDir)
    {
        // CreateDirectory does nothing when the folder already exists, so reruns on the same data
        // folder work.
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;
        Application.temporaryCachePath = Path.Combine(dataDir, "cache");
        Directory.CreateDirectory(Application.temporaryCachePath);

        // The build's choice of settings view (HomeScreen's m_SettingViewType): GAME_SETTINGS_VIEW=Dialog for SettingDialog.
        if (Environment.GetEnvironmentVariable("GAME_SETTINGS_VIEW") == "Dialog")
        {
            // This changes the loaded prefab asset itself, so every HomeScreen instantiated from
            // it later in the run uses the dialog view.
            Resources.Load<GameObject>("Prefabs/Screens/HomeScreen").GetComponent<HomeScreen>().m_SettingViewType = AY_ViewType.Dialog;
        }

        // What the first scene holds.
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(AY_ViewManager));
        // The canvas takes the simulated screen size so views laid out against it match the
        // display.
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("GameApp", typeof(GameApp));
        // The scene's thumbnail maker, with the level grids its editor tool builds.
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Items/LevelThumbnailCreater"))
            .GetComponent<LevelThumbnailCreater>().CreateLevelGrids();
        new GameObject("ScreenshotCapturer", typeof(ScreenshotCapturer));
        // The first screen print happens only after the new scene has settled.
        Settle();
    }

    public static void Execute(string line)
    {
        // Arguments are space-separated words; a missing argument throws inside a case, and Main
        // reports it.
        string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string cmd = parts[0];
        switch (cmd)
        {
            case "tap":
                // tap NAME [N] taps N times (default 1), a tenth of a second apart; the target is
                // looked up again for each tap because a tap may change the screen.
                for (int i = parts.Length > 2 ? int.Parse(parts[2]) : 1; i > 0; i--)
                {
                    PointerInput.Tap(FindTappable(parts[1]));
                    EngineLoop.RunSeconds(0.1f);
                }
                break;
            case "swipe":
                // swipe takes wheel letter indices, e.g. "swipe 2 0 1" drags from button 02
                // through 00 to 01.
                Swipe(parts.Skip(1).Select(int.Parse).ToArray());
                break;
            case "type":
                // The text is everything after the field name in the raw line, so inner spaces
                // survive: "type Field ab cd" gives "ab cd". The name is searched for from after
                // the command word.
                TypeText(parts[1], line.Substring(line.IndexOf(parts[1], cmd.Length) + parts[1].Length).TrimStart());
                break;
            case "back":
                Input.SimulateKeyDown(KeyCode.Escape);
                break;
            case "wait":
                // The invariant culture makes "0.5" parse the same on any locale.
                EngineLoop.RunSeconds(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "alert":
                if (!AndroidDevice.AnswerAlert(parts[1])) throw new Exception("no alert");
                break;
            case "share":
                if (!AndroidDevice.AnswerShare(parts[1] == "ok")) throw new Exception("no share sheet");
                break;
            case "pause":
                EngineLoop.ApplicationPause(true);
                break;
            case "resume":
                EngineLoop.ApplicationPause(false);
                break;
            case "show":
                // show only reprints the screen and skips Settle, so no game time passes.
                return;
            default:
                throw new Exception("unknown command " + cmd);
        }
        // Every other command ends by settling, so the screen printed next shows its outcome.
        Settle();
    }

    /// <summary>
    /// Runs a fixed second first, then single frames while the engine reports busy or any AY_Tween
    /// exists, stopping after SettleLimit more seconds of game time.
    /// </summary>
    static void Settle()
    {
        EngineLoop.RunSeconds(SettleSeconds);
        float until = Time.time + SettleLimit;
        while ((EngineLoop.Busy || UnityEngine.Object.FindObjectOfType<RalbeVex.Public.AY_Tween>() != null) && Time.time < until)
        {
            EngineLoop.Step();
        }
    }

    // The views on the canvas, bottom to top, then the other canvases (the SDK's, with the ad banner).
    static List<Component> Views()
    {
        List<Component> views = new List<Component>();
        Transform canvas = AY_ViewManager.main.transform;
        foreach (Transform child in canvas)
        {
            // Only direct children of the managed canvas count as views. Each active one is
            // followed by its nested dialogs, so a screen's sub-dialogs come right after it.
            AY_View view = child.GetComponent<AY_View>();
            if (view != null && child.gameObject.activeInHierarchy)
            {
                views.Add(view);
                views.AddRange(child.GetComponentsInChildren<AY_DialogView>().Where(d => d != view));
            }
        }
        // Other active root canvases are added as plain transforms; later code tells them apart by
        // their not being AY_View.
        foreach (GameObject root in GameObject.GetRootObjects())
        {
            if (root.transform != canvas && root.activeInHierarchy && root.GetComponent<Canvas>() != null)
            {
                views.Add(root.transform);
            }
        }
        return views;
    }

    // What a finger can reach: the loading HUD covers all, else the top dialog, else the screen (with the dialogs it
    // holds as sub-views, which don't cover its bars); and the other canvases.
    static List<Component> TopViews()
    {
        List<Component> views = Views();
        // Non-view canvases are always reachable.
        List<Component> top = views.Where(v => !(v is AY_View)).ToList();
        // Later children sit higher on the canvas, hence LastOrDefault. A HUD wins over a dialog
        // placed straight on the canvas, which wins over a screen.
        Component front = views.LastOrDefault(v => v is AY_HudView) ?? views.LastOrDefault(v => v is AY_DialogView && v.transform.parent == AY_ViewManager.main.transform)
            ?? views.LastOrDefault(v => v is AY_ScreenView);
        if (front != null)
        {
            top.Insert(0, front);
            // The front view's own nested dialogs go before it, last-nested first, so FindTappable
            // searches them before the view that holds them.
            top.InsertRange(0, front.GetComponentsInChildren<AY_DialogView>().Where(d => d != front).Reverse());
        }
        return top;
    }

    // Buttons (click handlers); with pressable, also what reacts to a press alone (the rate stars), but not text fields.
    static List<Transform> Tappables(Component view, bool pressable = false)
    {
        // For a view, only transforms whose nearest AY_View is that view count, so a nested
        // dialog's buttons are listed once, under that dialog; a plain canvas takes all of its
        // children.
        return view.GetComponentsInChildren<Transform>().Where(t => !(view is AY_View) || t.GetComponentInParent<AY_View>() == view)
            .Where(t => (t.GetComponent<IPointerClickHandler>() != null
                || pressable && t.GetComponent<IPointerDownHandler>() != null && t.GetComponent<InputField>() == null)
                && Interactable(t) && PointerInput.Hittable(t.gameObject)).ToList();
    }

    // NAME, or NAME#K: the K-th of the buttons so named (rows of a list)
    static GameObject FindTappable(string name)
    {
        // "btn_Row#3" takes the third matching button in hierarchy order; without "#" it takes the
        // first. Views are tried front to back, so a lower view's button of the same name is
        // reached only when no higher view has one.
        string[] p = name.Split('#');
        foreach (Component view in TopViews())
        {
            Transform t = Tappables(view, true).Where(x => x.name == p[0]).Skip(p.Length > 1 ? int.Parse(p[1]) - 1 : 0).FirstOrDefault();
            if (t != null) return t.gameObject;
        }
        throw new Exception("nothing to tap named " + name);
    }

    /// <summary>
    /// A disabled Selectable blocks the tap, as does any CanvasGroup up the parent chain that is
    /// not interactable or does not block raycasts. The walk stops after a group that ignores its
    /// parents' groups.
    /// </summary>
    static bool Interactable(Transform t)
    {
        Selectable s = t.GetComponent<Selectable>();
        if (s != null && !s.interactable) return false;
        for (Transform p = t; p != null; p = p.parent)
        {
            CanvasGroup g = p.GetComponent<CanvasGroup>();
            if (g != null && (!g.interactable || !g.blocksRaycasts)) return false;
            if (g != null && g.ignoreParentGroups) break;
        }
        return true;
    }

    /// <summary>
    /// Presses on the first letter's click area, enters each later letter's hover area one frame
    /// apart, then releases on the first letter's click area.
    /// </summary>
    static void Swipe(int[] indices)
    {
        // Throws when no board is loaded; First throws when an index has no button named "0" plus
        // that index.
        CoreController core = UnityEngine.Object.FindObjectOfType<CoreController>();
        if (core == null) throw new Exception("no board");
        CharButton[] buttons = indices.Select(i => core.GetComponentsInChildren<CharButton>()
            .First(b => b.name == "0" + i)).ToArray();
        PointerInput.Down(buttons[0].ClickArea.gameObject);
        EngineLoop.Step();
        for (int i = 1; i < buttons.Length; i++)
        {
            PointerInput.Enter(buttons[i].HoverArea.gameObject);
            EngineLoop.Step();
        }
        PointerInput.Up(buttons[0].ClickArea.gameObject);
    }

    /// <summary>
    /// Views are searched bottom to top. A matching InputField gets its text and an end-edit event,
    /// as a finished edit would. A SimpleInput takes the text only while focused, and setting it
    /// fires the field's own change callback.
    /// </summary>
    static void TypeText(string name, string text)
    {
        foreach (Component view in Views())
        {
            foreach (InputField field in view.GetComponentsInChildren<InputField>())
            {
                if (field.name == name)
                {
                    field.text = text;
                    field.onEndEdit.Invoke(text);
                    return;
                }
            }
            SimpleInput input = view.GetComponentsInChildren<SimpleInput>().FirstOrDefault(i => i.name == name && i.isFocused);
            if (input != null) { input.text = text; return; }
        }
        throw new Exception("no input named " + name);
    }

    public static string ScreenText()
    {
        StringBuilder sb = new StringBuilder();
        // Computed once; a view's buttons are listed only when it is in this list, and every other
        // view shows only its texts.
        List<Component> top = TopViews();
        foreach (Component view in Views())
        {
            // Texts inside nested dialogs are left to those dialogs' own entries. Newlines are
            // escaped so each view keeps to its own lines.
            List<string> texts = view.GetComponentsInChildren<Text>()
                .Where(t => !string.IsNullOrEmpty(t.text) && (!(view is AY_View) || t.GetComponentInParent<AY_View>() == view)).Select(t => t.name + "=\"" + t.text.Replace("\n", "\\n") + "\"").ToList();
            // Repeated names collapse to the range that tap NAME#K accepts, e.g. three btn_Level
            // rows print "btn_Level#1-3".
            List<string> buttons = top.Contains(view) ? Tappables(view, true).GroupBy(t => t.name).Select(g => g.Count() > 1 ? g.Key + "#1-" + g.Count() : g.Key).ToList() : new List<string>();
            // A view always gets a header, even when empty; another canvas gets one only when it
            // shows something.
            if (!(view is AY_View) && texts.Count + buttons.Count == 0) continue;
            sb.AppendLine("[" + view.GetType().Name + " " + view.name + "]");
            if (texts.Count > 0) sb.AppendLine("  texts: " + string.Join("  ", texts));
            if (buttons.Count > 0) sb.AppendLine("  buttons: " + string.Join(" ", buttons));
        }
        if (AudioSource.Played.Count > 0) sb.AppendLine("sounds: " + string.Join(" ", AudioSource.Played));
        // Sounds, device events and sent Facebook requests are cleared after printing, so each
        // print shows only what is new. The pending alert, share sheet and notifications are not
        // cleared here, so they print again each time.
        AudioSource.Played.Clear();
        if (AndroidDevice.PendingAlert != null) sb.AppendLine("alert: " + AndroidDevice.PendingAlert);
        if (AndroidDevice.PendingShare != null) sb.AppendLine("share sheet: " + AndroidDevice.PendingShare);
        foreach (string n in AndroidDevice.Notifications) sb.AppendLine("notification: " + n);
        foreach (string e in AndroidDevice.Events) sb.AppendLine("device: " + e);
        AndroidDevice.Events.Clear();
        foreach (Facebook.Unity.FBAppRequest r in Facebook.Unity.FB.SentRequests) sb.AppendLine("facebook: sent \"" + r.Title + "\" to " + string.Join(" ", r.To));
        Facebook.Unity.FB.SentRequests.Clear();
        return sb.ToString();
    }
}
