using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brivatec.Sdk;
using Brivatec.Sdk.Communication;
using Brivatec.Sdk.Math;
using Brivatec.Sdk.Serializers;
using Pegasus.Model;
using Pegasus.Model.Guilds;
using QuareTor.Sdk;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The Brivatec SDK's rules the jobs rest on: fixed-point arithmetic, the serializer's typed
    /// packages, model envelopes, the session host's load/save, content, the message framing and
    /// the command pipeline's sequencing, acknowledgement and resend.
    /// </summary>
    [Collection("Engine")]
    public class SdkTests
    {
        // --- FixedPoint ---------------------------------------------------------------------------

        [Fact]
        public void FixedPointRoundsHalvesAwayFromZero()
        {
            Assert.Equal((FixedPoint)3, FixedPoint.Round(2.5));
            Assert.Equal((FixedPoint)(-3), FixedPoint.Round(-2.5));
            Assert.Equal((FixedPoint)2, FixedPoint.Round(2.49));
            Assert.Equal((FixedPoint)(-2), FixedPoint.Round(-2.49));
        }

        [Fact]
        public void FixedPointToIntAndDivisionTruncateTowardZero()
        {
            Assert.Equal(-1, (int)(FixedPoint)(-1.75));
            Assert.Equal(FixedPoint.FromRaw(-21845), (FixedPoint)(-1) / (FixedPoint)3);
            Assert.Throws<DivideByZeroException>(() => (FixedPoint)1 / FixedPoint.Zero);
        }

        [Fact]
        public void FixedPointMultipliesExactlyRoundingDownAndHoldsMillisecondTimes()
        {
            Assert.Equal((FixedPoint)3.375, (FixedPoint)1.5 * (FixedPoint)2.25);
            Assert.Equal(-1L, (FixedPoint.FromRaw(-1) * FixedPoint.FromRaw(1)).Value);
            // An hour in milliseconds per half-minute rate, as the timed-mission rush price uses it.
            Assert.Equal(120, (int)((FixedPoint)3600000L / (60 * 1000 * (FixedPoint)0.5)));
        }

        [Fact]
        public void FixedPointIsAPlainJsonNumberThatReadsBackToTheSameBits()
        {
            JsonSerializer serializer = new JsonSerializer();
            FixedPoint tenth = 0.1f;

            byte[] json = serializer.Serialize(new[] { tenth, (FixedPoint)1.5 });
            Assert.Equal("[0.100006103515625,1.5]", Encoding.UTF8.GetString(json));
            Assert.Equal(tenth.Value, serializer.Deserialize<FixedPoint[]>(json)[0].Value);
            Assert.Equal((FixedPoint)2, serializer.Deserialize<FixedPoint>(Encoding.UTF8.GetBytes("2")));
        }

        // --- JsonSerializer ----------------------------------------------------------------------

        [Fact]
        public void ATypedPackageNamesTheTypeAndReadsBackTheConcreteCommand()
        {
            JsonSerializer serializer = new JsonSerializer();
            PlayerModel player = new PlayerModel { RefId = 42 };

            byte[] data = serializer.SerializeWithType(new SetNameCommand(player, "Ann"));
            Assert.StartsWith("{\"$type\":\"Pegasus.Model.SetNameCommand\",\"$value\":", Encoding.UTF8.GetString(data));

            SetNameCommand command = Assert.IsType<SetNameCommand>(serializer.DeserializeWithType<ModelCommand>(data));
            Assert.Equal("Ann", command.Name);
            Assert.Equal(42, command.Player.RefId);

            object[] mixed = serializer.DeserializeWithType<object[]>(serializer.SerializeWithType(new object[] { new GuildFullCommand { GuildId = Guid.Empty }, 3L }));
            Assert.IsType<GuildFullCommand>(mixed[0]);
        }

        [Fact]
        public void ATypedPackageIsReadWhateverItsOrderAndRefusedWithoutItsType()
        {
            JsonSerializer serializer = new JsonSerializer();

            SetNameCommand command = serializer.DeserializeWithType<SetNameCommand>(Encoding.UTF8.GetBytes("{\"$value\":{\"Name\":\"Bo\"},\"$type\":\"Pegasus.Model.SetNameCommand\"}"));
            Assert.Equal("Bo", command.Name);

            Assert.Throws<SdkSerializerException>(() => serializer.DeserializeWithType<object>(Encoding.UTF8.GetBytes("{\"$value\":{}}")));
            Assert.Throws<SdkSerializerException>(() => serializer.DeserializeWithType<object>(Encoding.UTF8.GetBytes("{\"$type\":\"No.Such.Type\",\"$value\":{}}")));
        }

        [Fact]
        public void PackWrapsAPayloadAsItIsAndExtractPayloadGivesItBack()
        {
            JsonSerializer serializer = new JsonSerializer();

            byte[] package = serializer.Pack(typeof(PlayerModel), Encoding.UTF8.GetBytes("{}"));
            Assert.Equal("{\"$type\":\"Pegasus.Model.PlayerModel\",\"$value\":{}}", Encoding.UTF8.GetString(package));
            Assert.IsType<PlayerModel>(serializer.DeserializeWithType<Brivatec.Sdk.Model>(package));
            Assert.Equal("{\"Level\":3}", Encoding.UTF8.GetString(serializer.ExtractPayload(Encoding.UTF8.GetBytes("{\"$type\":\"X\",\"$value\":{\"Level\":3}}"))));
        }

        // --- ModelEnvelope ------------------------------------------------------------------------

        [Fact]
        public void AnEnvelopeKeepsTypeVersionAndPayload()
        {
            byte[] payload = Encoding.UTF8.GetBytes("{\"Level\":3}");
            byte[] saved = ModelEnvelope.Save(typeof(PlayerModel), "1.1.1", payload);

            Assert.Equal(0, saved[13]);
            ModelEnvelope loaded = ModelEnvelope.Load(saved);
            Assert.False(loaded.IsLegacyData);
            Assert.Equal(typeof(PlayerModel), loaded.ModelType);
            Assert.Equal("1.1.1", loaded.ModelVersion);
            Assert.Equal(payload, loaded.Payload);
        }

        [Fact]
        public void DataWithoutAnEnvelopeLoadsAsLegacyVersionZero()
        {
            byte[] plain = Encoding.UTF8.GetBytes("{\"$type\":\"Pegasus.Model.PegasusModel\",\"$value\":{}}");

            ModelEnvelope loaded = ModelEnvelope.Load(plain, typeof(PegasusModel));

            Assert.True(loaded.IsLegacyData);
            Assert.Equal("0.0.0", loaded.ModelVersion);
            Assert.Equal(typeof(PegasusModel), loaded.ModelType);
            Assert.Same(plain, loaded.Payload);

            byte[] shortPlain = Encoding.UTF8.GetBytes("{}");
            Assert.Same(shortPlain, ModelEnvelope.Load(shortPlain, typeof(PegasusModel)).Payload);
        }

        [Fact]
        public void AnEnvelopeLargerThanTheBuildersFirstBufferSavesAndLoadsBack()
        {
            byte[] payload = Enumerable.Repeat((byte)7, 600 * 1024).ToArray();

            Assert.Equal(payload, ModelEnvelope.Load(ModelEnvelope.Save(typeof(PlayerModel), "1.1.1", payload)).Payload);
        }

        [Fact]
        public void AnEnvelopeOfANewerVersionIsRefused()
        {
            byte[] saved = ModelEnvelope.Save(typeof(PlayerModel), "1.1.1", new byte[] { 1 });
            saved[13] = 1;

            Assert.Throws<InvalidOperationException>(() => ModelEnvelope.Load(saved));
        }

        // --- ModelManager through the session host -----------------------------------------------

        [Fact]
        public void EmptyPrimaryDataMakesANewPlayerWhoseSaveLoadsBack()
        {
            ModelSession s = ModelSession.NewPlayer();
            s.Run(new SetNameCommand(s.Model.Player, "Ann"));

            ModelSession reloaded = s.SaveAndReload();

            Assert.NotSame(s.Model, reloaded.Model);
            Assert.Equal("Ann", reloaded.Model.Player.Name);
            Assert.Equal(s.Model.Player.RefId, reloaded.Model.Player.RefId);
            Assert.Equal(new[] { "0001_Character_Alpha", "0002_Character_Beta" }, reloaded.Model.CharacterInventoryDynamic.Ref.Inventory.Select(c => c.Id));
            Assert.Equal(s.Model.RunningRefId, reloaded.Model.RunningRefId);

            // Commands keep working on the loaded models, reached through their RefIds.
            reloaded.Run(new SetNameCommand(reloaded.Model.Player, "Bo"));
            Assert.Equal("Bo", reloaded.Model.Player.Name);
        }

        [Fact]
        public void TheHostRunsASerializedCommandButRefusesATrustedOne()
        {
            ModelSession s = ModelSession.NewPlayer();
            JsonSerializer serializer = new JsonSerializer();

            s.Host.ExecuteCommand(s.Context, s.Time, serializer.SerializeWithType(new SetNameCommand(s.Model.Player, "Cy")));
            Assert.Equal("Cy", s.Model.Player.Name);

            GuildFullCommand trusted = new GuildFullCommand { GuildId = Guid.NewGuid(), Player = new ModelRef<PlayerModel>(s.Model.Player) };
            Assert.Throws<InvalidOperationException>(() => s.Host.ExecuteCommand(s.Context, s.Time, serializer.SerializeWithType(trusted)));

            SdkException failed = Assert.Throws<SdkException>(() => s.Host.ExecuteCommand(s.Context, s.Time, serializer.SerializeWithType(new SetNameCommand(s.Model.Player, ""))));
            Assert.Contains("SetNameCommand", failed.Message);
            Assert.Equal("Cy", s.Model.Player.Name);
        }

        // --- ContentManager ---------------------------------------------------------------------

        [Fact]
        public void ContentIsReadByItsDefinitionAndKeptUnderItsPath()
        {
            ContentManager content = new ContentManager(new PegasusModel().ContentDefinitions);
            byte[] sheet = Encoding.UTF8.GetBytes("{\"$type\":\"Pegasus.Model.PlayerXPList\",\"$value\":[{\"Level\":1,\"XPRequired\":0}]}");

            content.ConsumeContent("BinaryGed", "BinaryGed/PlayerXPList", sheet);
            Assert.Single(content.GetContent<PlayerXPList>("BinaryGed/PlayerXPList"));
            Assert.Null(content.GetContent<ConfigList>("BinaryGed/PlayerXPList"));
            Assert.Null(content.GetContent<PlayerXPList>("BinaryGed/Other"));

            content.ConsumeContent("BinaryGed", "BinaryGed/PlayerXPList", Encoding.UTF8.GetBytes("{\"$type\":\"Pegasus.Model.PlayerXPList\",\"$value\":[]}"));
            Assert.Empty(content.GetContent<PlayerXPList>("BinaryGed/PlayerXPList"));

            Assert.Throws<SdkException>(() => content.ConsumeContent("NoSuchType", "x", sheet));
        }

        [Fact]
        public void ADownloadRetriedFromItsOwnFailedCallbackIsSentAgainAndLoads()
        {
            using (GameHarness game = new GameHarness())
            {
                UnityEngine.Application.persistentDataPath = game.Folder;
                string file = System.IO.Path.Combine(System.IO.Directory.CreateDirectory(game.Folder).FullName, "retried.json");
                string url = new Uri(file).AbsoluteUri;
                bool? retried = null;

                // The first load fails (no file yet); its callback writes the file and loads the same url again.
                UnityContentService.Instance.LoadContent(Guid.NewGuid(), "Test", "p", new List<ClientContentItem> { new ClientContentItem { Url = url } }, loaded =>
                {
                    Assert.False(loaded);
                    System.IO.File.WriteAllText(file, "{}");
                    UnityContentService.Instance.LoadContent(Guid.NewGuid(), "Test", "p", new List<ClientContentItem> { new ClientContentItem { Url = url } }, again => retried = again);
                });

                Assert.True(game.RunUntil(() => retried.HasValue, 500));
                Assert.True(retried);
            }
        }

        // --- BrivatecMessageBuilder / BrivatecMessageReader ----------------------------------------

        [Fact]
        public void AFrameCarriesItsPayloadLengthAndReadsBackFieldByField()
        {
            Guid id = Guid.NewGuid();
            byte[] frame = BrivatecMessageBuilder.Command()
                .Write((byte)7).Write(42L).Write(id).Write("é").Write(new[] { "a", "bc" })
                .Write(new Dictionary<string, string> { { "k", "v" } }).Write(true)
                .BuildCopy();

            Assert.Equal(0, frame[0]);
            Assert.Equal(frame.Length - 5, BitConverter.ToInt32(frame, 1));
            Assert.Equal(2, BitConverter.ToInt32(frame, 5 + 1 + 8 + 16));

            BrivatecMessageReader reader = new BrivatecMessageReader(frame);
            Assert.Equal(7, reader.ReadByte());
            Assert.Equal(42L, reader.ReadInt64());
            Assert.Equal(id, reader.ReadGuid());
            Assert.Equal("é", reader.ReadString());
            Assert.Equal(new[] { "a", "bc" }, reader.ReadStringArray());
            Assert.Equal("v", reader.ReadDictionary()["k"]);
            Assert.True(reader.ReadBool());
            Assert.False(reader.HasMoreData);
        }

        [Fact]
        public void ALengthPastTheFrameEndIsRefusedAndBackToBackFramesAreSplit()
        {
            byte[] bad = BrivatecMessageBuilder.Command().Write(100).Write((short)1).BuildCopy();
            Assert.Throws<FormatException>(() => new BrivatecMessageReader(bad).ReadString());
            Assert.Throws<FormatException>(() => new BrivatecMessageReader(bad).ReadBytes());

            byte[] first = BrivatecMessageBuilder.Command().Write(1).BuildCopy();
            byte[] second = BrivatecMessageBuilder.Command().Write("two").BuildCopy();
            BrivatecMessageReader reader = new BrivatecMessageReader(first.Concat(second).ToArray());

            Assert.Equal(1, reader.ReadInt32());
            Assert.True(reader.TryReadNextMessage(out BrivatecMessageReader next));
            Assert.Equal("two", next.ReadString());
            Assert.False(next.TryReadNextMessage(out _));
        }

        [Fact]
        public void AShortTailAfterAFrameReadsAsItsOwnBytes()
        {
            byte[] frame = BrivatecMessageBuilder.Command().Write(1).BuildCopy();
            BrivatecMessageReader reader = new BrivatecMessageReader(frame.Concat(new byte[] { 9, 8 }).ToArray());

            Assert.True(reader.TryReadNextMessage(out BrivatecMessageReader tail));
            Assert.Equal(9, tail.ReadByte());
            Assert.Equal(8, tail.ReadByte());
            Assert.False(tail.HasMoreData);
        }

        // --- CommandPipeline ----------------------------------------------------------------------

        [Fact]
        public void NothingIsSentBeforeTheSessionAndWhatWasQueuedGoesOutOnceItIsCreated()
        {
            Connection c = new Connection();
            c.Pipeline.CreateSession(null);

            Assert.Single(c.Opened);
            Assert.Empty(c.Sent);

            c.AnswerCreateSession();
            Assert.Contains(c.Sent, f => f[5] == (byte)PlatformCommand.ClientAnalytics && BitConverter.ToInt64(f, 6) == 1);
            long load = c.Sequences(PlatformCommand.GetModelData).Single();

            c.Acknowledge(load, new byte[0]);
            Assert.IsType<PegasusModel>(c.Primary);
            Assert.Equal(new byte[] { 1, 2, 3 }, c.DeviceToken);
            Assert.Empty(c.Errors);
        }

        [Fact]
        public void AFailedCommandUsesNoSequenceNumberAndSendsNothing()
        {
            Connection c = Connection.OpenWithPlayer();
            PegasusModel model = (PegasusModel)c.Primary;

            c.Pipeline.ExecuteCommand(new SetNameCommand(model.Player, "Ann"));
            c.Pipeline.ExecuteCommand(new SetNameCommand(model.Player, ""));
            c.Pipeline.ExecuteCommand(new SetNameCommand(model.Player, "Bo"));

            List<long> sent = c.Sequences(PlatformCommand.ModelCommand);
            Assert.Equal(2, sent.Count);
            Assert.Equal(sent[0] + 1, sent[1]);
            Assert.Single(c.Errors, e => e.StartsWith(SdkTransportError.ExecuteCommand.ToString()));
            Assert.Equal("Bo", model.Player.Name);
        }

        [Fact]
        public void OnResumeOnlyUnacknowledgedCommandsPastTheServersLastAreResent()
        {
            Connection c = Connection.OpenWithPlayer();
            PegasusModel model = (PegasusModel)c.Primary;
            c.Pipeline.ExecuteCommand(new SetNameCommand(model.Player, "Ann"));
            c.Pipeline.ExecuteCommand(new SetNameCommand(model.Player, "Bo"));
            c.Pipeline.ExecuteCommand(new SetNameCommand(model.Player, "Cy"));
            List<long> sent = c.Sequences(PlatformCommand.ModelCommand);
            c.Acknowledge(sent[0], null);

            c.Resume(0);
            Assert.Equal(sent.Skip(1), c.Sequences(PlatformCommand.ModelCommand));

            c.Resume(sent[1]);
            Assert.Equal(new[] { sent[2] }, c.Sequences(PlatformCommand.ModelCommand));

            c.Acknowledge(sent[1], null);
            c.Acknowledge(sent[2], null);
            c.Resume(0);
            Assert.Empty(c.Sequences(PlatformCommand.ModelCommand));
            Assert.Empty(c.Errors);
        }

        [Fact]
        public void ANewSessionAfterALogoutHandlesItsFramesFromSequenceOneAgain()
        {
            Connection c = new Connection();
            for (int session = 0; session < 2; session++)
            {
                c.Primary = null;
                c.Pipeline.CreateSession(null);
                c.AnswerCreateSession();
                c.Acknowledge(c.Sequences(PlatformCommand.GetModelData).Last(), new byte[0], 1);
                Assert.NotNull(c.Primary);
                c.Pipeline.Logout();
            }
            Assert.Empty(c.Errors);
        }

        /// <summary>
        /// A pipeline over a transport that records what the client sends; the test answers as the
        /// server would, outside Open and Send.
        /// </summary>
        private sealed class Connection : ICommandPipelineTransport
        {
            public readonly CommandPipeline Pipeline;
            public readonly List<string> Errors = new List<string>();
            public PrimaryModel Primary;
            public byte[] DeviceToken;

            private PipelineTransportDataDelegate _onData;

            public Connection()
            {
                UnityCommandExecutionContext context = new UnityCommandExecutionContext(true);
                Pipeline = new CommandPipeline(new PegasusModel(), "Test", context, context.StorageService, this, new UnityLoggingService("SdkTests"));
                Pipeline.Setup(new PipelineOptions
                {
                    GameCode = "G04",
                    GameVersion = "1",
                    OnError = (error, message) => Errors.Add(error + ": " + message),
                    OnSessionCreated = (primary, version) => Primary = primary,
                    OnDeviceTokenCreated = token => DeviceToken = token,
                });
            }

            public readonly List<string> Opened = new List<string>();
            public readonly List<byte[]> Sent = new List<byte[]>();

            /// <summary>A session with the shipped content and a new player (acknowledged), sent frames cleared.</summary>
            public static Connection OpenWithPlayer()
            {
                Connection c = new Connection();
                c.Pipeline.CreateSession(null);
                c.AnswerCreateSession();
                c.Acknowledge(c.Sequences(PlatformCommand.GetModelData).Single(), new byte[0]);
                ModelSession.LoadShippedContent((ContentManager)c.Pipeline.ContentManager);
                c.Pipeline.ExecuteCommand(new CreatePlayerCommand((PegasusModel)c.Primary));
                c.Acknowledge(c.Sequences(PlatformCommand.ModelCommand).Single(), null);
                c.Sent.Clear();
                return c;
            }

            public void AnswerCreateSession()
            {
                Receive(PlatformCommand.CreateSession, b => b
                    .Write((byte)CreateSessionStatus.DeviceTokenCreated)
                    .WriteRaw(Enumerable.Repeat((byte)7, 18).ToArray(), 0, 18)
                    .Write(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                    .Write(Guid.NewGuid())
                    .Write(new byte[] { 1, 2, 3 })
                    .Write(string.Empty)
                    .Write(string.Empty)
                    .Write(new Dictionary<string, string>()));
            }

            /// <summary>
            /// Acknowledges a sequence; result, when given, is the bytes a load returns. The frame
            /// carries messageSequence (0: unsequenced).
            /// </summary>
            public void Acknowledge(long sequence, byte[] result, long messageSequence = 0)
            {
                Receive(PlatformCommand.CommandAcknowledgement, b =>
                {
                    b.Write(sequence).Write(0L);
                    if (result != null)
                    {
                        b.Write(result);
                    }
                }, messageSequence);
            }

            /// <summary>Reconnects and answers the resume with the last client sequence the server got.</summary>
            public void Resume(long lastReceivedSequence)
            {
                Sent.Clear();
                Pipeline.ForceReconnect();
                Receive(PlatformCommand.ResumeSession, b => b.Write((byte)ResumeSessionStatus.OK).Write(lastReceivedSequence));
            }

            /// <summary>Sequences of the sent frames of one kind, in order.</summary>
            public List<long> Sequences(PlatformCommand kind)
            {
                return Sent.Where(f => f[5] == (byte)kind).Select(f => BitConverter.ToInt64(f, 6)).ToList();
            }

            private void Receive(PlatformCommand kind, Action<BrivatecMessageBuilder> fields, long messageSequence = 0)
            {
                BrivatecMessageBuilder builder = BrivatecMessageBuilder.CommandResponse(messageSequence).Write((byte)kind);
                fields(builder);
                _onData(builder.BuildCopy());
            }

            void ICommandPipelineTransport.Setup(PipelineTransportDataDelegate onData, PipelineTransportErrorDelegate onError)
            {
                _onData = onData;
            }

            void ICommandPipelineTransport.Open(string host, uint port, string authToken)
            {
                Opened.Add(authToken);
            }

            void ICommandPipelineTransport.Close()
            {
            }

            void ICommandPipelineTransport.Send(byte[] data)
            {
                Sent.Add(data);
            }
        }
    }
}
