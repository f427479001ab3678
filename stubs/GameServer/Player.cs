// Stands in for the game's server: one player and the server's session of that player, built by
// the game's own session host (PegasusModel.CreateSession, a Brivatec.Sdk.GameManager) over the
// server's copy of the player's models. Every command the client runs is run here too, with the
// server's services, so that what it shares with other players happens.
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Pegasus.Model;

namespace GameServer
{
  internal sealed class Player
  {
    private readonly ServerLog _log;
    private Dictionary<string, byte[]> _savedModels;

    public Player(Hub hub, Guid publicId)
    {
      PublicId = publicId;
      _log = new ServerLog("Player " + publicId);
      Context = new PlayerContext(hub, this, _log);
    }

    public Guid PublicId { get; private set; }

    /// <summary>The device token of the last login.</summary>
    public byte[] DeviceToken { get; set; }

    public Connection Connection { get; set; }

    public byte[] SessionId { get; set; }

    /// <summary>The highest client sequence received in this session.</summary>
    public long LastReceivedSequence { get; set; }

    public GameManager Session { get; private set; }

    public SharedModelManager SharedModels { get; private set; }

    public PlayerContext Context { get; private set; }

    /// <summary>Inbox messages sent to the player and not run yet, oldest first.</summary>
    public Queue<byte[]> InboxMessages { get; } = new Queue<byte[]>();

    /// <summary>The ids of the shared models loaded in this session.</summary>
    public HashSet<Guid> LoadedSharedModels { get; } = new HashSet<Guid>();

    /// <summary>The brokers subscribed in this session.</summary>
    public HashSet<Guid> Brokers { get; } = new HashSet<Guid>();

    /// <summary>
    /// A new player's models are created here, as the client does for empty model data; a known
    /// player keeps its models. What the previous client loaded, and its inbox, start over.
    /// </summary>
    public void StartSession(string gameVersion)
    {
      if (Session == null)
      {
        Session = (GameManager)new PegasusModel().CreateSession(new CreateSessionContext(Guid.NewGuid(), gameVersion, _log));
        Session.SetPublicId(PublicId);
        Session.ModelManager.OnCommandExecuted += command =>
          ServerLog.Debug(string.Format("Player {0}: {1}", PublicId, command.GetType().Name));
        Session.LoadModel(null, new byte[0]);
        _savedModels = null;
      }

      SharedModels = (SharedModelManager)Session.CreateSharedModelManager();
      LoadedSharedModels.Clear();
      Brokers.Clear();
      InboxMessages.Clear();
      LastReceivedSequence = 0;
    }

    /// <summary>
    /// The client runs the command with the sequence before the one it sends, and the same time.
    /// </summary>
    public void ExecuteCommand(long sequence, long time, byte[] data)
    {
      Context.Sequence = sequence - 1;
      Context.Time = time;
      _savedModels = null;
      Session.ExecuteCommand(Context, time, data);
    }

    public void ConsumeContent(Guid transactionId, string definitionType, string path, byte[] content)
    {
      Context.Content.Add(transactionId, content);
      try
      {
        Session.ConsumeContent(Context, transactionId, definitionType, path);
      }
      finally
      {
        Context.Content.Remove(transactionId);
      }
    }

    /// <summary>
    /// The model as saved now: "" is the primary model, otherwise the RefId of a dynamic model.
    /// Empty when there is no such model.
    /// </summary>
    public byte[] GetModelData(string id)
    {
      if (_savedModels == null)
      {
        var snapshot = new ModelSnapshot(_log);
        Session.Save(snapshot);
        _savedModels = snapshot.Models;
      }

      byte[] data;
      return _savedModels.TryGetValue(id ?? string.Empty, out data) ? data : new byte[0];
    }

    /// <summary>
    /// False when the model does not let this player in; it is then not loaded.
    /// </summary>
    public bool LoadSharedModel(Guid id, byte[] data, long sequence)
    {
      SharedModels.LoadModel(new SharedModelDescription
      {
        Id = id.ToString(),
        Sequence = sequence,
        Data = new ArraySegment<byte>(data),
      });

      if (!SharedModels.Authorize(id, Context))
      {
        return false;
      }

      LoadedSharedModels.Add(id);
      return true;
    }

    public void UnloadSharedModel(Guid id)
    {
      SharedModels.UnloadModel(id);
      LoadedSharedModels.Remove(id);
    }

    /// <summary>
    /// The shared model's sequence is the context's sequence, so the sender's session performs
    /// each command's guarded actions once.
    /// </summary>
    public void ExecuteSharedCommand(Guid id, Guid senderId, byte[] payload, long sequence, long time)
    {
      Context.Sequence = sequence;
      Context.Time = time;
      SharedModels.ExecuteCommand(id, senderId, payload, Context);
    }

    public void Send(byte[] frame)
    {
      if (Connection != null)
      {
        Connection.Send(frame);
      }
    }

    private sealed class SharedModelDescription : ILoadSharedModelDescription
    {
      public string Id { get; set; }
      public long Sequence { get; set; }
      public ArraySegment<byte> Data { get; set; }
    }

    /// <summary>
    /// Keeps what the session saves, by model id.
    /// </summary>
    private sealed class ModelSnapshot : ISaveContext
    {
      public ModelSnapshot(ILoggingService log)
      {
        LoggingService = log;
      }

      public ILoggingService LoggingService { get; private set; }

      public Dictionary<string, byte[]> Models { get; } = new Dictionary<string, byte[]>();

      public void SaveModel(byte[] data)
      {
        Models[string.Empty] = data;
      }

      public void SaveModel(string id, byte[] data)
      {
        Models[id] = data;
      }
    }
  }
}
