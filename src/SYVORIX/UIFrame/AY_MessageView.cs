/*
 * Defines the toast base, which writes the message into a Text and reports completion after a
 * fixed time.
 */
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYVORIX.UIFrame
{
    // Base of the toast messages opened by AY_ViewManager.ShowMessage; the manager closes one on its onAnimComplete.
    public class AY_MessageView : AY_UIView, IAY_MessageView
    {
        public class AnimCompleteEvent : UnityEvent<string>
        {
        }

        [NonSerialized]
        public AnimCompleteEvent onAnimComplete = new AnimCompleteEvent();

        private const float SHOW_TIME = 2f;

        public virtual void Show(string msg, string title = null, object args = null)
        {
            // Only the first Text found, inactive ones included, receives msg.
            Text[] texts = GetComponentsInChildren<Text>(true);
            if (texts.Length > 0)
            {
                texts[0].text = msg;
            }
            // Two seconds after Show, onAnimComplete is raised with the view's name.
            WaitForSecondsDo(SHOW_TIME, () => onAnimComplete.Invoke(viewName));
        }
    }
}
