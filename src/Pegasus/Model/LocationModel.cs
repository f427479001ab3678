/*
 * Holds per-slot character info, the player's current location id and an analytics view. Init sets
 * the starting location from content data.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model
{
	public class LocationModel : Brivatec.Sdk.Model, IAnalyzable
	{
		public Dictionary<int, PlayerInfo> Characters = new Dictionary<int, PlayerInfo>();

		public string CurrentLocationId = null;

		public enum LocationRole
		{
			Undefined = -1,
			SoloMission = 1,
			FTUEMission = 2,
		};

		public LocationModel()
		{
		}

		public void Init(ModelCommandContext context)
		{ 
			List<MapLocations> mapLocationList = context.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList");

			// Picks the first content entry that is unlocked at start and is a real location. If
			// none matches, Find returns null and reading Id throws.
			string startingLocationId = mapLocationList.Find(location => location.LockedAtStart == false && location.NotALocation == false).Id;
			CurrentLocationId = startingLocationId;
		}

		public IEmitsRecords GetAnalyticsView()
		{
			return new LocationModelAnalytics(this);
		}

		public class PlayerInfo
		{
			public Guid PlayerId;
			public bool isNPC;
			public LocationRole Role;

			public long MissionRefId;
			public string NPCCharacterId;
			public bool MissionStarted;

			public PlayerInfo()
			{
			}
		}
	}
}
