/*
 * Holds one curve record made of a Formula string and a Variables string; nothing here evaluates
 * the formula. GetVariables splits Variables on commas not preceded by a backslash and returns the
 * raw tokens, spaces and backslashes included. An empty Variables gives one empty token, and a
 * null one throws at ToString.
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

	//	-Curves (Curves)



	public class Curves : IGedItem

	{

		public Curves()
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

		public string Formula

		{

			get;

			set;

		}

		public string Variables

		{ 

			get;

			set;

		}

		public string[] GetVariables()

		{

			string variablesString = Variables.ToString();

			string[] variablesToken = System.Text.RegularExpressions.Regex.Split(variablesString, @"(?<!\\),");

			return variablesToken;
		}
		#endregion

	}



	public class CurvesList : List<Curves>, IBrivatecSerializable

	{

		public CurvesList() : base() {}

		public CurvesList(List<Curves> subject ) : base( subject ) {}

	}

}
