using UnityEngine;

namespace Pegasus.UX.FTUE
{
    /// <summary>
    /// Data Structure to store hierachy information of a transform
    /// </summary>
    public struct HierarchyInformation
    {
        /// <summary>
        /// The parent
        /// </summary>
        public Transform Parent;

        /// <summary>
        /// The sibling index
        /// </summary>
        public int SiblingIndex;
    }
}
