/*
 * Holds currency icon entries in a list and finds them by name, or maps a CurrencyType to one of
 * the name constants before searching.
 */
using System;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using Pegasus.Model;
using UnityEngine;

namespace Pegasus.UX {
	[Serializable]
	[CreateAssetMenu(fileName = "CurrencyIconHolder")]
	public class CurrencyIconHolder : AssetHolder<CurrencyIconHolder> {
		[Serializable]
		public class IconData {
			public string             Name;
			public Sprite             Icon;
			public Color              Color;
		}

		public const string CurrencyIconGold   = "Gold";
		public const string CurrencyIconCash   = "Cash";
		public const string CurrencyIconEnergy = "Energy";
		public const string CurrencyIconIntel  = "Intel";
		public const string CurrencyGachaA     = "GachaA";
		public const string CurrencyGachaB     = "GachaB";
		public const string CurrencyGachaC     = "GachaC";
		public const string CurrencyGachaD     = "GachaD";

		public List<IconData> Icons = new List<IconData>();

		/// <summary>
		/// List.Find returns the first entry with an exactly equal Name, or null when none matches,
		/// since IconData is a class.
		/// </summary>
		public IconData GetByName(string name) {
			return Icons.Find(item => item.Name == name);
		}

		/// <summary>
		/// Several types share icons under different names: Diamonds uses the "Gold" entry and Gas
		/// the "Energy" entry. A name that is missing from the list yields null.
		/// </summary>
		public IconData GetByCurrencyType(CurrencyType type) {
			switch (type) {
				case CurrencyType.Cash:
					return GetByName(CurrencyIconCash);
				case CurrencyType.Diamonds:
					return GetByName(CurrencyIconGold);
				case CurrencyType.GachaTokenA:
					return GetByName(CurrencyGachaA);
				case CurrencyType.GachaTokenB:
					return GetByName(CurrencyGachaB);
        case CurrencyType.GachaTokenC:
					return GetByName(CurrencyGachaC);
        case CurrencyType.GachaTokenD:
					return GetByName(CurrencyGachaD);
        case CurrencyType.Gas:
          return GetByName(CurrencyIconEnergy);
        // Evidence and any type not listed return the first entry instead of a named one; with an
        // empty Icons list this index throws ArgumentOutOfRangeException.
        case CurrencyType.Evidence:
					return Icons[0];
				default:
					return Icons[0];
			}
		}
	}
}
