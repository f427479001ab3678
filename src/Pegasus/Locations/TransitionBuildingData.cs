/*
 * A ScriptableObject holding two lists of building prefabs, main and background, each paired with
 * an integer weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.Locations
{
    [CreateAssetMenu(fileName = "TransitionBuildingData.asset", menuName = "Pegasus/TransitionBuildingData")]
    public class TransitionBuildingData : ScriptableObject
    {
        [Serializable]
        public struct BuildingEntry
        {
            public BuildingPrefab Value;
            public int Weight;
        }
        [SerializeField]
        private List<BuildingEntry> _buildings = new List<BuildingEntry>() { new BuildingEntry() };
        [SerializeField]
        private List<BuildingEntry> _backgroundBuildings = new List<BuildingEntry>() { new BuildingEntry() };
        /// <summary>
        /// Returns the serialized list itself, so changes made through it change the asset's data.
        /// </summary>
        public List<BuildingEntry> Buildings { get { return _buildings; } }
        public List<BuildingEntry> BackgroundBuildings { get { return _backgroundBuildings; } }
    }
}
