/*
 * Holds one gacha record: a BoxId, a ShowOrder, a SpecialRule number, an ItemAmount, five
 * per-rarity odds values, a price given as a currency type and amount, and a RefreshTime. The odds
 * are separate ints, and nothing here requires them to be non-negative or to sum to any total.
 * GachaList lets a list of these pass where IBrivatecSerializable is required.
 */
namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;





	//------------------------------

	//	-Gacha (Gacha)



	public class Gacha : IGedItem

	{

		public Gacha()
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

		public string BoxId

		{

			get;

			set;

		}

		public int ShowOrder

		{

			get;

			set;

		}

		public int SpecialRule

		{

			get;

			set;

		}

		public int ItemAmount

		{

			get;

			set;

		}

		public int Rarity1Odds

		{

			get;

			set;

		}

		public int Rarity2Odds

		{

			get;

			set;

		}

		public int Rarity3Odds

		{

			get;

			set;

		}

		public int Rarity4Odds

		{

			get;

			set;

		}

		public int Rarity5Odds

		{

			get;

			set;

		}

		public CurrencyType CurrencyType

		{

			get;

			set;

		}

		public int CurrencyAmount

		{

			get;

			set;

		}

		public int RefreshTime

		{

			get;

			set;

		}
		#endregion

	}



	public class GachaList : List<Gacha>, IBrivatecSerializable

	{

		public GachaList() : base() {}

		public GachaList(List<Gacha> subject ) : base( subject ) {}

	}

}
