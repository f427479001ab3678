using System;

namespace Pegasus.Model.Combat
{
    // n.b. mirrors GED EffectTargets
    [Serializable, Flags]
    public enum PrimaryTargets
    {
        None = 0,

        /// <summary>
        /// The bit values match EffectTargets, including Random at 65536.
        /// </summary>
        User = 1 << 0,
        Enemy = 1 << 1,
        UserTeam = 1 << 2,
        EnemyTeam = 1 << 3,
        Stealth = 1 << 8,
        Dead = 1 << 9,

        // special flags
        Random = 1 << 16,
    }
}
