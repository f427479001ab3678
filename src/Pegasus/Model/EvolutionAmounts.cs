/*
 * Holds one evolution-cost record for a CharacterRarity and an AlignmentId, with up to four
 * required materials in numbered slots. The slots are flat properties rather than a collection, so
 * code that reads them must visit each numbered set in turn. No values are checked here.
 */
namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;





	//------------------------------

	//	-EvolutionAmounts (EvolutionAmounts)



	public class EvolutionAmounts : IGedItem

	{

		public EvolutionAmounts()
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

		public int CharacterRarity

		{

			get;

			set;

		}

		public int AlignmentId

		{

			get;

			set;

		}

		/// <summary>
		/// Each numbered group, 1 to 4, is a separate set of material, alignment, rarity and
		/// amount. Nothing requires later groups to be filled when earlier ones are, and an unset
		/// group reads null for its string and 0 for its ints.
		/// </summary>
		public string RequiredMaterial1

		{

			get;

			set;

		}

		public int MaterialAlignment1

		{

			get;

			set;

		}

		public int MaterialRarity1

		{

			get;

			set;

		}

		public int RequiredMaterialAmount1

		{

			get;

			set;

		}

		public string RequiredMaterial2

		{

			get;

			set;

		}

		public int MaterialAlignment2

		{

			get;

			set;

		}

		public int MaterialRarity2

		{

			get;

			set;

		}

		public int RequiredMaterialAmount2

		{

			get;

			set;

		}

		public string RequiredMaterial3

		{

			get;

			set;

		}

		public int MaterialAlignment3

		{

			get;

			set;

		}

		public int MaterialRarity3

		{

			get;

			set;

		}

		public int RequiredMaterialAmount3

		{

			get;

			set;

		}

		public string RequiredMaterial4

		{

			get;

			set;

		}

		public int MaterialAlignment4

		{

			get;

			set;

		}

		public int MaterialRarity4

		{

			get;

			set;

		}

		public int RequiredMaterialAmount4

		{

			get;

			set;

		}
		#endregion

	}



	public class EvolutionAmountsList : List<EvolutionAmounts>, IBrivatecSerializable

	{

		public EvolutionAmountsList() : base() {}

		public EvolutionAmountsList(List<EvolutionAmounts> subject ) : base( subject ) {}

	}

}
