/*
 * Root model of the game save and its entry point into the SDK. It declares the content types to
 * load and how each is deserialized. It lists the sub-models it holds directly and the dynamic
 * ones it references by ModelRef, and exposes its game code, version and support definitions.
 * CreateSession builds a migration service for saved model types and passes it, along with the
 * serializer, content definitions and a factory for new PegasusModel instances, to a GameManager
 * that it returns as the session.
 */
using System;
using System.Text;

using Brivatec.Sdk;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;
using Brivatec.Sdk.Client.Localization;

using Pegasus.Model.Missions;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.Model.Discovery;
using Pegasus.Model.Shop;
using Pegasus.Model.Support;
using Pegasus.Model.Content;
using Pegasus.Model.FirstTimeUserExperience;

namespace Pegasus.Model
{
    public class PegasusModel : PrimaryModel, IClientGameEntryPoint, IGameEntryPoint
    {
        /// <summary>
        /// Returned by GameCode.
        /// </summary>
        private static readonly string TitleCode = string.Intern("G04");
        /// <summary>
        /// Returned by Version.
        /// </summary>
        private static readonly Version ModelVersion = new Version(1, 1, 1);

        /// <summary>
        /// One JSON serializer shared by the content deserializers, the migration context and the
        /// GameManager. The field is public and not readonly, so a reassignment changes what the
        /// lambdas use from then on.
        /// </summary>
        public static ISerializer _serializer = new JsonSerializer();

        /// <summary>
        /// Each entry maps a content type name to its load side, Server or Client, and to a
        /// deserializer. Most type names come from typeof(...).Name, so renaming a class changes
        /// the key its content is stored under; the array types give names such as "AssetBundle[]".
        /// The asset bundle entries build a new JsonSerializer instead of using the shared one.
        /// </summary>
        private static readonly ContentDefinition[] _contentDefinitions = {
            new ContentDefinition {
                // This content is deserialized with type information read from the data instead of
                // a fixed target type.
                Type = "BinaryGed",
                Load = ContentLoad.Server,
                Deserialize = (byte[] data, IContentManager contentManager) => _serializer.DeserializeWithType<Object>(data)
            },
            new ContentDefinition {
                Type = "BinaryLocalizationData",
                Load = ContentLoad.Server,
                Deserialize = (byte[] data, IContentManager contentManager) => LocalizationReader.Read(Encoding.UTF8.GetString(data))
            },
            new ContentDefinition {
                Type = typeof(LeaderboardDiscovery).Name,
                Load = ContentLoad.Client,
                Deserialize = (byte[] data, IContentManager contentManager) => _serializer.Deserialize<LeaderboardDiscovery>(data)
            },
            new ContentDefinition {
                Type = typeof(PlayerDataInfoDiscovery).Name,
                Load = ContentLoad.Client,
                Deserialize = (byte[] data, IContentManager contentManager) => _serializer.Deserialize<PlayerDataInfoDiscovery>(data)
            },
            new ContentDefinition {
                Type = typeof(PlayerCharacterDiscovery).Name,
                Load = ContentLoad.Client,
                Deserialize = (byte[] data, IContentManager contentManager) => _serializer.Deserialize<PlayerCharacterDiscovery>(data)
            },
            new ContentDefinition {
                Type = typeof(UnderfireMissionDiscovery).Name,
                Load = ContentLoad.Client,
                Deserialize = (byte[] data, IContentManager contentManager) => _serializer.Deserialize<UnderfireMissionDiscovery>(data)
            },
            new ContentDefinition {
                Type = typeof(GuildDiscovery).Name,
                Load = ContentLoad.Client,
                Deserialize = (byte[] data, IContentManager contentManager) => _serializer.Deserialize<GuildDiscovery>(data)
            },

            new ContentDefinition {
                Type = typeof(ShopConfig).Name,
                Load = ContentLoad.Server,
                Deserialize = (byte[] data, IContentManager contentManager) => _serializer.Deserialize<ShopConfig>(data)
            },

            // Client asset bundle loading
            new ContentDefinition {
                Type = typeof(AssetBundleCollection[]).Name,
                Load = ContentLoad.Client,
                Deserialize = (byte[] data, IContentManager contentManager) => new JsonSerializer().DeserializeList<AssetBundleCollection>(data).ToArray()
            },
            new ContentDefinition {
                Type = typeof(AssetBundle[]).Name,
                Load = ContentLoad.Client,
                Deserialize = (byte[] data, IContentManager contentManager) => new JsonSerializer().DeserializeList<AssetBundle>(data).ToArray()
            },
        };

        /// <summary>
        /// Registers a single support view, "Currencies", served by SupportViews.GetCurrenciesView.
        /// </summary>
        private static readonly SupportViewDefinition[] s_supportViewDefinitions =
        {
            new SupportViewDefinition {
                Name = "Currencies",
                GetView = SupportViews.GetCurrenciesView,
            }
        };

        public enum CombatMissionType
        {
            /// <summary>
            /// Unknown is -1, which keeps the real battle types at fixed values from 0.
            /// </summary>
            Unknown = -1,
            SoloClueMission = 0,
            CaseFileMission = 1,
            DailyDungeon = 2,
            FTUEBattle = 3,
            Debug = 4
        }

