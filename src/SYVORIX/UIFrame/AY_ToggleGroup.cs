/*
 * Defines a one-of-many group whose selection index follows the order of its own toggles under it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SYVORIX.UIFrame
{
    // One-of-many choice over the AY_Toggles below it (in child order); a tap on another option raises onValueChanged.
    public class AY_ToggleGroup : MonoBehaviour
    {
        public class ValueChangedEvent : UnityEvent<int>
        {
        }

        [NonSerialized]
        public ValueChangedEvent onValueChanged = new ValueChangedEvent();

        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        [SerializeField]
        private int m_SelectedIndex = -1;

        public int SelectedIndex
        {
            get { return m_SelectedIndex; }
            // Setting the index switches on only the toggle at that position and raises no event;
            // an index outside the range turns all of them off.
            set
            {
                m_SelectedIndex = value;
                List<AY_Toggle> toggles = GetToggles();
                for (int i = 0; i < toggles.Count; i++)
                {
                    toggles[i].isOn = i == value;
                }
            }
        }

        /// <summary>
        /// A tap on the selected toggle changes nothing; otherwise the tapped toggle is selected
        /// and its index reported.
        /// </summary>
        internal void OnToggleClick(AY_Toggle toggle)
        {
            int index = GetToggles().IndexOf(toggle);
            if (index == m_SelectedIndex)
            {
                return;
            }
            SelectedIndex = index;
            onValueChanged.Invoke(index);
        }

        private List<AY_Toggle> GetToggles()
        {
            List<AY_Toggle> toggles = new List<AY_Toggle>();
            foreach (AY_Toggle toggle in GetComponentsInChildren<AY_Toggle>(true))
            {
                // Toggles inside a nested group belong to that group and are left out, so indexes
                // count only this group's own toggles.
                if (toggle.GetComponentInParent<AY_ToggleGroup>() == this)
                {
                    toggles.Add(toggle);
                }
            }
            return toggles;
        }
    }
}
