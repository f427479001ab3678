/*
 * Bit flags for effect targeting: User, Target and the two team bits use bits 0–3, Stealth and
 * Dead use bits 8–9, and Random uses bit 16. A combination such as User | Target is 3.
 */
using System;

namespace Pegasus.Model.Character
{
    // n.b. mirrors GED EffectTargets
    [Serializable, Flags]
    public enum EffectTargets
    {
        None = 0,

        User = 1 << 0,
        Target = 1 << 1,
        NonTargetTeam = 1 << 2,
        TargetTeam = 1 << 3,
        Stealth = 1 << 8,
        Dead = 1 << 9,

        // special flags
        Random = 1 << 16,
    }
}
