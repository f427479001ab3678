using System;
using System.Collections.Generic;
using System.IO;
using Brivatec.Sdk;
using Pegasus.Model;
using QuareTor.Sdk;
using UnityEngine;

namespace Pegasus.Tests
{
    /// <summary>
    /// A player session as the pipeline hosts it: PegasusModel.CreateSession gives the SDK's
    /// session host (Brivatec.Sdk.GameManager), the shipped sheets beside the test binaries are
    /// consumed into its ContentManager, empty primary data makes a new PegasusModel and
    /// CreatePlayerCommand runs on it. Commands run through the host with the offline context.
    /// </summary>
    public sealed class ModelSession
    {
        /// <summary>2020-09-13 12:26:40 UTC, midday, so "the same day" and "the next day" are clear.</summary>
        public const long StartTime = 1600000000000L;
        public const long Minute = 60L * 1000L;
        public const long Day = 24L * 60L * Minute;

        public Brivatec.Sdk.GameManager Host { get; private set; }
        public UnityCommandExecutionContext Context { get; private set; }

        public PegasusModel Model
        {
            get { return (PegasusModel)Host.Primary; }
        }

        public IContentManager Content
        {
            get { return Host.ContentManager; }
        }

        public long Time
        {
            get { return Context.Time; }
            set { Context.Time = value; }
        }

        private ModelSession()
        {
        }

        /// <summary>A new player created at StartTime.</summary>
        public static ModelSession NewPlayer()
        {
            ModelSession session = Open(StartTime);
            session.Host.LoadModel(null, new byte[0]);
            session.Run(new CreatePlayerCommand(session.Model));
            return session;
        }

        /// <summary>Saves this session's models and loads them into a new session host.</summary>
        public ModelSession SaveAndReload()
        {
            SavedModels saved = new SavedModels();
            Host.Save(saved);

            ModelSession reloaded = Open(Time);
            reloaded.Host.LoadModel(null, saved.Primary);
            foreach (KeyValuePair<string, byte[]> model in saved.Dynamic)
            {
                reloaded.Host.LoadModel(model.Key, model.Value);
            }
            return reloaded;
        }

        public void Run(ModelCommand command)
        {
            Host.ExecuteCommand(Context, command);
        }

        /// <summary>Every sheet under StreamingAssets/BinaryGed and the ShopConfig, as the game loads them.</summary>
        public static void LoadShippedContent(ContentManager content)
        {
            string root = Application.streamingAssetsPath;
            foreach (string file in Directory.GetFiles(Path.Combine(root, "BinaryGed")))
            {
                content.ConsumeContent("BinaryGed", "BinaryGed/" + Path.GetFileName(file), File.ReadAllBytes(file));
            }
            content.ConsumeContent("ShopConfig", "ShopConfig", File.ReadAllBytes(Path.Combine(root, "ShopConfig")));
        }

        private static ModelSession Open(long time)
        {
            ModelSession session = new ModelSession();
            session.Host = (Brivatec.Sdk.GameManager)new PegasusModel().CreateSession(new CreateSessionContext(Guid.NewGuid(), string.Empty, null));
            session.Host.SetPublicId(Guid.NewGuid());
            LoadShippedContent(session.Host.ContentManager);
            session.Context = new UnityCommandExecutionContext(true) { Time = time };
            return session;
        }

        private sealed class SavedModels : ISaveContext
        {
            public byte[] Primary;
            public readonly Dictionary<string, byte[]> Dynamic = new Dictionary<string, byte[]>();

            public ILoggingService LoggingService { get; } = new UnityLoggingService("ModelSession");

            public void SaveModel(byte[] data)
            {
                Primary = data;
            }

            public void SaveModel(string id, byte[] data)
            {
                Dynamic[id] = data;
            }
        }
    }
}
