/*
 * Holds one box-content record: a BoxId, a SpecificItem flag with an ItemId, an ItemType, rarity,
 * tag and alignment filters, a Weight, MaxPulls and an AmountMin to AmountMax range. The
 * list-valued filters are comma-separated strings split on commas not preceded by a backslash.
 * GetItemRarity parses integers, and the other four Get methods return raw string tokens. No
 * values are checked here, including whether AmountMin stays below AmountMax.
 */
namespace Pegasus.Model 
{
	using UnityEngine;



	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;

	using System;




	//------------------------------

	//	-GachaBox (GachaBox)



	public class GachaBox : IGedItem

	{

		public GachaBox()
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

		public bool SpecificItem

		{

			get;

			set;

		}

		public string ItemId

		{

			get;

			set;

		}

		public ItemType ItemType

		{

			get;

			set;

		}

		public string ItemRarity

		{ 

			get;

			set;

		}

		/// <summary>
		/// Tokens that fail int.TryParse become 0, so "1,2," gives [1,2,0]. A null ItemRarity
		/// throws at ToString.
		/// </summary>
		public int[] GetItemRarity()

		{

			string pegasusItemRarityString = ItemRarity.ToString();

			string[] pegasusItemRarityToken = System.Text.RegularExpressions.Regex.Split(pegasusItemRarityString, @"(?<!\\),");

			int[] pegasusItemRarityArray = new int[pegasusItemRarityToken.Length];

			for (int i = 0; i < pegasusItemRarityToken.Length; i++)

			{

				int output;

				int.TryParse(pegasusItemRarityToken[i], out output);

				pegasusItemRarityArray[i] = output;

			}

			return pegasusItemRarityArray;
		}

		public int Weight

		{

			get;

			set;

		}

		public int MaxPulls

		{

			get;

			set;

		}

		public int AmountMin

		{

			get;

			set;

		}

		public int AmountMax

		{

			get;

			set;

		}

		public string ItemTagInclude

		{ 

			get;

			set;

		}

		/// <summary>
		/// An empty ItemTagInclude yields one empty-string token rather than an empty array, so a
		/// check on Length alone sees one tag.
		/// </summary>
		public string[] GetItemTagInclude()

		{

			string rewardTagsString = ItemTagInclude.ToString();

			string[] rewardTagsToken = System.Text.RegularExpressions.Regex.Split(rewardTagsString, @"(?<!\\),");

			return rewardTagsToken;
		}

		public string ItemTagExclude

		{ 

			get;

			set;

		}

		/// <summary>
		/// Splits ItemTagExclude the same way. Tokens keep their spaces, so "a, b" gives "a" and "
		/// b", and a comparison against "b" would not match.
		/// </summary>
		public string[] GetItemTagExclude()

		{

			string rewardExcludeString = ItemTagExclude.ToString();

			string[] rewardExcludeToken = System.Text.RegularExpressions.Regex.Split(rewardExcludeString, @"(?<!\\),");

			return rewardExcludeToken;
		}

		public string AlignmentInclude

		{ 

			get;

			set;

		}

		/// <summary>
		/// Alignment filters come back as strings, not ints, unlike the int AlignmentId fields in
		/// the evolution records.
		/// </summary>
		public string[] GetAlignmentInclude()

		{

			string alignmentIncludeString = AlignmentInclude.ToString();

			string[] alignmentIncludeToken = System.Text.RegularExpressions.Regex.Split(alignmentIncludeString, @"(?<!\\),");

			return alignmentIncludeToken;
		}

		public string AlignmentExclude

		{ 

			get;

			set;

		}

		public string[] GetAlignmentExclude()

		{

			string alignmentExcludeString = AlignmentExclude.ToString();

			string[] alignmentExcludeToken = System.Text.RegularExpressions.Regex.Split(alignmentExcludeString, @"(?<!\\),");

			return alignmentExcludeToken;
		}
		#endregion


	}

}
