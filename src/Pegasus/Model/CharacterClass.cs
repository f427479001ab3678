namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;





	//------------------------------

	//	-CharacterClass (CharacterClass)



	public class CharacterClass : IGedItem

	{

		public CharacterClass()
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
		#endregion

	}



	/// <summary>
	/// Lets a List&lt;CharacterClass&gt; be passed wherever IBrivatecSerializable is required. It adds
	/// no members of its own.
	/// </summary>
	public class CharacterClassList : List<CharacterClass>, IBrivatecSerializable

	{

		public CharacterClassList() : base() {}

		public CharacterClassList(List<CharacterClass> subject ) : base( subject ) {}

	}

}
