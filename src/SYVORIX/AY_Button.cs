using System;
using SYVORIX.UIFrame;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYVORIX
{
    // The framework button: AY_UIView binds BtnActions[name] to OnBtnClick. A press remembers the button so that a
    // scroll view can replay the click after a short drag.
    public class AY_Button : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
    {
        public static AY_Button SelectedButton;

        [NonSerialized]
        public Action OnBtnClick;

        public void OnPointerDown(PointerEventData eventData)
        {
            SelectedButton = this;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SelectedButton = null;
            if (OnBtnClick != null && isActiveAndEnabled && AY_ViewUtil.IsInteractable(gameObject))
            {
                OnBtnClick();
            }
        }
    }
}
