/*
 * Renames a character id throughout saved cashier reward data, migrating from the listed earlier
 * versions to 0.11.0. Migrate deserializes the unpacked payload, walks every reward item of every
 * reward entry, swaps the old id for the new one wherever it matches, and repacks the serialized
 * model.
 */
using System;
using Brivatec.Sdk;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;
using Pegasus.Model;

public class CashierModel_0_0_0_to_0_11_0 : IModelMigration<CashierModel>
{
	private const string c_oldCharacterId = "0073_Character_Trixie";
	private const string c_newCharacterId = "0159_Character_TrixieDoll";

	public Version[] MigratesFrom
	{
		get
		{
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
		CashierModel cashierProgression = serializer.Deserialize<CashierModel>(serializer.ExtractPayload(data));

		for (int i = 0; i < cashierProgression.RewardEntries.Count; i++)
		{
			RewardEntry rewardEntry = cashierProgression.RewardEntries[i];

			for (int j = 0; j < rewardEntry.RewardItems.Count; j++)
			{
				// Reward items without a character item are skipped entirely, so a matching
				// RewardId on such an item keeps the old id.
				if (rewardEntry.RewardItems[j].CharacterItem != null)
				{
					// Id, VisualId and RewardId are checked separately, so an item where only one
					// of them holds the old id gets only that field rewritten.
					if (rewardEntry.RewardItems[j].CharacterItem.Id == c_oldCharacterId)
					{
						rewardEntry.RewardItems[j].CharacterItem.Id = c_newCharacterId;
					}

					if (rewardEntry.RewardItems[j].CharacterItem.VisualId == c_oldCharacterId)
					{
						rewardEntry.RewardItems[j].CharacterItem.VisualId = c_newCharacterId;
					}

					if (rewardEntry.RewardItems[j].RewardId == c_oldCharacterId)
					{
						rewardEntry.RewardItems[j].RewardId = c_newCharacterId;
					}
				}
			}
		}

		context.LoggingService.Info(() => "CashierModel migration 0.0.0 -> 0.11.0, changing character IDs in reward entries from '" + c_oldCharacterId + "' to '" + c_newCharacterId + "'");

		return serializer.Pack(typeof(CashierModel), serializer.Serialize(cashierProgression));
	}
}
