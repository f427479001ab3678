/*
 * Reports a timed mission to analytics, either as a full snapshot of its fields or as the
 * per-field differences between an earlier copy and the live object. GetCopy builds that copy and
 * RecordChange compares it with the live object. Both hashing and matching go by RefId.
 * Participant lists are flattened into one semicolon-separated string, so they are recorded and
 * compared as a single value.
 */
using System.Linq;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Missions;

public class TimedMissionProgressModelAnalytics : Analyzable<TimedMissionProgress>
{
	public TimedMissionProgressModelAnalytics(TimedMissionProgress o) : base(o) {}

	/// <summary>
	/// Every field compared in RecordChange must be set here; a field left out would be compared
	/// against its default value.
	/// </summary>
	protected override TimedMissionProgress GetCopy(TimedMissionProgress o)
	{
		// MissionData is assigned by reference, so if the live object mutates it in place, the copy
		// sees the same values and no change is recorded for it. Participants is copied.
		return new TimedMissionProgress {
			RefId = o.RefId,
			IsStarted = o.IsStarted,
			IsCompleted = o.IsCompleted,
			IsCollected = o.IsCollected,
			IsRushed = o.IsRushed,
			StartTime = o.StartTime,
			CreationTime = o.CreationTime,
			Duration = o.Duration,
			ExpirationTime = o.ExpirationTime,
			MissionId = o.MissionId,
			MissionTartgetId = o.MissionTartgetId,
			TeamPower = o.TeamPower,
			LowBonusTarget = o.LowBonusTarget,
			HighBonusTarget = o.HighBonusTarget,
			MissionData = o.MissionData,
			Participants = o.Participants?.ToList(),
			MapCoordinateX = o.MapCoordinateX,
			MapCoordinateY = o.MapCoordinateY,
			RewardEntryId = o.RewardEntryId,
			RewardEntryIdLowBonus = o.RewardEntryIdLowBonus,
			RewardEntryIdHighBonus = o.RewardEntryIdHighBonus,
			EscalationChance = o.EscalationChance,
			EscalationResolved = o.EscalationResolved,
			EscalationType = o.EscalationType,
		};
	}
		
	/// <summary>
	/// The long RefId is truncated to int, so ids that differ only above the low 32 bits hash
	/// alike, while HasObject still tells them apart.
	/// </summary>
	protected override int HashCode()
	{
		return (int)actual.RefId;
	}
	
	/// <summary>
	/// A separate instance with the same RefId counts as the same object.
	/// </summary>
	protected override bool HasObject(TimedMissionProgress obj)
	{
		return obj.RefId == actual.RefId;
	}
	
	protected override void RecordSnapshot()
	{
		// Each field is recorded under a name prefixed with the type name; MissionData is reduced
		// to its Id and EscalationType to its name text.
		recordable.RecordField("TimedMissionProgress_RefId", actual.RefId);
		recordable.RecordField("TimedMissionProgress_IsStarted", actual.IsStarted);
		recordable.RecordField("TimedMissionProgress_IsCompleted", actual.IsCompleted);
		recordable.RecordField("TimedMissionProgress_IsCollected", actual.IsCollected);
		recordable.RecordField("TimedMissionProgress_IsRushed", actual.IsRushed);
		recordable.RecordField("TimedMissionProgress_StartTime", actual.StartTime);
		recordable.RecordField("TimedMissionProgress_CreationTime", actual.CreationTime);
		recordable.RecordField("TimedMissionProgress_Duration", actual.Duration);
		recordable.RecordField("TimedMissionProgress_ExpirationTime", actual.ExpirationTime);
		recordable.RecordField("TimedMissionProgress_MissionId", actual.MissionId);
		recordable.RecordField("TimedMissionProgress_MissionTartgetId", actual.MissionTartgetId);
		// These three are boxed to object for the snapshot, while RecordChange compares them as
		// int casts.
		recordable.RecordField("TimedMissionProgress_TeamPower", (object)actual.TeamPower);
		recordable.RecordField("TimedMissionProgress_LowBonusTarget", (object)actual.LowBonusTarget);
		recordable.RecordField("TimedMissionProgress_HighBonusTarget", (object)actual.HighBonusTarget);
		// MissionData must be non-null here, since its Id is read directly.
		recordable.RecordField("TimedMissionProgress_MissionData_Id", actual.MissionData.Id);
		// Participants must be non-null, because GetParticipants reads its Count.
		recordable.RecordField("TimedMissionProgress_Participants", GetParticipants(actual));
		recordable.RecordField("TimedMissionProgress_MapCoordinateX", actual.MapCoordinateX);
		recordable.RecordField("TimedMissionProgress_MapCoordinateY", actual.MapCoordinateY);
		recordable.RecordField("TimedMissionProgress_RewardEntryId", actual.RewardEntryId);
		recordable.RecordField("TimedMissionProgress_RewardEntryIdLowBonus", actual.RewardEntryIdLowBonus);
		recordable.RecordField("TimedMissionProgress_RewardEntryIdHighBonus", actual.RewardEntryIdHighBonus);
		recordable.RecordField("TimedMissionProgress_EscalationChance", actual.EscalationChance);
		recordable.RecordField("TimedMissionProgress_EscalationResolved", actual.EscalationResolved);
		recordable.RecordField("TimedMissionProgress_EscalationType", actual.EscalationType.ToString());
	}
	
