/*
 * UnityEvent subclass whose listeners receive one object argument.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYVORIX.UIFrame
{
    public class OnEffectEvent : UnityEngine.Events.UnityEvent<object>
    {
    }
}
