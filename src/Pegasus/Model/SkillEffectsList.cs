/*
 * Holds one skill effect row: duration and apply chance, damage and heal amounts, integer codes
 * for trigger, targeting, stat, operation, condition and stacking, and a comma-separated Skills
 * list. GetSkills splits Skills into separate entries on unescaped commas. The codes are raw Int32
 * values rather than enums, so this class does not check what they mean. SkillEffectsList gathers
 * the rows for serialization.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using System.Text.RegularExpressions;

namespace Pegasus.Model
{    
    [Serializable]
    public class SkillEffects : IGedItem
    {
        public SkillEffects()
        {
		
        }

        public Boolean Active
        {
            get;
            set;
        }

        public String Id
        {
            get;
            set;
        }

        public Single Duration
        {
            get;
            set;
        }

        /// <summary>
        /// ApplyChance is a Single with no range check; nothing here clamps it to any interval.
        /// </summary>
        public Single ApplyChance
        {
            get;
            set;
        }

        public Int32 MaxTargetCount
        {
            get;
            set;
        }

        public Single DamagePhysical
        {
            get;
            set;
        }

        public Single DamageMental
        {
            get;
            set;
        }

        public Single ProportionalHeal
        {
            get;
            set;
        }

        public Single Value
        {
            get;
            set;
        }

        public Int32 GrowthCurve
        {
            get;
            set;
        }

        /// <summary>
        /// StackingLimit, StackingId and StackingMode are separate integers, and no validation ties
        /// them together.
        /// </summary>
        public Int32 StackingLimit
        {
            get;
            set;
        }

        public Int32 Trigger
        {
            get;
            set;
        }

        public Int32 TargetGroups
        {
            get;
            set;
        }

        public Int32 StatName
        {
            get;
            set;
        }

        /// <summary>
        /// Op, Field and Condition are raw integer codes, so any value is accepted and none is
        /// interpreted here.
        /// </summary>
        public Int32 Op
        {
            get;
            set;
        }

        public Int32 Field
        {
            get;
            set;
        }

        public Int32 Condition
        {
            get;
            set;
        }

        public Int32 Categories
        {
            get;
            set;
        }

        public Int32 DispelCategories
        {
            get;
            set;
        }

        public String IconId
        {
            get;
            set;
        }

        public Int32 StackingId
        {
            get;
            set;
        }

        public Int32 StackingMode
        {
            get;
            set;
        }

        public Int32 TargetSortExpression
        {
            get;
            set;
        }

        /// <summary>
        /// ProxySkillId is a string, unlike the integer codes around it. ProxyCondition is stored
        /// beside it as a separate integer.
        /// </summary>
        public String ProxySkillId
        {
            get;
            set;
        }

        public Int32 ProxyCondition
        {
            get;
            set;
        }

        public Single DamageDirect
        {
            get;
            set;
        }

        public String Skills
        {
            get;
            set;
        }

		/// <summary>
		/// Extracts the values from the multiple data items (Skills)
		/// </summary>
		/// <returns>
		/// String[] containing 1 - many items depending on the original data item
		/// </returns>
		public String[] GetSkills()
		{
			// Skills must be non-null because ToString is called on it directly. An empty string
			// gives one empty entry.
			String s = this.Skills.ToString();
			// The lookbehind skips commas preceded by a backslash and leaves the backslash in
			// place: "s1,s2\,x" gives ["s1", "s2\,x"].
			return Regex.Split(s, @"(?<!\\),");
		}
    }
	
    /// <summary>
    /// Concrete list type for skill effect rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class SkillEffectsList : List<SkillEffects>, IBrivatecSerializable
    {
        public SkillEffectsList()
        {
		
        }
	
        public SkillEffectsList(List<SkillEffects> subject) : base(subject)
        {
		
        }
    }
}
