/*
 * Animates a GameObject's position, scale, UI color or alpha, or a bare value, over time along an
 * easing curve. Each static entry point goes through Launch. Launch removes tweens of the same
 * kind already on the target, adds a fresh AY_Tween there and copies the arguments with
 * lower-cased keys. Update waits out the delay and fixes the start and end as float arrays, from
 * GetCurrent and GetGiven or from the from/to arguments of a value tween. Each frame it blends
 * them through Ease and writes the result with Apply; on the last frame it raises oncomplete and
 * destroys the component. The From variants fix both ends inside Launch and show the start at
 * once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace RalbeVex.Public
{
    // iTween-style tweener: each call adds an AY_Tween to the target, which runs on the frame loop and removes itself.
    public class AY_Tween : MonoBehaviour
    {
        /// <summary>
        /// Enum.Parse matches these names exactly when easetype is given as a string, so the casing
        /// must match; every curve maps 0 to 0 and 1 to 1.
        /// </summary>
        public enum EaseType
        {
            linear,
            easeInSine,
            easeOutSine,
            easeInCirc,
            easeOutCirc,
            easeInBack,
            easeOutBack
        }

        /// <summary>
        /// Selects which property GetCurrent reads, GetGiven fills and Apply writes; Launch also
        /// uses it to find the tweens to replace.
        /// </summary>
        private enum TweenKind
        {
            Move,
            Scale,
            Value,
            Color,
            Fade
        }

        private TweenKind m_Kind;
        /// <summary>
        /// Copy of the caller's arguments with lower-cased keys, read again in Update, Callback and
        /// Apply, so keys such as onupdate are looked up in lower case.
        /// </summary>
        private Hashtable m_Args;
        /// <summary>
        /// Duration in seconds, 1 when not given; zero or less makes the tween finish on its first
        /// running frame.
        /// </summary>
        private float m_Time;
        /// <summary>
        /// Seconds still to wait before starting, counted down in Update.
        /// </summary>
        private float m_Delay;
        private float m_Elapsed;
        private EaseType m_EaseType;
        /// <summary>
        /// False until both ends are fixed; From tweens set it in Launch, the others in Update
        /// after the delay.
        /// </summary>
        private bool m_Running;
        private bool m_IsLocal;
        /// <summary>
        /// Start and end of the blend, one float per component: 3 for a position, 4 for a color, 1
        /// for an alpha or a number.
        /// </summary>
        private float[] m_From;
        private float[] m_To;
        /// <summary>
        /// Type of a value tween's from argument, so FromFloats can rebuild the same kind of value
        /// for the callbacks.
        /// </summary>
        private Type m_ValueType;

        /// <summary>
        /// Pairs the arguments as key, value, key, value; an odd last argument is dropped and a
        /// repeated key keeps its last value, so Hash("time", 0.5f, "x", 3) gives two entries.
        /// </summary>
        public static Hashtable Hash(params object[] args)
        {
            Hashtable hash = new Hashtable(args.Length / 2);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                hash[args[i]] = args[i + 1];
            }
            return hash;
        }

        public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, TweenKind.Move, false); }
        public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, TweenKind.Move, true); }
        public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, TweenKind.Scale, false); }
        public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, TweenKind.Scale, true); }
        public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, TweenKind.Value, false); }
        public static void ColorFrom(GameObject target, Hashtable args) { Launch(target, args, TweenKind.Color, true); }
        public static void UGUIFadeTo(GameObject target, Hashtable args) { Launch(target, args, TweenKind.Fade, false); }
        public static void UGUIFadeFrom(GameObject target, Hashtable args) { Launch(target, args, TweenKind.Fade, true); }

        private static void Launch(GameObject target, Hashtable args, TweenKind kind, bool from)
        {
            // like iTween: a new tween of the same kind replaces the running ones
            foreach (AY_Tween other in target.GetComponents<AY_Tween>())
            {
                if (other.m_Kind == kind)
                {
                    // Destroy takes effect only at the end of the frame, so disabling keeps the
                    // old tween from writing over the new one in the meantime.
                    other.enabled = false;
                    Destroy(other);
                }
            }

            Hashtable a = new Hashtable();
            foreach (DictionaryEntry e in args)
            {
                // Lower-casing lets callers write Time or time alike; the values are kept as
                // given.
                a[e.Key.ToString().ToLower()] = e.Value;
            }

            AY_Tween tween = target.AddComponent<AY_Tween>();
            tween.m_Kind = kind;
            tween.m_Args = a;
            // Convert.ToSingle accepts int, double or float values for time and delay.
            tween.m_Time = a.Contains("time") ? Convert.ToSingle(a["time"]) : 1f;
            tween.m_Delay = a.Contains("delay") ? Convert.ToSingle(a["delay"]) : 0f;
            // A missing easetype gives easeOutSine; an unknown name makes Enum.Parse throw.
            tween.m_EaseType = a.Contains("easetype") ? (EaseType)Enum.Parse(typeof(EaseType), a["easetype"].ToString()) : EaseType.easeOutSine;
            // islocal must be a boxed bool; when true, Move reads and writes localPosition instead
            // of position.
            tween.m_IsLocal = a.Contains("islocal") && (bool)a["islocal"];

            if (from)
            {
                // the given values are the start, the current state is the end; the start shows at once
                tween.m_To = tween.GetCurrent();
                // GetGiven works on a clone of m_To, so the current state survives intact as the
                // end.
                tween.m_From = tween.GetGiven(tween.m_To);
                tween.Apply(tween.m_From);
                // Marked running here so that Update does not read the start again after the
                // delay, when the object already shows the given values.
                tween.m_Running = true;
            }
        }

        void Update()
        {
            // The frame in which the delay runs out still returns, and any overshoot below zero is
            // not added to the elapsed time.
            if (m_Delay > 0f)
            {
                m_Delay -= Time.deltaTime;
                return;
            }
            // For To tweens the start is read only now, so changes made to the object during the
            // delay become the starting point.
            if (!m_Running)
            {
                if (m_Kind == TweenKind.Value)
                {
                    // Both ends come from the arguments and are blended index by index over the
                    // length of from.
                    m_From = ToFloats(m_Args["from"]);
                    m_To = ToFloats(m_Args["to"]);
                    m_ValueType = m_Args["from"].GetType();
                }
                else
                {
                    m_From = GetCurrent();
                    m_To = GetGiven(m_From);
                }
                m_Running = true;
            }

            m_Elapsed += Time.deltaTime;
            // Progress is clamped to 0..1. Example: time 0.5 with 0.25 s elapsed gives t = 0.5,
            // and easeOutSine gives k = sin(π/4) ≈ 0.707, so a move on x from 0 to 10 sits at
            // about 7.07.
            float t = m_Time > 0f ? Mathf.Clamp01(m_Elapsed / m_Time) : 1f;
            float k = Ease(m_EaseType, t);
            float[] v = new float[m_From.Length];
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = m_From[i] + (m_To[i] - m_From[i]) * k;
            }
            Apply(v);

            // Since t is clamped, the final frame applies k = 1, the end values, before
            // completing.
            if (t >= 1f)
            {
                // Disabled first so it takes no further Update before the deferred Destroy, and so
                // that checks on enabled, such as WaitForEffect, already see it as finished.
                enabled = false;
                // A Hashtable returns null for a missing key, so the parameter is sent only when
                // the key exists, even if its value is null.
                Callback("oncomplete", "oncompletetarget", m_Args["oncompleteparams"], m_Args.Contains("oncompleteparams"));
                Destroy(this);
            }
        }

        /// <summary>
        /// Sends the named method as a message to the given target or else to the tweened object
        /// itself. Nothing happens when the method key is absent or the target is null, and
        /// DontRequireReceiver lets a missing method pass silently.
        /// </summary>
        private void Callback(string method, string targetKey, object param, bool hasParam)
        {
            if (!m_Args.Contains(method))
            {
                return;
            }
            GameObject target = m_Args.Contains(targetKey) ? (GameObject)m_Args[targetKey] : gameObject;
            if (target == null)
            {
                return;
            }
            if (hasParam)
            {
                target.SendMessage((string)m_Args[method], param, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                target.SendMessage((string)m_Args[method], SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Reads the tweened property as floats. Color falls back to white and Fade to alpha 1 when
        /// there is no Graphic, and Fade prefers a CanvasGroup's alpha to the Graphic's.
        /// </summary>
        private float[] GetCurrent()
        {
            switch (m_Kind)
            {
                case TweenKind.Move:
                    return ToFloats(m_IsLocal ? transform.localPosition : transform.position);
                case TweenKind.Scale:
                    return ToFloats(transform.localScale);
                case TweenKind.Color:
                    Graphic g = GetComponent<Graphic>();
                    return ToFloats(g != null ? g.color : Color.white);
                case TweenKind.Fade:
                    CanvasGroup cg = GetComponent<CanvasGroup>();
                    Graphic graphic = GetComponent<Graphic>();
                    return new float[] { cg != null ? cg.alpha : (graphic != null ? graphic.color.a : 1f) };
                default:
                    return ToFloats(m_Args["from"]);
            }
        }

        // the end state the arguments describe, starting from the current state
        private float[] GetGiven(float[] current)
        {
            // Components not named in the arguments keep their current value in the copy.
            float[] v = (float[])current.Clone();
            string whole = m_Kind == TweenKind.Move ? "position" : m_Kind == TweenKind.Scale ? "scale" : m_Kind == TweenKind.Color ? "color" : null;
            // A whole position, scale or color argument takes precedence over single components.
            if (whole != null && m_Args.Contains(whole))
            {
                return ToFloats(m_Args[whole]);
            }
            if (m_Kind == TweenKind.Fade)
            {
                // A fade without an alpha argument goes to 0.
                v[0] = m_Args.Contains("alpha") ? Convert.ToSingle(m_Args["alpha"]) : 0f;
                return v;
            }
            // Example: current (1, 2, 3) with x = 5 gives (5, 2, 3); for a color, a = 0 alone
            // keeps r, g and b.
            string[] keys = m_Kind == TweenKind.Color ? new string[] { "r", "g", "b", "a" } : new string[] { "x", "y", "z" };
            for (int i = 0; i < keys.Length && i < v.Length; i++)
            {
                if (m_Args.Contains(keys[i]))
                {
                    v[i] = Convert.ToSingle(m_Args[keys[i]]);
                }
            }
            return v;
        }

        /// <summary>
        /// Writes one blended value to the object; for value tweens it only reports the value.
        /// </summary>
        private void Apply(float[] v)
        {
            switch (m_Kind)
            {
                case TweenKind.Move:
                    if (m_IsLocal)
                    {
                        transform.localPosition = new Vector3(v[0], v[1], v[2]);
                    }
                    else
                    {
                        transform.position = new Vector3(v[0], v[1], v[2]);
                    }
                    break;
                case TweenKind.Scale:
                    transform.localScale = new Vector3(v[0], v[1], v[2]);
                    break;
                case TweenKind.Color:
                    // Every Graphic under the object, inactive ones included, gets the same color.
                    foreach (Graphic g in GetComponentsInChildren<Graphic>(true))
                    {
                        g.color = new Color(v[0], v[1], v[2], v[3]);
                    }
                    break;
                case TweenKind.Fade:
                    // A CanvasGroup on the object itself takes the alpha for its whole subtree;
                    // otherwise each child Graphic gets the alpha while keeping its own r, g and
                    // b.
                    CanvasGroup cg = GetComponent<CanvasGroup>();
                    if (cg != null)
                    {
                        cg.alpha = v[0];
                        break;
                    }
                    foreach (Graphic g in GetComponentsInChildren<Graphic>(true))
                    {
                        Color c = g.color;
                        c.a = v[0];
                        g.color = c;
                    }
                    break;
                default:
                    // The value goes to the onupdate message and to a valuecallback of type
                    // Action<object>; the as cast skips an entry of any other delegate type.
                    object value = FromFloats(v, m_ValueType);
                    if (m_Args.Contains("onupdate"))
                    {
                        GameObject target = m_Args.Contains("onupdatetarget") ? (GameObject)m_Args["onupdatetarget"] : gameObject;
                        target.SendMessage((string)m_Args["onupdate"], value, SendMessageOptions.DontRequireReceiver);
                    }
                    Action<object> callback = m_Args["valuecallback"] as Action<object>;
                    if (callback != null)
                    {
                        callback(value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Vector3 gives 3 floats, Vector2 gives 2 and Color gives 4; anything else goes through
        /// Convert.ToSingle, which throws for types it cannot convert.
        /// </summary>
        private static float[] ToFloats(object o)
        {
            if (o is Vector3)
            {
                Vector3 v = (Vector3)o;
                return new float[] { v.x, v.y, v.z };
            }
            if (o is Vector2)
            {
                Vector2 v = (Vector2)o;
                return new float[] { v.x, v.y };
            }
            if (o is Color)
            {
                Color c = (Color)o;
                return new float[] { c.r, c.g, c.b, c.a };
            }
            return new float[] { Convert.ToSingle(o) };
        }

        /// <summary>
        /// Inverse of ToFloats by type; numbers come back as a boxed float even when the from
        /// argument was an int.
        /// </summary>
        private static object FromFloats(float[] v, Type type)
        {
            if (type == typeof(Vector3))
            {
                return new Vector3(v[0], v[1], v[2]);
            }
            if (type == typeof(Vector2))
            {
                return new Vector2(v[0], v[1]);
            }
            if (type == typeof(Color))
            {
                return new Color(v[0], v[1], v[2], v[3]);
            }
            return v[0];
        }

        /// <summary>
        /// Maps progress t in 0..1 to a blend factor.
        /// </summary>
        private static float Ease(EaseType type, float t)
        {
            const float s = 1.70158f;
            switch (type)
            {
                case EaseType.easeInSine:
                    return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case EaseType.easeOutSine:
                    return Mathf.Sin(t * Mathf.PI / 2f);
                case EaseType.easeInCirc:
                    return 1f - Mathf.Sqrt(1f - t * t);
                case EaseType.easeOutCirc:
                    return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                // Back curves overshoot: easeInBack at t = 0.5 gives 0.25 × (2.70158 × 0.5 −
                // 1.70158) ≈ −0.088, and easeOutBack at t = 0.5 gives about 1.088.
                case EaseType.easeInBack:
                    return t * t * ((s + 1f) * t - s);
                case EaseType.easeOutBack:
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                default:
                    return t;
            }
        }
    }
}
