/*
 * Gives each character in a saved inventory a VisualId equal to its Id, upgrading data from the
 * listed pre-0.10.0 versions to 0.10.0. Inventory data saved at 0.10.0 is covered by the 0.10.0 to
 * 0.11.0 inventory migration instead.
 */
using System;
using Brivatec.Sdk;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;
using Pegasus.Model.Character;

public class CharacterInventoryModel_0_0_0_to_0_10_0 : IModelMigration<CharacterInventoryModel>
{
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
			return new Version(0, 10, 0);
		}
	}

	public byte[] Migrate(byte[] data, IModelMigrationContext context)
	{
		JsonSerializer serializer = (JsonSerializer)context.Serializer;
		CharacterInventoryModel model = serializer.Deserialize<CharacterInventoryModel>(serializer.ExtractPayload(data));

		foreach (CharacterModel character in model.Inventory)
		{
			if (character == null)
			{
				continue;
			}
			// Any VisualId already present is overwritten. Null inventory slots are skipped above.
			character.VisualId = character.Id;
		}

		context.LoggingService.Info(() => "Pre 0.10.0 CharacterInventoryModel migration to 0.10.0, setting VisualId to CharacterModels");

		return serializer.Pack(typeof(CharacterInventoryModel), serializer.Serialize(model));
	}
}