	protected override void RecordChange()
	{
		// RefId is not compared; it is attached once, at the end, if any record was made.
		recordable.RecordChange("TimedMissionProgress_IsStarted", copy.IsStarted, actual.IsStarted);
		recordable.RecordChange("TimedMissionProgress_IsCompleted", copy.IsCompleted, actual.IsCompleted);
		recordable.RecordChange("TimedMissionProgress_IsCollected", copy.IsCollected, actual.IsCollected);
		recordable.RecordChange("TimedMissionProgress_IsRushed", copy.IsRushed, actual.IsRushed);
		recordable.RecordChange("TimedMissionProgress_StartTime", copy.StartTime, actual.StartTime);
		recordable.RecordChange("TimedMissionProgress_CreationTime", copy.CreationTime, actual.CreationTime);
		recordable.RecordChange("TimedMissionProgress_Duration", copy.Duration, actual.Duration);
		recordable.RecordChange("TimedMissionProgress_ExpirationTime", copy.ExpirationTime, actual.ExpirationTime);
		recordable.RecordChange("TimedMissionProgress_MissionId", copy.MissionId, actual.MissionId);
		recordable.RecordChange("TimedMissionProgress_MissionTartgetId", copy.MissionTartgetId, actual.MissionTartgetId);
		recordable.RecordChange("TimedMissionProgress_TeamPower", (int)copy.TeamPower, (int)actual.TeamPower);
		recordable.RecordChange("TimedMissionProgress_LowBonusTarget", (int)copy.LowBonusTarget, (int)actual.LowBonusTarget);
		recordable.RecordChange("TimedMissionProgress_HighBonusTarget", (int)copy.HighBonusTarget, (int)actual.HighBonusTarget);
		recordable.RecordChange("TimedMissionProgress_MissionData_Id", copy.MissionData.Id, actual.MissionData.Id);
		recordable.RecordChange("TimedMissionProgress_Participants", GetParticipants(copy), GetParticipants(actual));
		recordable.RecordChange("TimedMissionProgress_MapCoordinateX", copy.MapCoordinateX, actual.MapCoordinateX);
		// Map coordinates and escalation chance get a delta entry as well as a change entry, so
		// the numeric difference is reported too.
		recordable.RecordDelta("TimedMissionProgress_MapCoordinateX", copy.MapCoordinateX, actual.MapCoordinateX);
		recordable.RecordChange("TimedMissionProgress_MapCoordinateY", copy.MapCoordinateY, actual.MapCoordinateY);
		recordable.RecordDelta("TimedMissionProgress_MapCoordinateY", copy.MapCoordinateY, actual.MapCoordinateY);
		recordable.RecordChange("TimedMissionProgress_RewardEntryId", copy.RewardEntryId, actual.RewardEntryId);
		recordable.RecordChange("TimedMissionProgress_RewardEntryIdLowBonus", copy.RewardEntryIdLowBonus, actual.RewardEntryIdLowBonus);
		recordable.RecordChange("TimedMissionProgress_RewardEntryIdHighBonus", copy.RewardEntryIdHighBonus, actual.RewardEntryIdHighBonus);
		recordable.RecordChange("TimedMissionProgress_EscalationChance", copy.EscalationChance, actual.EscalationChance);
		recordable.RecordDelta("TimedMissionProgress_EscalationChance", copy.EscalationChance, actual.EscalationChance);
		recordable.RecordChange("TimedMissionProgress_EscalationResolved", copy.EscalationResolved, actual.EscalationResolved);
		// The enum is compared by its name text.
		recordable.RecordChange("TimedMissionProgress_EscalationType", copy.EscalationType.ToString(), actual.EscalationType.ToString());

		// This check runs after every comparison, so the RefId is added only when some record was
		// made above, tying those records to this mission.
		if (recordable.HasRecords)
		{
			recordable.RecordField("TimedMissionProgress_RefId", actual.RefId);
		}
	}
	
	/// <summary>
	/// Appends each nonzero id followed by a semicolon: [5, 0, 7] gives "5;7;" and an empty list
	/// gives an empty string. Because zeros are skipped, [5, 0] and [5] produce the same text and
	/// do not register as a change.
	/// </summary>
	private string GetParticipants(TimedMissionProgress model)
	{
		string output = string.Empty;
		
		for(int i = 0; i < model.Participants.Count; ++i)
		{
				if (model.Participants[i] != 0)
					output += model.Participants[i] + ";";
		}
		
		return output;
	}
}
