/*
 * Defines a tappable on/off switch that leaves its state to a parent AY_ToggleGroup when there is
 * one.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SYVORIX.UIFrame
{
    // An on/off switch: a tap flips it (or, inside an AY_ToggleGroup, selects it) and raises onClick with its name.
    public class AY_Toggle : MonoBehaviour, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<string>
        {
        }

        [NonSerialized]
        public ToggleEvent onClick = new ToggleEvent();

        [SerializeField]
        private bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            // Setting isOn only stores the value and raises no event.
            set { m_IsOn = value; }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!AY_ViewUtil.IsInteractable(gameObject))
            {
                return;
            }
            // The nearest group at or above this object decides the state.
            AY_ToggleGroup group = GetComponentInParent<AY_ToggleGroup>();
            if (group != null)
            {
                group.OnToggleClick(this);
            }
            else
            {
                isOn = !isOn;
            }
            // onClick fires after the state has changed and carries the GameObject's name, even
            // when the group ignored a tap on the option already selected.
            onClick.Invoke(name);
        }
    }
}
