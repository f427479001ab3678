using System;
using UnityEngine;

namespace Pegasus.UX
{
	/// <summary>
	/// Shows one icon per rarity point, turning on the first rarity icons.
	/// </summary>
	public class RarityHelper : MonoBehaviour
	{
		#region Fields
		[SerializeField]
		private GameObject[] _rarityIcons;
		#endregion

		#region Public Methods
		public void SetRarity(int rarity)
		{
			// Rarity up to the icon count is accepted; 0 or less hides every icon.
			if (_rarityIcons.Length < rarity)
			{
				throw new Exception(string.Format("Cannot set rarity {0}, with only {1} game objects", rarity, _rarityIcons.Length));
			}
			// Start from 0 as rarities start from 1. And example 3 star rating 
			// will then start from 0 and will end up being rating 2 to be displayed
			rarity--;
			for(int i = 0; i < _rarityIcons.Length; i++)
			{
				UXHelpers.GameObjectSetActive(_rarityIcons[i], rarity >= i);
			}
		}
		#endregion
	}
}
