using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary>
	/// The player's side of the social (underfire) missions: the shared missions joined or watched,
	/// and the reward entries handed out when each one was collected.
	/// </summary>
	public class SocialMissionsModel : Brivatec.Sdk.Model
	{
		/// <summary>
		/// Ids of the underfire shared models; an id is added when a join or watch is confirmed and
		/// removed when the mission is collected, cancelled or pruned.
		/// </summary>
		public List<Guid> UnderfireMissions = new List<Guid>();

		/// <summary>
		/// Mission id to the ids of the reward entries given when it was collected.
		/// </summary>
		public Dictionary<Guid, List<long>> UnderfireRewardEntries = new Dictionary<Guid, List<long>>();

		public SocialMissionsModel()
		{
		}

		public void Init(ModelCommandContext context)
		{
			UnderfireMissions = new List<Guid>();
			UnderfireRewardEntries = new Dictionary<Guid, List<long>>();
		}
	}
}
