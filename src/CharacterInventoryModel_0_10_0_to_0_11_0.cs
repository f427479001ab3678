/*
 * Renames a character id inside a saved character inventory stored at 0.10.0, producing 0.11.0
 * data. For each non-null character, Id and VisualId are each compared to the old id and replaced
 * on an exact match. The model is then serialized and packed again.
 */
using System;
using Brivatec.Sdk;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;
using Pegasus.Model.Character;

public class CharacterInventoryModel_0_10_0_to_0_11_0 : IModelMigration<CharacterInventoryModel>
{
	private const string c_oldCharacterId = "0073_Character_Trixie";
	private const string c_newCharacterId = "0159_Character_TrixieDoll";

	public Version[] MigratesFrom
	{
		get
		{
			return new Version[] { new Version(0, 10, 0) };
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
		CharacterInventoryModel model = serializer.Deserialize<CharacterInventoryModel>(serializer.ExtractPayload(data));

		foreach (CharacterModel character in model.Inventory)
		{
			if (character == null)
			{
				continue;
			}

			// The two fields are tested separately. A character whose Id differs but whose
			// VisualId is the old id gets only VisualId rewritten, and the reverse holds too.
			if (character.Id == c_oldCharacterId)
			{
				character.Id = c_newCharacterId;
			}

			if (character.VisualId == c_oldCharacterId)
			{
				character.VisualId = c_newCharacterId;
			}
		}

		context.LoggingService.Info(() => "CharacterInventoryModel migration 0.10.0 -> 0.11.0, changing character ID from '" + c_oldCharacterId + "' to '" + c_newCharacterId + "'");

		return serializer.Pack(typeof(CharacterInventoryModel), serializer.Serialize(model));
	}
}
