/*
 * Holds one record of three numbered text entries and three numbered Image strings, with no logic.
 * Nothing here gives defaults, so unset entries stay null. FTUEMultiStepList lets a list of these
 * pass where IBrivatecSerializable is required.
 */
namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;





	//------------------------------

	//	-FTUEMultiStep (FTUEMultiStep)



	public class FTUEMultiStep : IGedItem

	{

		public FTUEMultiStep()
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

		public string TextEntry1

		{

			get;

			set;

		}

		public string TextEntry2

		{

			get;

			set;

		}

		public string TextEntry3

		{

			get;

			set;

		}

		public string Image1

		{

			get;

			set;

		}

		public string Image2

		{

			get;

			set;

		}

		public string Image3

		{

			get;

			set;

		}
		#endregion

	}



	public class FTUEMultiStepList : List<FTUEMultiStep>, IBrivatecSerializable

	{

		public FTUEMultiStepList() : base() {}

		public FTUEMultiStepList(List<FTUEMultiStep> subject ) : base( subject ) {}

	}

}
