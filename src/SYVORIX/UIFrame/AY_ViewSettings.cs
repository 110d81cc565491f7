/*
 * Defines an optional settings asset of effect rules. instance loads it on first use, and
 * GetEffectParam picks the rule that matches a view change.
 */
using System;
using System.Collections;
using RalbeVex.Public;
using UnityEngine;

namespace SYVORIX.UIFrame
{
    // Optional settings asset (Resources/AY_ViewSettings) choosing the effect of a view change by target, source and tag.
    public class AY_ViewSettings : ScriptableObject
    {
        [Serializable]
        public class EffectRule
        {
            public string to;
            public string from;
            public int tag;
            public string effect;
        }

        public EffectRule[] rules = new EffectRule[0];

        private static AY_ViewSettings s_Instance;
        /// <summary>
        /// Marks the load as tried, so a missing asset is not searched for again and instance stays
        /// null.
        /// </summary>
        private static bool s_Loaded;

        public static AY_ViewSettings instance
        {
            get
            {
                if (!s_Loaded)
                {
                    s_Loaded = true;
                    s_Instance = Resources.Load<AY_ViewSettings>("AY_ViewSettings");
                }
                return s_Instance;
            }
        }

        public Hashtable GetEffectParam(string to, string from, int tag, string defaultEffect)
        {
            string effect = defaultEffect;
            // The first rule in array order wins. A rule with an empty from matches any source,
            // while to and tag must match exactly.
            foreach (EffectRule rule in rules)
            {
                if (rule.to == to && (string.IsNullOrEmpty(rule.from) || rule.from == from) && rule.tag == tag)
                {
                    effect = rule.effect;
                    break;
                }
            }
            // Returns null when no effect applies, else a table holding the effect under the key
            // name; for example, a rule with to Shop, empty from, tag 0 and effect Fade matches
            // any change into Shop with tag 0.
            return string.IsNullOrEmpty(effect) ? null : AY_Tween.Hash("name", effect);
        }
    }
}
