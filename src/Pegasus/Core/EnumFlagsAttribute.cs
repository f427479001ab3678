/*
 * Data-free PropertyAttribute marker for tagging serialized fields.
 */
using UnityEngine;

namespace Pegasus.Core
{
    public class EnumFlagsAttribute : PropertyAttribute
    {
        public EnumFlagsAttribute()
        {
        }
    }
}
