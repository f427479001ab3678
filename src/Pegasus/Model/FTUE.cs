/*
 * Holds one FTUE record: target, scene and context strings, pre-runner and post-runner names,
 * display settings, delay values and boolean flags. All fields are plain settable values. Nothing
 * here runs these records, orders them or checks that the names they refer to exist. FTUEList lets
 * a list of these pass where IBrivatecSerializable is required.
 */
namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;





	//------------------------------

	//	-FTUE (FTUE)



	public class FTUE : IGedItem

	{

		public FTUE()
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

		public string FTUEControl

		{

			get;

			set;

		}

		public string Target

		{

			get;

			set;

		}

		public string SceneName

		{

			get;

			set;

		}

		public string Context

		{

			get;

			set;

		}

		public string SpecialCondition

		{

			get;

			set;

		}

		public string PreRunner

		{

			get;

			set;

		}

		public string PostRunner

		{

			get;

			set;

		}

		public string TextDeliveryType

		{

			get;

			set;

		}

		public string AnchorDirection

		{

			get;

			set;

		}

		public int Offset

		{

			get;

			set;

		}

		/// <summary>
		/// A float with no clamping here, so values outside 0 to 1 are stored as given.
		/// </summary>
		public float ScrimOpacity

		{

			get;

			set;

		}

		public int DelayIntroMS

		{

			get;

			set;

		}

		public int DelayInteractionMS

		{

			get;

			set;

		}

		public int DelayOutroMS

		{

			get;

			set;

		}

		public bool AutomaticTransition

		{

			get;

			set;

		}

		public bool DontClear

		{

			get;

			set;

		}

		public string ScriptID

		{

			get;

			set;

		}

		public string SafetyCheck

		{

			get;

			set;

		}

		public int NarrativeID

		{

			get;

			set;

		}

		public bool IsCheckpoint

		{

			get;

			set;

		}

		public bool ShouldPreventRollback

		{

			get;

			set;

		}

		public bool ShouldEnableSyntheticDifficulty

		{

			get;

			set;

		}
		#endregion

	}



	public class FTUEList : List<FTUE>, IBrivatecSerializable

	{

		public FTUEList() : base() {}

		public FTUEList(List<FTUE> subject ) : base( subject ) {}

	}

}
