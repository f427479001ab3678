/*
 * Holds one record of evidence settings as plain settable ints and strings: limits per location,
 * on the map and per hour, spawn batch and timer values, and a reward box with a pull count. No
 * logic or checks live here, and EvidenceList lets a table of these pass where
 * IBrivatecSerializable is required.
 */
namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;





	//------------------------------

	//	-Evidence (Evidence)



	public class Evidence : IGedItem

	{

		public Evidence()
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

		public int EvidenceMaxAtLocation

		{

			get;

			set;

		}

		public int EvidenceSpawnBatch

		{

			get;

			set;

		}

		public int EvidenceSpawnTimerMins

		{

			get;

			set;

		}

		public int EvidenceMaxOnMap

		{

			get;

			set;

		}

		public int EvidenceCollectionLimitPerHour

		{

			get;

			set;

		}

		public string RewardBox

		{

			get;

			set;

		}

		public int NumberofPulls

		{

			get;

			set;

		}
		#endregion

	}



	public class EvidenceList : List<Evidence>, IBrivatecSerializable

	{

		public EvidenceList() : base() {}

		public EvidenceList(List<Evidence> subject ) : base( subject ) {}

	}

}
