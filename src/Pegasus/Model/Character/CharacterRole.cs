/*
 * A serializable role that is either None (0) or Leader (1).
 */
using System;

namespace Pegasus.Model.Character
{
    [Serializable]
    public enum CharacterRole
    {
        None = 0,
        Leader = 1
    }
}
