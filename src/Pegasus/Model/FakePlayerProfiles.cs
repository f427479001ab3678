/*
 * Holds one profile record: name, id and level, a group of fields prefixed Cell, title and
 * morality strings, a run of integer counters and several free-text strings. Everything is a plain
 * settable property with no logic or checks. FakePlayerProfilesList lets a list of these pass
 * where IBrivatecSerializable is required.
 */
namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;





	//------------------------------

	//	-FakePlayerProfiles (FakePlayerProfiles)



	public class FakePlayerProfiles : IGedItem

	{

		public FakePlayerProfiles()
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

		public string PlayerName

		{

			get;

			set;

		}

		public int PlayerID

		{

			get;

			set;

		}

		public int PlayerLevel

		{

			get;

			set;

		}

		public string Cell

		{

			get;

			set;

		}

		public string CellAbbrev

		{

			get;

			set;

		}

		public int CellID

		{

			get;

			set;

		}

		public int CellMembership

		{

			get;

			set;

		}

		public int VIPLevel

		{

			get;

			set;

		}

		public string PlayerTitle

		{

			get;

			set;

		}

		public string Morality

		{

			get;

			set;

		}

		public string CellTitle

		{

			get;

			set;

		}

		/// <summary>
		/// The S-prefixed counters from here to STimeSpentBat are independent plain ints. Nothing
		/// sums or limits them, and each reads 0 when unset.
		/// </summary>
		public int SCaseFiles

		{

			get;

			set;

		}

		public int SSuspectRetirements

		{

			get;

			set;

		}

		public int SEnemiesKilled

		{

			get;

			set;

		}

		public int SFightsWon

		{

			get;

			set;

		}

		public int SMemoriesCollect

		{

			get;

			set;

		}

		public int SSMemoriesCol

		{

			get;

			set;

		}

		public int STotalXP

		{

			get;

			set;

		}

		public int SCharFound

		{

			get;

			set;

		}

		public int STotalCharLevel

		{

			get;

			set;

		}

		public int SPromotions

		{

			get;

			set;

		}

		public int SInvestMo

		{

			get;

			set;

		}

		public int SHiddenEnc

		{

			get;

			set;

		}

		public int SEvidenceFound

		{

			get;

			set;

		}

		public int SSpecialEvid

		{

			get;

			set;

		}

		public int STimeSpentGa

		{

			get;

			set;

		}

		public int STimeSpentBat

		{

			get;

			set;

		}

		public int CellsJoined

		{

			get;

			set;

		}

		public string Physical

		{

			get;

			set;

		}

		public string Mental

		{

			get;

			set;

		}

		/// <summary>
		/// Kept as a string rather than a DateTime, so no format is enforced or parsed here.
		/// </summary>
		public string InceptDate

		{

			get;

			set;

		}

		public string ModelNo

		{

			get;

			set;

		}
		#endregion

	}



	public class FakePlayerProfilesList : List<FakePlayerProfiles>, IBrivatecSerializable

	{

		public FakePlayerProfilesList() : base() {}

		public FakePlayerProfilesList(List<FakePlayerProfiles> subject ) : base( subject ) {}

	}

}
