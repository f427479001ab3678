/*
 * Tags each skill sequence with a Description that matches its member name. Values 0 to 6 are
 * broad categories, and the rest are grouped by tens: 10s for melee, 20s for ranged, 30s for heal,
 * 40s for buff and 50s for debuff. For example, Ranged_AOE at 23 falls in the ranged block.
 * Numbers such as 7 to 9 are left unused between the blocks.
 */
using System;
using System.ComponentModel;

namespace Pegasus.Model.Combat
{
    /// <summary>
    /// The numbers are explicit, so a serialized value keeps its meaning if members are reordered.
    /// </summary>
    [Serializable]
    public enum SkillSequence
    {
        /// <summary>
        /// Description strings can be read back through System.ComponentModel, for example for
        /// display.
        /// </summary>
        [Description("Disabled")]
        Disabled = 0,
        [Description("Preferred")]
        Preferred = 1,
        [Description("Melee")]
        Melee = 2,
        [Description("Ranged")]
        Ranged = 3,
        [Description("Grab")]
        Grab = 4,
        [Description("Debuff")]
        Debuff = 5,
        [Description("Buff")]
        Buff = 6,
        [Description("Melee_Single")]
        Melee_Single = 10,
        [Description("Melee_Double")]
        Melee_Double = 11,
        [Description("Melee_Multi")]
        Melee_Multi = 12,
        [Description("Melee_AOE")]
        Melee_AOE = 13,
        [Description("Melee_Custom")]
        Melee_Custom = 14,
        [Description("Ranged_Single")]
        Ranged_Single = 20,
        [Description("Ranged_Double")]
        Ranged_Double = 21,
        [Description("Ranged_Multi")]
        Ranged_Multi = 22,
        [Description("Ranged_AOE")]
        Ranged_AOE = 23,
        [Description("Ranged_Custom")]
        Ranged_Custom = 24,
        [Description("Heal_Self")]
        Heal_Self = 30,
        [Description("Heal_Other")]
        Heal_Other = 31,
        [Description("Heal_AOE")]
        Heal_AOE = 32,
        [Description("Buff_Generic")]
        Buff_Generic = 40,
        [Description("Buff_Offense")]
        Buff_Offense = 41,
        [Description("Buff_Defence")]
        Buff_Defence = 42,
        [Description("Debuff_Generic")]
        Debuff_Generic = 50,
        [Description("Debuff_Offense")]
        Debuff_Offense = 51,
        [Description("Debuff_Defence")]
        Debuff_Defence = 52
    }
}
