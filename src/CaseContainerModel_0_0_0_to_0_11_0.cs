/*
 * Rewrites a renamed character id inside saved case progress, upgrading the data from any listed
 * earlier version straight to 0.11.0. Migrate unpacks and deserializes the payload, replaces each
 * exact match of the old id with the new one in every case's completed-mission targets and
 * remaining-targets list, then serializes and packs the model with its type.
 */
using System;
using Brivatec.Sdk;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;
using Pegasus.Model.Missions;

public class CaseContainerModel_0_0_0_to_0_11_0 : IModelMigration<CaseContainerModel>
{
	private const string c_oldCharacterId = "0073_Character_Trixie";
	private const string c_newCharacterId = "0159_Character_TrixieDoll";

	public Version[] MigratesFrom
	{
		get
		{
			// Version 0.10.0 is not listed, so data saved at that version is not handled by this
			// migration.
			return new Version[] { new Version(0, 0, 0), new Version(0, 6, 0), new Version(0, 7, 0), new Version(0, 8, 0), new Version(0, 9, 0) };
		}
	}

	public Version MigratesTo
	{
		get
		{
			return new Version(0, 11, 0);
		}
	}

	public byte[] Migrate(byte[] data, IModelMigrationContext context)
	{
		JsonSerializer serializer = (JsonSerializer)context.Serializer;
		CaseContainerModel caseContainerModel = serializer.Deserialize<CaseContainerModel>(serializer.ExtractPayload(data));

		for (int i = 0; i < caseContainerModel.CurrentCases.Count; i++)
		{
			CaseProgressionModel caseProgression = caseContainerModel.CurrentCases[i];

			// Null cases and null mission or target lists are skipped, not created. Only
			// string-equal matches change, so an id with different casing or extra text is left
			// untouched.
			if (caseProgression != null)
			{
				if (caseProgression.CompletedMissions != null)
				{
					for (int k = 0; k < caseProgression.CompletedMissions.Count; k++)
					{
						if (caseProgression.CompletedMissions[k].TargetId == c_oldCharacterId)
						{
							caseProgression.CompletedMissions[k].TargetId = c_newCharacterId;
						}
					}
				}

				if (caseProgression.PreviousRouteRemainingTargets != null)
				{
					for (int k = 0; k < caseProgression.PreviousRouteRemainingTargets.Count; k++)
					{
						if (caseProgression.PreviousRouteRemainingTargets[k] == c_oldCharacterId)
						{
							caseProgression.PreviousRouteRemainingTargets[k] = c_newCharacterId;
						}
					}
				}
			}
		}

		context.LoggingService.Info(() => "CaseContainerModel migration 0.0.0 -> 0.11.0, changing character ID from '" + c_oldCharacterId + "' to '" + c_newCharacterId + "'");

		return serializer.Pack(typeof(CaseContainerModel), serializer.Serialize(caseContainerModel));
	}
}
