/*
 * Plays the visual part of a view change and then calls back. Transit maps an effect name to
 * AY_Tween fades or slides on the entering and leaving objects. TransitWithViewAnim starts named
 * clips on one side only. Both hand the waiting to WaitForEffect, a coroutine run on the view
 * manager or, without one, on a component of the view, and onComplete gets null when it ends.
 */
using System;
using System.Collections;
using RalbeVex.Public;
using UnityEngine;

namespace SYVORIX.UIFrame
{
    // Plays a view change described by an effect Hashtable: "effect" (AY_EffectType) over "time" seconds,
    // or the IAY_AnimClip animations named by "enteranim" / "exitanim".
    public static class AY_TransitionEffect
    {
        /// <summary>
        /// Used when effectArgs has no time.
        /// </summary>
        private const float DEFAULT_TIME = 0.3f;

        public static void Transit(GameObject from, GameObject to, int flags, Hashtable effectArgs, Action<object> onComplete)
        {
            object effectValue = effectArgs["effect"];
            // A missing effect means none; an unknown name makes Enum.Parse throw.
            AY_EffectType effect = effectValue == null ? AY_EffectType.None : (AY_EffectType)Enum.Parse(typeof(AY_EffectType), effectValue.ToString());
            float time = effectArgs.ContainsKey("time") ? Convert.ToSingle(effectArgs["time"]) : DEFAULT_TIME;
            // With no effect or no positive time the callback runs at once, inside this call.
            if (effect == AY_EffectType.None || time <= 0f)
            {
                onComplete(null);
                return;
            }

            // flags is a bit set: 3 plays both sides, 1 only the entering view and 2 only the
            // leaving one.
            if ((flags & (int)AY_EffectFlags.Start) != 0 && to != null)
            {
                Play(to, effect, time, true);
            }
            if ((flags & (int)AY_EffectFlags.End) != 0 && from != null)
            {
                Play(from, effect, time, false);
            }
            // The target passed is null, so the wait lasts just the effect time, the same as the
            // tweens' duration.
            Host(to != null ? to : from).StartCoroutine(WaitForEffect(null, time, onComplete));
        }

        public static void TransitWithViewAnim(GameObject from, GameObject to, bool isEnter, Hashtable effectArgs, Action<object> onComplete)
        {
            GameObject target = isEnter ? to : from;
            // Only one side plays, and every IAY_AnimClip under it receives the same name.
            object anim = effectArgs[isEnter ? "enteranim" : "exitanim"];
            if (target != null && anim != null)
            {
                foreach (MonoBehaviour mb in target.GetComponentsInChildren<MonoBehaviour>())
                {
                    IAY_AnimClip clip = mb as IAY_AnimClip;
                    if (clip != null)
                    {
                        clip.Play(anim.ToString());
                    }
                }
            }
            // The time here defaults to 0, so the wait rests mainly on the running-tween check.
            float time = effectArgs.ContainsKey("time") ? Convert.ToSingle(effectArgs["time"]) : 0f;
            Host(target != null ? target : (isEnter ? from : to)).StartCoroutine(WaitForEffect(target, time, onComplete));
        }

        private static void Play(GameObject go, AY_EffectType effect, float time, bool enter)
        {
            // Fades and slides share the time and easing; islocal makes slides use localPosition.
            Hashtable args = AY_Tween.Hash("time", time, "islocal", true, "easetype", AY_Tween.EaseType.easeOutSine);
            if (effect == AY_EffectType.Fade)
            {
                // An entering view fades up from 0 to its current alpha, and a leaving view fades
                // down to 0.
                args["alpha"] = 0f;
                if (enter)
                {
                    AY_Tween.UGUIFadeFrom(go, args);
                }
                else
                {
                    AY_Tween.UGUIFadeTo(go, args);
                }
                return;
            }

            // Any effect other than Fade, SlideLeft, SlideRight and SlideUp moves downwards.
            Vector2 dir = effect == AY_EffectType.SlideLeft ? new Vector2(-1f, 0f) : effect == AY_EffectType.SlideRight ? new Vector2(1f, 0f)
                : effect == AY_EffectType.SlideUp ? new Vector2(0f, 1f) : new Vector2(0f, -1f);
            RectTransform parent = go.transform.parent as RectTransform;
            // The offset is one parent width or height; without a RectTransform parent it is zero
            // and nothing moves.
            Vector2 size = parent != null ? parent.rect.size : Vector2.zero;
            Vector3 pos = go.transform.localPosition;
            // the entering view comes from the side opposite to the direction; the leaving view goes towards it
            float sign = enter ? -1f : 1f;
            // Example: SlideLeft, a parent 800 wide and a view at x 0; the entering view starts at
            // x 800 and moves to 0, and the leaving view moves from 0 to −800.
            args["x"] = pos.x + sign * dir.x * size.x;
            args["y"] = pos.y + sign * dir.y * size.y;
            if (enter)
            {
                AY_Tween.MoveFrom(go, args);
            }
            else
            {
                AY_Tween.MoveTo(go, args);
            }
        }

        private static MonoBehaviour Host(GameObject go)
        {
            if (AY_ViewManager.main != null)
            {
                return AY_ViewManager.main;
            }
            // Without a manager, the coroutine runs on the first MonoBehaviour of the view object.
            return go.GetComponent<MonoBehaviour>();
        }

        // waits the effect time, then (for view animations) until the AY_Tweens the clips started on the target are done
        internal static IEnumerator WaitForEffect(GameObject target, float time, Action<object> onComplete)
        {
            if (time > 0f)
            {
                yield return new WaitForSeconds(time);
            }
            // One extra frame passes before the check, so tweens started by the clips in this
            // frame are already in place.
            yield return null;
            // Disabled tweens count as done, since a finishing AY_Tween disables itself before its
            // deferred Destroy.
            while (target != null && Array.Exists(target.GetComponentsInChildren<AY_Tween>(), t => t.enabled))
            {
                yield return null;
            }
            onComplete(null);
        }
    }
}
