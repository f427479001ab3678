/*
 * Holds one dungeon record: a WeekDay, cost and requirement fields, a WaveId, enemy settings and
 * reward fields. The three enemy settings are comma-separated strings that their Get methods turn
 * into int arrays. Each method splits on commas not preceded by a backslash and maps every token
 * through int.TryParse, so an unparsable token becomes 0. The three arrays are built separately,
 * so their lengths match only when the source strings have the same number of unescaped commas.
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

	//	-DailyDungeons (DailyDungeons)



	public class DailyDungeons : IGedItem

	{

		public DailyDungeons()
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

		public int DungeonId

		{

			get;

			set;

		}

		public int Difficulty

		{

			get;

			set;

		}

		public int WeekDay

		{

			get;

			set;

		}

		public CurrencyType CostType

		{

			get;

			set;

		}

		public int Cost

		{

			get;

			set;

		}

		public int PlayerLevelRequirement

		{

			get;

			set;

		}

		public int PowerRequirement

		{

			get;

			set;

		}

		public string SceneName

		{

			get;

			set;

		}

		public int WaveId

		{

			get;

			set;

		}

		public string EnemyAlignmentId

		{ 

			get;

			set;

		}

		/// <summary>
		/// The property is a string, but the result is integers: "1,2" gives [1,2], and a
		/// non-numeric token such as "a" gives 0 in its place.
		/// </summary>
		public int[] GetEnemyAlignmentId()

		{

			string alignmentString = EnemyAlignmentId.ToString();

			string[] alignmentToken = System.Text.RegularExpressions.Regex.Split(alignmentString, @"(?<!\\),");

			int[] alignmentArray = new int[alignmentToken.Length];

			for (int i = 0; i < alignmentToken.Length; i++)

			{

				int output;

				int.TryParse(alignmentToken[i], out output);

				alignmentArray[i] = output;

			}

			return alignmentArray;
		}

		public string EnemyRarity

		{ 

			get;

			set;

		}

		/// <summary>
		/// An empty EnemyRarity gives [0], a one-element array rather than an empty one, and a null
		/// EnemyRarity throws at ToString.
		/// </summary>
		public int[] GetEnemyRarity()

		{

			string rarityString = EnemyRarity.ToString();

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

		public string EnemyLevel

		{ 

			get;

			set;

		}

		/// <summary>
		/// A token holding an escaped comma, such as "1\,2", stays whole, fails to parse and gives
		/// 0.
		/// </summary>
		public int[] GetEnemyLevel()

		{

			string levelString = EnemyLevel.ToString();

			string[] levelToken = System.Text.RegularExpressions.Regex.Split(levelString, @"(?<!\\),");

			int[] levelArray = new int[levelToken.Length];

			for (int i = 0; i < levelToken.Length; i++)

			{

				int output;

				int.TryParse(levelToken[i], out output);

				levelArray[i] = output;

			}

			return levelArray;
		}

		public string GachaBoxId

		{

			get;

			set;

		}

		public int NumberOfPulls

		{

			get;

			set;

		}

		public int RarityOverride1

		{

			get;

			set;

		}

		public int RarityOverride2

		{

			get;

			set;

		}

		public int RarityOverride3

		{

			get;

			set;

		}

		public int RarityOverride4

		{

			get;

			set;

		}

		public int RarityOverride5

		{

			get;

			set;

		}
		#endregion

	}



	public class DailyDungeonsList : List<DailyDungeons>, IBrivatecSerializable

	{

		public DailyDungeonsList() : base() {}

		public DailyDungeonsList(List<DailyDungeons> subject ) : base( subject ) {}

	}

}
