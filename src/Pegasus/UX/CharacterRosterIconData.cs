/*
 * Looks up roster icons by id with a linear scan over a serialized list, falling back to
 * _missingIcon when nothing matches. A single asset is loaded lazily from Resources and cached in
 * a static field.
 */
using System;
using System.Collections.Generic;
using Pegasus.Combat;
using UnityEngine;

namespace Pegasus.UX {
	/// <summary>
	/// The default file name matches s_assetName, so a created asset must sit in a Resources folder
	/// for Instance to find it.
	/// </summary>
	[CreateAssetMenu(fileName = "RosterIconData.asset", menuName = "Pegasus/Roster Icon Data File")]
	public class CharacterRosterIconData : ScriptableObject {
		internal static readonly string s_assetName = "RosterIconData";
		internal static readonly string s_assetPath = "Assets/Resources/";

		[Serializable]
		public struct IconData {
			public string             Id;
			public Sprite             Icon;
			public Color              IconColor;
		}

		[SerializeField] private List<IconData> _rosterIconsData;
		[SerializeField] private IconData _missingIcon;

		private static CharacterRosterIconData s_instance;
		public static CharacterRosterIconData Instance {
			get {
        if (s_instance == null) {
          s_instance = Resources.Load<CharacterRosterIconData>(s_assetName);
        }
        return s_instance;
      }
		}

		public int Count { get { return _rosterIconsData.Count; } }

		/// <summary>
		/// Unlike the stat effect lookup there is no null or empty guard, so an empty query matches
		/// an entry whose Id is empty.
		/// </summary>
		public bool IsIconSet(string skillId) {
			for (int i = 0; i < _rosterIconsData.Count; i++) {
				if (_rosterIconsData[i].Id == skillId)
					return true;
			}
			return false;
		}

		public IconData this[string skillId] {
			get {
				// The first entry with a matching Id is returned.
				for (int i = 0; i < _rosterIconsData.Count; i++) {
					if (_rosterIconsData[i].Id == skillId)
						return _rosterIconsData[i];
				}
				return _missingIcon;
			}
		}
	}
}
