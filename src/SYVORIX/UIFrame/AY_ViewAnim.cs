using System;
using RalbeVex.Public;
using UnityEngine;
using UnityEngine.Events;

namespace SYVORIX.UIFrame
{
    // Plays a named animation on the IAY_AnimClip parts of its object, then reports it done.
    public class AY_ViewAnim : MonoBehaviour
    {
        public class AnimEvent : UnityEvent<object>
        {
        }

        [NonSerialized]
        public AnimEvent onComplete = new AnimEvent();

        public void Play(string animName)
        {
            AY_TransitionEffect.TransitWithViewAnim(null, gameObject, true, AY_Tween.Hash("enteranim", animName),
                (object data) => onComplete.Invoke(animName));
        }
    }
}
