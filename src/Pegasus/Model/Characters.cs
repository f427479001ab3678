/*
 * Holds one character record whose list-valued fields are stored as comma-separated strings and
 * read back through Get methods. GetRarities turns Rarities into ints, while GetSkills and
 * GetLeaderSkills return raw string tokens. Each method splits only on commas not preceded by a
 * backslash and keeps that backslash in the token. The other properties are plain settable values
 * with no checks.
 */
namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;

	using System;




	//------------------------------

	//	-Characters (Characters)



	public class Characters : IGedItem

	{

		public Characters()
		{
		}


		#region Properties

		public bool Active

		{

			get;

			set;

		}

		public string Id

		{

			get;

			set;

		}

		public string Rarities

		{ 

			get;

			set;

		}

		/// <summary>
		/// Each token goes through int.TryParse, which accepts surrounding spaces but gives 0 for
		/// text, blanks or overflow. So "3, 5,x" yields [3,5,0], and an empty Rarities yields [0],
		/// never an empty array. A null Rarities throws at the ToString call.
		/// </summary>
		public int[] GetRarities()

		{

			string rarityString = Rarities.ToString();

			string[] rarityToken = System.Text.RegularExpressions.Regex.Split(rarityString, @"(?<!\\),");

			int[] rarityArray = new int[rarityToken.Length];

			for (int i = 0; i < rarityToken.Length; i++)

			{

				int output;

				int.TryParse(rarityToken[i], out output);

				rarityArray[i] = output;

			}

			return rarityArray;
		}

		public string Skills

		{ 

			get;

			set;

		}

		/// <summary>
		/// Tokens are neither trimmed nor unescaped, so "a\,b, c" yields "a\,b" and " c".
		/// </summary>
		public string[] GetSkills()

		{

			string skillString = Skills.ToString();

			string[] skillToken = System.Text.RegularExpressions.Regex.Split(skillString, @"(?<!\\),");

			return skillToken;
		}

		public string LeaderSkills

		{ 

			get;

			set;

		}

		/// <summary>
		/// Splits LeaderSkills the same way as GetSkills, and a new array is built on every call.
		/// </summary>
		public string[] GetLeaderSkills()

		{

			string leaderSkillString = LeaderSkills.ToString();

			string[] leaderSkillToken = System.Text.RegularExpressions.Regex.Split(leaderSkillString, @"(?<!\\),");

			return leaderSkillToken;
		}

		public int ClassId

		{

			get;

			set;

		}

		public int TypeId

		{

			get;

			set;

		}

		public float Health

		{

			get;

			set;

		}

		public float Attack

		{

			get;

			set;

		}

		public float Defence

		{

			get;

			set;

		}

		public float MentalPower

		{

			get;

			set;

		}

		public float MentalDefence

		{

			get;

			set;

		}

		public float Speed

		{

			get;

			set;

		}

		public float CriticalChance

		{

			get;

			set;

		}

		public float CriticalDamage

		{

			get;

			set;

		}

		public float Energy

		{

			get;

			set;

		}

		public float InitialEnergy

		{

			get;

			set;

		}

		public int PreferredSequence

		{

			get;

			set;

		}

		public float CriticalDefenceChance

		{

			get;

			set;

		}

		public float CriticalDefenceFactor

		{

			get;

			set;

		}

		public bool ExcludeFromAllGachas

		{

			get;

			set;

		}

		public string VisualId

		{

			get;

			set;

		}

		public bool Clone

		{

			get;

			set;

		}
		#endregion

	}



	public class CharactersList : List<Characters>, IBrivatecSerializable

	{

		public CharactersList() : base() {}

		public CharactersList(List<Characters> subject ) : base( subject ) {}

	}

}
