/*
 * Looks up map location icons and images by id through a linear scan of a serialized list. A
 * single asset is loaded lazily from Resources by name and cached in a static field. Unmatched ids
 * return _missingIcon.
 */
using System;
using System.Collections.Generic;
using Pegasus.Combat;
using UnityEngine;

namespace Pegasus.UX {
	/// <summary>
	/// The default file name matches s_assetName, so the asset must be placed in a Resources folder
	/// for Instance to load it.
	/// </summary>
	[CreateAssetMenu(fileName = "LocationIconData.asset", menuName = "Pegasus/Location Icon Data File")]
	public class MapLocationIconData : ScriptableObject {
		internal static readonly string s_assetName = "LocationIconData";
		internal static readonly string s_assetPath = "Assets/Resources/";

		[Serializable]
		public struct IconData {
			public string             Id;
			public Sprite             Icon;
			public Sprite					    LocationImage;
			public Color              IconColor;
		}

		[SerializeField] private List<IconData> _locationIconsData;
		[SerializeField] private IconData _missingIcon;

		private static MapLocationIconData s_instance;
		public static MapLocationIconData Instance {
			get {
        if (s_instance == null) {
          s_instance = Resources.Load<MapLocationIconData>(s_assetName);
        }
        return s_instance;
      }
		}

		public int Count { get { return _locationIconsData.Count; } }

		/// <summary>
		/// Matching uses exact string equality with no empty check; each call scans the list from
		/// the start.
		/// </summary>
		public bool IsIconSet(string skillId) {
			for (int i = 0; i < _locationIconsData.Count; i++) {
				if (_locationIconsData[i].Id == skillId)
					return true;
			}
			return false;
		}

		public IconData this[string skillId] {
			get {
				// Duplicate ids resolve to the earliest entry in the list.
				for (int i = 0; i < _locationIconsData.Count; i++) {
					if (_locationIconsData[i].Id == skillId)
						return _locationIconsData[i];
				}
				return _missingIcon;
			}
		}
	}
}
