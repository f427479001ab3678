/*
 * Holds one battle record: location, mission giver, cost, wave, the moment and FTUE ids before and
 * after, an evidence id, enemy lists and reward boxes. EnemyID, EnemyRarity and EnemyLevel are
 * comma-separated strings. GetEnemyID returns raw string tokens, while the other two parse
 * integers. Each string is split on its own, so pairing entries by index only works when the
 * strings have matching counts.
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

	//	-FTUEBattles (FTUEBattles)



	public class FTUEBattles : IGedItem

	{

		public FTUEBattles()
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

		/// <summary>
		/// Spelled with a lower-case first letter, and FTUEIDPre and FTUEIdPost also differ in
		/// case. Anything that matches these properties by name must use the exact spelling.
		/// </summary>
		public int nodeLocation

		{

			get;

			set;

		}

		public string MissionGiverID

		{

			get;

			set;

		}

		public string ArenaLocation

		{

			get;

			set;

		}

		public CurrencyType CostType

		{

			get;

			set;

		}

		public int CostAmount

		{

			get;

			set;

		}

		public int WaveId

		{

			get;

			set;

		}

		public int MomentIDPre

		{

			get;

			set;

		}

		public string FTUEIDPre

		{

			get;

			set;

		}

		public int MomentIDPost

		{

			get;

			set;

		}

		public string FTUEIdPost

		{

			get;

			set;

		}

		public string EvidenceID

		{

			get;

			set;

		}

		public string EnemyID

		{ 

			get;

			set;

		}

		/// <summary>
		/// Splits on commas not preceded by a backslash, so "e1,e2" gives "e1" and "e2". A null
		/// EnemyID throws at ToString.
		/// </summary>
		public string[] GetEnemyID()

		{

			string enemyIDString = EnemyID.ToString();

			string[] enemyIDToken = System.Text.RegularExpressions.Regex.Split(enemyIDString, @"(?<!\\),");

			return enemyIDToken;
		}

		public string EnemyRarity

		{ 

			get;

			set;

		}

		/// <summary>
		/// Unparsable tokens become 0, so "3,x" gives [3,0].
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
		/// Parses EnemyLevel the same way, and an empty EnemyLevel gives [0].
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

		public string RewardBoxID

		{

			get;

			set;

		}

		public string DummyRewardBoxId

		{

			get;

			set;

		}

		public int NumberOfPulls

		{

			get;

			set;

		}
		#endregion

	}



	public class FTUEBattlesList : List<FTUEBattles>, IBrivatecSerializable

	{

		public FTUEBattlesList() : base() {}

		public FTUEBattlesList(List<FTUEBattles> subject ) : base( subject ) {}

	}

}
