// Stand-in for Unity's player loop: EngineLoop (frames, lifecycle calls, coroutines, destruction), Time and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 1f / 60f;

        /// <summary>
        /// Time here is the frame count over 60, so it moves only when EngineLoop.Step runs. Unlike
        /// Unity, there is no timeScale, and time, deltaTime and unscaledDeltaTime never differ:
        /// after 90 frames, time is 1.5 and deltaTime stays 1/60.
        /// </summary>
        public static float time { get { return (float)(frameCount / 60.0); } }
        public static float deltaTime { get { return Step; } }
        public static float unscaledDeltaTime { get { return Step; } }
        /// <summary>
        /// Unity reads the wall clock here, but this equals the simulated time, so
        /// WaitForSecondsRealtime also waits in frames: WaitForSecondsRealtime(0.5f) made at frame
        /// 0 lets go once 30 frames have run.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This always reports done, so a coroutine that yields it goes on at once; in Unity an
        /// operation such as a scene load can still be running.
        /// </summary>
        public bool isDone { get { return true; } }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until;

        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }

        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_Until - 1e-5f; } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_ResumeAt;
        internal int m_YieldFrame;
        internal bool m_Done;
    }

    // The frame loop. Each Step is one frame of 1/60 s of simulated time.
    public static class EngineLoop
    {
        internal static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static List<Object> s_PendingDestroy = new List<Object>();
        static Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        public static bool Busy { get { return WWW.s_InFlight > 0 || DG.Tweening.Core.TweenManager.Count > 0 || UITweener.Running; } }

        /// <summary>
        /// One frame here runs Start, Update, LateUpdate, tweens and coroutines only. Unity's
        /// FixedUpdate and rendering steps have no counterpart, so a FixedUpdate method is never
        /// called.
        /// </summary>
        public static void Step()
        {
            WWW.WaitForRequests(10000);
            Time.frameCount++;
            Input.BeginFrame();
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_OnEnableCalled || mb.m_Started) continue;
                mb.m_Started = true;
                IEnumerator routine = SendLifecycle(mb, "Start") as IEnumerator;
                if (routine != null && mb.m_GameObject.IsLive) StartCoroutine(mb, routine);
            }
            RunBehaviours("Update");
            RunCoroutines(false);
            DG.Tweening.Core.TweenManager.Update(Time.deltaTime);
            RunBehaviours("LateUpdate");
            RunCoroutines(true);
            while (s_PendingDestroy.Count > 0)
            {
                Object o = s_PendingDestroy[0];
                s_PendingDestroy.RemoveAt(0);
                DoDestroy(o);
            }
            Input.EndFrame();
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        public static void RunSeconds(float seconds) { RunFrames(Mathf.CeilToInt(seconds / Time.Step - 1e-3f)); }

        // OnApplicationFocus/OnApplicationPause as a phone sends them when the app goes to the background and back
        public static void ApplicationPause(bool paused)
        {
            if (paused) SendToAll("OnApplicationFocus", false);
            SendToAll("OnApplicationPause", paused);
            if (!paused) SendToAll("OnApplicationFocus", true);
        }

        public static void ApplicationQuit() { SendToAll("OnApplicationQuit", null); }

        // Like loading a new scene: every root goes except those kept with DontDestroyOnLoad.
        public static void ResetWorld()
        {
            List<GameObject> kept = SceneRoots.s_Roots.FindAll(r => SceneRoots.s_Kept.Contains(r) && !r.m_Dying);
            foreach (GameObject root in SceneRoots.s_Roots.ToArray()) if (!kept.Contains(root)) DoDestroy(root);
            SceneRoots.s_Roots = kept;
            s_Behaviours.RemoveAll(mb => !kept.Contains(mb.transform.root.gameObject));
            s_Coroutines.RemoveAll(c => !kept.Contains(c.m_Owner.transform.root.gameObject));
            s_PendingDestroy.Clear();
            DG.Tweening.Core.TweenManager.Clear();
            UITweener.s_Live.Clear();
            Resources.s_Cache.Clear();
            Input.Reset();
            EventSystems.PointerInput.s_Pressed = null;
        }

        static void RunBehaviours(string method)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_OnEnableCalled && mb.m_Started) SendLifecycle(mb, method);
            }
        }

        static void SendToAll(string method, object arg)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_OnEnableCalled) continue;
                MethodInfo m = FindMethod(mb.GetType(), method);
                if (m != null) Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
        }

        #region lifecycle

        // most derived declaration of a message method (public or not), like Unity
        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo m;
            if (s_Methods.TryGetValue((type, name), out m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethod) { m = mi; break; }
                }
            }
            s_Methods[(type, name)] = m;
            return m;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                if (args == null && m.GetParameters().Length == 1) args = new object[] { null };
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static object SendLifecycle(object target, string method)
        {
            MethodInfo m = FindMethod(target.GetType(), method);
            return m != null && m.GetParameters().Length == 0 ? Invoke(target, m, null) : null;
        }

        internal static void SendToObject(GameObject go, string method)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) SendLifecycle(mb, method);
            }
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                SendLifecycle(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.m_GameObject.IsLive)
            {
                mb.m_OnEnableCalled = true;
                s_Behaviours.Add(mb);
                SendLifecycle(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            s_Behaviours.Remove(mb);
            SendLifecycle(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_GameObject.IsLive) return;
            if (mb.m_Enabled) AwakeAndEnable(mb);
            else Disable(mb);
        }

        // called after anything that may change whether go's subtree is live (active in the scene)
        internal static void LiveChanged(GameObject go, bool wasLive)
        {
            bool live = go.IsLive;
            if (live && !wasLive) Activate(go.m_Transform);
            else if (!live && wasLive) Deactivate(go.m_Transform);
        }

        static void Activate(Transform t)
        {
            GameObject go = t.m_GameObject;
            if (!go.IsLive) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && go.IsLive) AwakeAndEnable(mb);
            }
            foreach (Transform child in t.m_Children.ToArray()) Activate(child);
        }

        static void Deactivate(Transform t)
        {
            GameObject go = t.m_GameObject;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                StopCoroutines(mb);
                Disable(mb);
            }
            foreach (Transform child in t.m_Children.ToArray()) Deactivate(child);
        }

        internal static void DoDestroy(Object obj)
        {
            if (Object.IsNull(obj)) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.m_Dying) return;
                if (go.IsLive) Deactivate(go.m_Transform);
                DestroyTree(go.m_Transform);
                Transform p = go.m_Transform.m_Parent;
                if (p != null) p.m_Children.Remove(go.m_Transform);
                else SceneRoots.s_Roots.Remove(go);
                return;
            }
            Component comp = obj as Component;
            if (comp is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (comp is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                Disable(mb);
                if (mb.m_Awoken) SendLifecycle(mb, "OnDestroy");
            }
            if (comp != null) comp.m_GameObject.m_Components.Remove(comp);
            obj.m_Destroyed = true;
        }

        static void DestroyTree(Transform t)
        {
            GameObject go = t.m_GameObject;
            go.m_Dying = true;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    if (mb.m_Awoken) SendLifecycle(mb, "OnDestroy");
                }
            }
            foreach (Transform child in t.m_Children.ToArray()) DestroyTree(child);
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
        }

        #endregion

        #region coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in s_Coroutines)
            {
                if (c.m_Owner == (object)mb) c.m_Done = true;
            }
        }

        // runs the coroutine until it yields something to wait for, or ends
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count > 0) continue;
                    co.m_Done = true;
                    foreach (Coroutine waiting in s_Coroutines.ToArray())
                    {
                        if (!waiting.m_Done && waiting.m_Wait == co) Advance(waiting);
                    }
                    return;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = y;
                co.m_YieldFrame = Time.frameCount;
                WaitForSeconds w = y as WaitForSeconds;
                if (w != null) co.m_ResumeAt = Time.time + w.m_Seconds;
                Coroutine other = y as Coroutine;
                if (other != null && other.m_Done) continue;
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                bool eof = co.m_Wait is WaitForEndOfFrame;
                if (eof != endOfFrame || (!eof && co.m_YieldFrame >= Time.frameCount)) continue;
                // WaitForSeconds is measured on the frame-based time with no scaling. Yielding
                // WaitForSeconds(0.1f) at frame 60 (time 1.0) sets m_ResumeAt to 1.1, and the
                // routine resumes in the first frame whose time reaches that, frame 66.
                if (co.m_Wait is WaitForSeconds && Time.time < co.m_ResumeAt - 1e-5f) continue;
                Coroutine other = co.m_Wait as Coroutine;
                if (other != null && !other.m_Done) continue;
                Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        #endregion
    }
}