        public PlayerModel Player;
        public SettingsModel Settings;
        public CashierModel Cashier;

        public ModelRef<ShopModel> ShopModelDynamic;
        public ModelRef<SoftSubscriptionsModel> SoftSubscriptionsModelDynamic;

        public ModelRef<GachaModel> Gacha;

        public BlackboardModel Blackboard;

        public CombatModel Combat;

        public ModelRef<CharacterInventoryModel> CharacterInventoryDynamic;
        public ModelRef<XpItemInventoryModel> XpItemInventoryDynamic;
        public ModelRef<MemoryInventoryModel> MemoryInventoryDynamic;
        public ModelRef<EvolutionMaterialContainerModel> EvolutionMaterialsDynamic;
        
        public ModelRef<TimedMissionModel> TimedMissionsDynamic;
        public ModelRef<CaseContainerModel> CaseContainerDynamic;
        public ModelRef<DailyDungeonModel> DailyDungeonDynamic;
        public ModelRef<LocationModel> LocationModelDynamic;
        public ModelRef<EvidenceModel> EvidenceModelDynamic;
        public ModelRef<SoloClueModel> SoloClueModelDynamic;
        public ModelRef<SocialMissionsModel> SocialMissonsModelDynamic;

        public ModelRef<FTUEModel> FTUEModelDynamic;
        public ModelRef<FTUEBattlesModel> FTUEBattlesModelDynamic;
        
        public CombatMissionType CurrentBattleType;
        public long CurrentBattleRefId;

        public string CurrentBattleScene;

        /// <summary>
        /// Returns the sub-models held directly in this model. The ModelRef sub-models are reported
        /// separately by GetDynamicRefs.
        /// </summary>
        public override Brivatec.Sdk.Model[] GetModels()
        {
            return new Brivatec.Sdk.Model[] {
                Player, Settings, Cashier, Combat, Blackboard
            };
        }

        /// <summary>
        /// Lists all sixteen ModelRef fields. A new dynamic sub-model that is left out of this
        /// array is not reported by this method.
        /// </summary>
        public override ModelRef[] GetDynamicRefs()
        {
            return new ModelRef[]
            {
                CharacterInventoryDynamic,
                XpItemInventoryDynamic,
                MemoryInventoryDynamic,
                Gacha,
                TimedMissionsDynamic,
                CaseContainerDynamic,
                EvolutionMaterialsDynamic,
                DailyDungeonDynamic,
                LocationModelDynamic,
                EvidenceModelDynamic,
                SoloClueModelDynamic,
                ShopModelDynamic,
                SoftSubscriptionsModelDynamic,
                FTUEModelDynamic,
                FTUEBattlesModelDynamic,
                SocialMissonsModelDynamic
            };
        }

        #region IClientGameEntryPoint
        // The entry-point members are not saved with the model.
        [Newtonsoft.Json.JsonIgnore]
        public string GameCode
        {
            get
            {
                return TitleCode;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Version Version
        {
            get
            {
                return ModelVersion;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ContentDefinition[] ContentDefinitions
        {
            get
            {
                // The same static array that CreateSession passes to the GameManager.
                return _contentDefinitions;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public SupportViewDefinition[] SupportViewDefinitions
        {
            get
            {
                // CreateSession passes this property to the GameManager; it returns the static
                // array.
                return s_supportViewDefinitions;
            }
        }
        #endregion

        #region IGameEntryPoint
        /// <summary>
        /// Builds the support search parameters. Level is always added, and Name only when it is
        /// not null. A null player model yields an empty dictionary.
        /// </summary>
        private static SupportSearchIndexDefinition s_searchIndexDefinition = new SupportSearchIndexDefinition
        {
            GetParameters = (primary) => {
                var playerModel = (primary as PegasusModel).Player;

                var data = new System.Collections.Generic.Dictionary<string, string>();

                if (playerModel == null) return data;

                data.Add("Level", playerModel.Level.ToString());

                if(playerModel.Name != null) {
                    data.Add("Name", playerModel.Name.ToString());
                }

                return data;
            }
        };

        public IGameSession CreateSession(CreateSessionContext context)
        {
            // Old saves of these types are migrated on load by the migration classes in this
            // assembly. The client passes no logging service, so migrations log through Unity's.
            ILoggingService log = context.LoggingService ?? new QuareTor.Sdk.UnityLoggingService("ModelMigration");
            // Registers eight model types, the root and seven others, with the migration service.
            ModelMigrationService migrationService = new ModelMigrationService(new ModelMigrationContext(_serializer, log))
                .WithModel<PegasusModel>()
                .WithModel<PlayerModel>()
                .WithModel<CashierModel>()
                .WithModel<CharacterInventoryModel>()
                .WithModel<CharacterModel>()
                .WithModel<CaseContainerModel>()
                .WithModel<LocationModel>()
                .WithModel<FTUEModel>();

            // NOTE: Create a new game manager passing in it's dependancies
            var gameManager = new Brivatec.Sdk.GameManager(
                _serializer,
                _contentDefinitions,
                SupportViewDefinitions,
                s_searchIndexDefinition,
                () => new PegasusModel(),
                context,
                migrationService);

            // The GameManager itself is returned as the session.
            return gameManager;
        }
        #endregion
    }
}
