/*
 * Holds one record that links an EvidenceSceneId to an item through an int ItemType and an Item
 * string, plus NarrativeID and NodeID numbers. All fields are plain settable values with no logic.
 * EvidenceGatheringList lets a list of these pass where IBrivatecSerializable is required.
 */
namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;





	//------------------------------

	//	-EvidenceGathering (EvidenceGathering)



	public class EvidenceGathering : IGedItem

	{

		public EvidenceGathering()
		{
		}


		#region Properties

		public bool Active

		{

			get;

			set;

		}

		public string EvidenceSceneId

		{

			get;

			set;

		}

		public string Id

		{

			get;

			set;

		}

		public int ItemType

		{

			get;

			set;

		}

		public string Item

		{

			get;

			set;

		}

		public int NarrativeID

		{

			get;

			set;

		}

		public int NodeID

		{

			get;

			set;

		}
		#endregion

	}



	public class EvidenceGatheringList : List<EvidenceGathering>, IBrivatecSerializable

	{

		public EvidenceGatheringList() : base() {}

		public EvidenceGatheringList(List<EvidenceGathering> subject ) : base( subject ) {}

	}

}
