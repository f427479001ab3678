/*
 * Holds one record that pairs an AlignmentId with a RarityRange string, which GetRarityRange turns
 * into integers. EvolutionMaterialsList lets a list of these pass where IBrivatecSerializable is
 * required.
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

	//	-EvolutionMaterials (EvolutionMaterials)



	public class EvolutionMaterials : IGedItem

	{

		public EvolutionMaterials()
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

		public int AlignmentId

		{

			get;

			set;

		}

		public string RarityRange

		{ 

			get;

			set;

		}

		/// <summary>
		/// Returns each listed value rather than the span between two ends, so "1,3" gives [1,3],
		/// not [1,2,3]. Bad tokens become 0, and a null RarityRange throws at ToString.
		/// </summary>
		public int[] GetRarityRange()

		{

			string rarityString = RarityRange.ToString();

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
		#endregion

	}



	public class EvolutionMaterialsList : List<EvolutionMaterials>, IBrivatecSerializable

	{

		public EvolutionMaterialsList() : base() {}

		public EvolutionMaterialsList(List<EvolutionMaterials> subject ) : base( subject ) {}

	}

}
