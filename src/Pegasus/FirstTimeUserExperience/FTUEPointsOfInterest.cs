using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.FirstTimeUserExperience
{
    /// <summary>
    /// Inspector setup that tells a tutorial step which objects on this screen to highlight and how
    /// to place its panel.
    /// </summary>
    public class FTUEPointsOfInterest : MonoBehaviour
    {
        /// <summary>
        /// Tells scripts apart when one screen has several steps.
        /// </summary>
        [Header("Script ID: Used to determine which script to use for calculations in case of multiple steps on same screen")]
        public string ScriptID;

        // ======================================================= Highlight variables 
        // For Static GameObjects (typically present at scene load)
        [Header("Highlight - Objects already present at scene load")]
        public List<Transform> StaticObjects;

        // For Dynamically Loaded Content ( which correspond to change at run-time)
        [Header("Highlight - Objects loaded into scene at run-time")]
        public bool IsAnyHighlightedObjectDynamicallyAdded;
        /// <summary>
        /// Used when highlighted objects are spawned at run time; the listed indices pick children
        /// of this parent.
        /// </summary>
        public GameObject HighlightedObjectParent;
        public List<int> HighlightedChildrenIndices;
        // ============================================================================

        [Header("Behavior")]
        public bool ShouldCloneInsteadOfReparent = false;
        /// <summary>
        /// When set, the highlighted object is moved under this parent after the step instead of
        /// going back to where it was.
        /// </summary>
        public GameObject SpecialParentToBeReparentedToAfterFTUEStep;

        [Header("Overlap and Off-screen prevention")]
        // GameObject to calculate for which to prevent overlap and offscreen. Usually is the Highlighted Object but can be different in some cases depending on UX
        public GameObject ReferenceGameObjectForFTUEPanelOverlapPrevention;
        /// <summary>
        /// When set, ChildIndex picks the child of this object that the panel is placed against.
        /// </summary>
        public GameObject ReferenceParentGameObjectIfFTUEPanelRelativeToChild;
        public int ChildIndex;

        [Header("Highlight Effect")]
        public List<int> HighlightedChildrenIndicesForEffect;
        /// <summary>
        /// SubChildIndex picks a child below each chosen highlighted child, so the effect lands one
        /// level deeper.
        /// </summary>
        public bool ShouldPutEffectOnSubChild;
        public int SubChildIndex;
    }
}
