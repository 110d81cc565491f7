// Stand-in for DOTween (DG.Tweening): the shortcuts the game calls, tweened on the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, OutBack }

    public abstract class Tween
    {
        internal object m_Target;
        internal float m_Duration;
        internal float m_Elapsed;
        internal Ease m_Ease = Ease.OutQuad;
        internal bool m_Started;
        internal bool m_Killed;
        internal Action m_Capture;
        internal Action<float> m_Apply;

        internal void Goto(float elapsed)
        {
            if (!m_Started)
            {
                m_Started = true;
                m_Capture();
            }
            m_Elapsed = Math.Min(elapsed, m_Duration);
            m_Apply(Evaluate(m_Duration <= 0 ? 1f : m_Elapsed / m_Duration));
        }

        float Evaluate(float t)
        {
            switch (m_Ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - (float)Math.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 3) / 2;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1 - (float)Math.Pow(1 - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8 * t * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 4) / 2;
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: return 1 - (float)Math.Pow(1 - t, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16 * t * t * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 5) / 2;
                case Ease.OutBack: return 1 + 2.70158f * (float)Math.Pow(t - 1, 3) + 1.70158f * (float)Math.Pow(t - 1, 2);
                default: return 1 - (1 - t) * (1 - t);
            }
        }

        public void Kill(bool complete = false)
        {
            if (m_Killed) return;
            if (complete) Goto(m_Duration);
            m_Killed = true;
        }

    }

    public class Tweener : Tween
    {
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.m_Ease = ease;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored in this stub, so positions keep fractional values; in
        /// DOTween, passing true rounds the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = Vector3.zero;
            return TweenManager.Add(target, duration, () => from = target.localPosition, t => target.localPosition = Vector3.LerpUnclamped(from, endValue, t));
        }

        /// <summary>
        /// Here too snapping is ignored and the y value is never rounded, unlike DOTween, where
        /// true snaps it to whole numbers.
        /// </summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0;
            return TweenManager.Add(target, duration, () => from = target.position.y, t =>
            {
                Vector3 p = target.position;
                target.position = new Vector3(p.x, Mathf.LerpUnclamped(from, endValue, t), p.z);
            });
        }

        public static int DOKill(this Component target, bool complete = false) { return TweenManager.Kill(target, complete); }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0;
            return TweenManager.Add(target, duration, () => from = target.alpha, t => target.alpha = Mathf.LerpUnclamped(from, endValue, t));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float from = 0;
            return TweenManager.Add(target, duration, () => from = target.color.a, t =>
            {
                Color c = target.color;
                c.a = Mathf.LerpUnclamped(from, endValue, t);
                target.color = c;
            });
        }
    }
}

namespace DG.Tweening.Core
{
    // runs every live tween once per frame (called by EngineLoop.Step)
    internal static class TweenManager
    {
        static List<Tween> s_Tweens = new List<Tween>();

        internal static int Count { get { return s_Tweens.Count; } }

        internal static Tweener Add(UnityEngine.Object target, float duration, Action capture, Action<float> apply)
        {
            Tweener t = new Tweener { m_Target = target, m_Duration = duration, m_Capture = capture, m_Apply = apply };
            s_Tweens.Add(t);
            return t;
        }

        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in s_Tweens)
            {
                if (!t.m_Killed && t.m_Target == target)
                {
                    t.Kill(complete);
                    n++;
                }
            }
            s_Tweens.RemoveAll(t => t.m_Killed);
            return n;
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (t.m_Killed) continue;
                if ((t.m_Target as UnityEngine.Object) == null)
                {
                    t.m_Killed = true;
                    continue;
                }
                float elapsed = (t.m_Started ? t.m_Elapsed : 0) + deltaTime;
                t.Goto(elapsed);
                if (t.m_Elapsed >= t.m_Duration) t.m_Killed = true;
            }
            s_Tweens.RemoveAll(t => t.m_Killed);
        }

        internal static void Clear() { s_Tweens.Clear(); }
    }
}
