/*
 * Defines the dialog base, which binds close and back buttons and runs a cancellable two-step
 * close around the view manager.
 */
using System;
using RalbeVex.Public;
using UnityEngine.Events;

namespace SYVORIX.UIFrame
{
    // Base of the dialogs. Closing: NormalClose raises onBeginClose(closeDetail); unless a listener calls CancelClose
    // (and closes the view itself), the manager then closes the dialog; onClose(closeDetail) fires when it has left.
    public class AY_DialogView : AY_UIView
    {
        public class CloseEvent : UnityEvent<int>
        {
        }

        [NonSerialized]
        public CloseEvent onBeginClose = new CloseEvent();

        [NonSerialized]
        public CloseEvent onClose = new CloseEvent();

        /// <summary>
        /// Passed unchanged to both onBeginClose and onClose.
        /// </summary>
        public int closeDetail;

        /// <summary>
        /// Set by NormalClose and not cleared in this class, so later close requests are ignored
        /// unless something resets the closing property.
        /// </summary>
        protected bool _closing;
        /// <summary>
        /// Reset before onBeginClose so that only a CancelClose made during the current request
        /// counts.
        /// </summary>
        private bool m_CloseCancelled;

        public bool closing
        {
            get { return _closing; }
            set { _closing = value; }
        }

        public void CancelClose()
        {
            m_CloseCancelled = true;
        }

        /// <summary>
        /// The close and back handlers are added only when the names are still free, so a subclass
        /// that binds them first keeps its own handlers.
        /// </summary>
        protected override void InitButton()
        {
            if (!BtnActions.ContainsKey("btn_CloseDialog"))
            {
                BtnActions.Add("btn_CloseDialog", OnBtnCloseDialogClick);
            }
            if (!BtnActions.ContainsKey("btn_AndroidBack"))
            {
                BtnActions.Add("btn_AndroidBack", OnAndroidBackClick);
            }
            base.InitButton();
        }

        protected virtual void NormalClose()
        {
            if (_closing)
            {
                return;
            }
            _closing = true;
            m_CloseCancelled = false;

            // Listeners run synchronously, so CancelClose must be called inside the handler to
            // keep the manager from closing the dialog.
            onBeginClose.Invoke(closeDetail);

            if (!m_CloseCancelled)
            {
                viewManager.CloseDialog(this, AY_Tween.Hash("name", DIALOG_CLOSE));
            }
        }

        protected virtual void OnBtnCloseDialogClick()
        {
            NormalClose();
        }

        protected virtual void OnAndroidBackClick()
        {
            NormalClose();
        }

        public override void OnExitEnd()
        {
            // onClose fires after the base exit handling has run.
            base.OnExitEnd();
            onClose.Invoke(closeDetail);
        }
    }
}
