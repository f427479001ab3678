/*
 * Upgrades a single saved character from the listed pre-0.10.0 versions to 0.10.0 by copying its
 * Id into VisualId, then serializing and packing it again. The log message carries the resulting
 * id.
 */
using System;
using Brivatec.Sdk;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;
using Pegasus.Model.Character;

public class CharacterModel_0_0_0_to_0_10_0 : IModelMigration<CharacterModel>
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

		CharacterModel model = serializer.Deserialize<CharacterModel>(serializer.ExtractPayload(data));
		// Any VisualId already present in the data is overwritten.
		model.VisualId = model.Id;

		context.LoggingService.Info(() => "Pre 0.10.0 CharacterModel migration to 0.10.0, setting VisualId to " + model.VisualId);

		return serializer.Pack(typeof(CharacterModel), serializer.Serialize(model));
	}
}
