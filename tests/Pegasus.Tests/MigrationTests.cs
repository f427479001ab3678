using System;
using System.IO;
using System.Linq;
using Brivatec.Sdk;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;
using Pegasus.Model.Character;
using QuareTor.Sdk;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Save-model migrations: a saved character inventory of data version 0.0.0 is migrated
    /// by ModelManager through ModelMigrationService (0.0.0 -> 0.10.0 -> 0.11.0) when the game loads it.
    /// </summary>
    [Collection("Engine")]
    public class MigrationTests
    {
        [Fact]
        public void AnOldSavedCharacterInventoryLoadsMigrated()
        {
            using (GameHarness first = new GameHarness().Start())
            {
                Assert.True(first.RunUntil(() => first.Model.CharacterInventoryDynamic.Ref != null, 500));
                long refId = first.Model.CharacterInventoryDynamic.RefId;
                first.Quit();

                // The save as a client before 0.10.0 wrote it: no VisualId.
                string file = Path.Combine(first.Folder, "Model" + refId + ".txt");
                ModelEnvelope envelope = ModelEnvelope.Load(File.ReadAllBytes(file));
                Assert.Equal("0.11.0", envelope.ModelVersion);
                JsonSerializer serializer = new JsonSerializer();
                CharacterInventoryModel saved = serializer.Deserialize<CharacterInventoryModel>(serializer.ExtractPayload(envelope.Payload));
                Assert.NotEmpty(saved.Inventory);
                saved.Inventory.ForEach(character => character.VisualId = null);
                File.WriteAllBytes(file, ModelEnvelope.Save(typeof(CharacterInventoryModel), "0.0.0", serializer.Pack(typeof(CharacterInventoryModel), serializer.Serialize(saved))));

                GameHarness second = new GameHarness(first.Folder).Start();
                CharacterInventoryModel loaded = null;
                second.GameManager.SubscribeToModelLoading(second.Model.CharacterInventoryDynamic, model => loaded = model);
                Assert.True(second.RunUntil(() => loaded != null, 500));
                Assert.Equal(saved.Inventory.Count, loaded.Inventory.Count);
                Assert.All(loaded.Inventory, character => Assert.Equal(character.Id, character.VisualId));
            }
        }

        [Fact]
        public void AChainWithAGapMarksTheDataWithTheVersionItReached()
        {
            ModelMigrationService service = new ModelMigrationService(new ModelMigrationContext(new JsonSerializer(), new UnityLoggingService("MigrationTests")))
                .WithModel<GappedModel>();
            ModelEnvelope envelope = new ModelEnvelope { ModelType = typeof(GappedModel), ModelVersion = "0.0.0", Payload = new byte[] { 0 } };

            Assert.True(service.MigrateIfNeeded(envelope));

            Assert.Equal(new byte[] { 1 }, envelope.Payload);
            Assert.Equal("0.1.0", envelope.ModelVersion);
        }

        /// <summary>A model whose migrations run 0.0.0 -> 0.1.0 and 0.2.0 -> 0.3.0, with no step from 0.1.0.</summary>
        public class GappedModel : Brivatec.Sdk.Model
        {
        }

        public class GappedModelFirstStep : IModelMigration<GappedModel>
        {
            public Version[] MigratesFrom => new[] { new Version(0, 0, 0) };
            public Version MigratesTo => new Version(0, 1, 0);
            public byte[] Migrate(byte[] data, IModelMigrationContext context) => new byte[] { 1 };
        }

        public class GappedModelLastStep : IModelMigration<GappedModel>
        {
            public Version[] MigratesFrom => new[] { new Version(0, 2, 0) };
            public Version MigratesTo => new Version(0, 3, 0);
            public byte[] Migrate(byte[] data, IModelMigrationContext context) => new byte[] { 3 };
        }
    }
}
