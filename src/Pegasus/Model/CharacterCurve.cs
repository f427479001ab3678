/*
 * Holds one record that pairs a Rarity and a Level with float stat values and an int XPReq, all as
 * plain settable properties with no logic of their own. Nothing checks values, so any mix of
 * Rarity and Level is accepted, including duplicates.
 */
namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;





	//------------------------------

	//	-CharacterCurve (CharacterCurve)



	public class CharacterCurve : IGedItem

	{

		public CharacterCurve()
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

		public int Rarity

		{

			get;

			set;

		}

		public int Level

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

		public float MentalPower

		{

			get;

			set;

		}

		public float Defence

		{

			get;

			set;

		}

		public float MentalDefence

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

		public float Speed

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

		public int XPReq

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
		#endregion

	}



	/// <summary>
	/// The copy constructor copies element references into a new list. Edits to a shared
	/// CharacterCurve show in both lists, but adding or removing items in one list does not change
	/// the other.
	/// </summary>
	public class CharacterCurveList : List<CharacterCurve>, IBrivatecSerializable

	{

		public CharacterCurveList() : base() {}

		public CharacterCurveList(List<CharacterCurve> subject ) : base( subject ) {}

	}

}
