using System.IO;
using System.Linq;
using Brivatec.Sdk;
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
    }
}
