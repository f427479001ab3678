/*
 * Holds three keyed value maps (long, FixedPoint and string) on a model and supplies an analytics
 * view over them. Init must run before any Add call, since the maps start out null. Each Add call
 * inserts a new key or overwrites the value already stored under it.
 */
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Brivatec.Sdk.Math;

namespace Pegasus.Model
{
	public class BlackboardModel : Brivatec.Sdk.Model, IAnalyzable
	{
		/// <summary>
		/// Key pattern for team slots, team index first and slot index second: team 2, slot 0
		/// becomes Team_2.Slot_0.
		/// </summary>
		public const string TeamContentsEntryFormat = "Team_{0}.Slot_{1}";

		public Dictionary<string, long> LongValues;
		public Dictionary<string, FixedPoint> FixedPointValues;
		public Dictionary<string, string> StringValues;

		public void Init()
		{
			LongValues = new Dictionary<string, long>();
			FixedPointValues = new Dictionary<string, FixedPoint>();
			StringValues = new Dictionary<string, string>();
		}

		public void AddLong(string key, long value)
		{
			if (LongValues.ContainsKey(key))
			{
				LongValues[key] = value;
			}
			else
			{
				LongValues.Add(key, value);
			}
		}

		public void AddFixedPoint(string key, FixedPoint value)
		{
			FixedPointValues[key] = value;
		}

		public void AddString(string key, string value)
		{
			StringValues[key] = value;
		}

		public IEmitsRecords GetAnalyticsView()
		{
			return new BlackboardModelAnalytics(this);
		}
	}
}
