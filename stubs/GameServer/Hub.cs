// Stands in for the game's server: the players, their sessions and everything they share (shared
// models, brokers, discoverables, linked accounts), and the pipeline protocol as
// Brivatec.Sdk.CommandPipeline speaks it (the same frames QuareTor.Sdk.UnityOfflineTransport
// answers on the device). One lock guards it all: each frame is handled whole, then the side
// effects its commands asked for (shared commands, broker messages, inbox messages) run in order.
// Replies carry message sequence 0, so the client handles each as it arrives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Brivatec.Sdk;
using Brivatec.Sdk.Communication;
using Brivatec.Sdk.Serializers;
using QuareTor.Sdk;

namespace GameServer
{
  internal sealed class Hub
  {
    private const int SESSION_ID_LENGTH = 18;

    private readonly object _lock = new object();
    private readonly string _streamingAssetsPath;
    private readonly ISerializer _serializer = new JsonSerializer();
    private readonly Dictionary<string, Player> _playersByToken = new Dictionary<string, Player>();
    private readonly Dictionary<Guid, Player> _players = new Dictionary<Guid, Player>();
    private readonly Dictionary<Guid, SharedModelHost> _sharedModels = new Dictionary<Guid, SharedModelHost>();
    private readonly Dictionary<Guid, Broker> _brokers = new Dictionary<Guid, Broker>();
    private readonly Dictionary<string, Guid> _accounts = new Dictionary<string, Guid>();
    private readonly Dictionary<Guid, AccountLink> _accountLinks = new Dictionary<Guid, AccountLink>();
    private readonly Queue<Action> _deferred = new Queue<Action>();
    private readonly PlayerContext _hostContext;

    public Hub(string streamingAssetsPath)
    {
      _streamingAssetsPath = streamingAssetsPath;
      Discovery = new DiscoveryStore(_serializer);
      _hostContext = new PlayerContext(this, null, new ServerLog("SharedModelHost"));
    }

    public DiscoveryStore Discovery { get; private set; }

    /// <summary>Stand-in only: copies of the server's shared models of a type, for tests.</summary>
    public List<T> GetSharedModels<T>() where T : SharedModel
    {
      lock (_lock)
      {
        return _sharedModels.Values
          .Where(h => h.Model is T)
          .Select(h => _serializer.DeserializeWithType<T>(_serializer.SerializeWithType(h.Model)))
          .ToList();
      }
    }

    /// <summary>The analytics events the commands sent, oldest first; changed under the lock.</summary>
    public List<AnalyticsEvent> AnalyticsEvents { get; } = new List<AnalyticsEvent>();

    /// <summary>Stand-in only: the analytics events of a type sent so far, for tests.</summary>
    public List<AnalyticsEvent> GetAnalyticsEvents(string eventType)
    {
      lock (_lock)
      {
        return AnalyticsEvents.Where(e => e.EventType == eventType).ToList();
      }
    }

    /// <summary>Stand-in only: copies of the discoverables of a type saved in a sink, for tests.</summary>
    public List<T> GetDiscoverables<T>(DiscoverySink sink) where T : IDiscoverable
    {
      lock (_lock)
      {
        return Discovery.Get(sink, typeof(T).Name, Discovery.Ids(sink, typeof(T).Name))
          .Select(data => _serializer.Deserialize<T>(data))
          .ToList();
      }
    }

    #region Connections

    /// <summary>
    /// Answers the session message the client put in the connection's token.
    /// </summary>
    public void Open(Connection connection, byte[] sessionMessage)
    {
      lock (_lock)
      {
        try
        {
          var reader = new BrivatecMessageReader(sessionMessage);
          var command = (PlatformCommand)reader.ReadByte();

          switch (command)
          {
            case PlatformCommand.CreateSession:
              CreateSession(connection, reader);
              break;

            case PlatformCommand.ResumeSession:
              ResumeSession(connection, reader);
              break;

            default:
              ServerLog.Warn("Connection opened with " + command);
              connection.Close();
              break;
          }
        }
        catch (Exception e)
        {
          ServerLog.Error("Session message failed: " + e);
          connection.Send(Response(PlatformCommand.CreateSession)
            .Write((byte)CreateSessionStatus.InternalServerError)
            .Write(e.Message)
            .BuildCopy());
        }

        RunDeferred();
      }
    }

    public void Receive(Connection connection, byte[] frame)
    {
      lock (_lock)
      {
        var player = connection.Player;
        if (player == null || player.Connection != connection)
        {
          return;
        }

        try
        {
          Handle(player, new BrivatecMessageReader(frame));
        }
        catch (Exception e)
        {
          ServerLog.Error(string.Format("Player {0}: frame failed: {1}", player.PublicId, e));
        }

        RunDeferred();
      }
    }

    /// <summary>
    /// The player keeps its models and what it loaded until it logs in again.
    /// </summary>
    public void Closed(Connection connection)
    {
      lock (_lock)
      {
        var player = connection.Player;
        if (player != null && player.Connection == connection)
        {
          player.Connection = null;
          ServerLog.Info(string.Format("Player {0} disconnected", player.PublicId));
        }
      }
    }

    public void CloseAll()
    {
      lock (_lock)
      {
        foreach (var player in _players.Values)
        {
          if (player.Connection != null)
          {
            player.Connection.Close();
            player.Connection = null;
          }
        }
      }
    }

    /// <summary>
    /// A device without a token gets a new one and a new player; a known token logs in as its
    /// player (the one an account restore pointed it at). The public id of a new player is derived
    /// from its token, as on the device.
    /// </summary>
    private void CreateSession(Connection connection, BrivatecMessageReader reader)
    {
      var gameCode = reader.ReadString();
      var gameVersion = reader.ReadString();
      var deviceToken = reader.ReadBytesCopy();

      var status = CreateSessionStatus.OK;
      if (deviceToken.Length == 0)
      {
        status = CreateSessionStatus.DeviceTokenCreated;
        deviceToken = Guid.NewGuid().ToByteArray();
      }

      var tokenKey = Convert.ToBase64String(deviceToken);
      Player player;
      if (!_playersByToken.TryGetValue(tokenKey, out player))
      {
        player = new Player(this, UnityOfflineTransport.GetPublicId(deviceToken));
        _playersByToken[tokenKey] = player;
        _players[player.PublicId] = player;
        ServerLog.Info(string.Format("New player {0}", player.PublicId));
      }

      Attach(player, connection);
      LeaveAll(player);
      player.DeviceToken = deviceToken;
      player.StartSession(gameVersion);

      var sessionId = new byte[SESSION_ID_LENGTH];
      RandomNumberGenerator.Fill(sessionId);
      player.SessionId = sessionId;

      ServerLog.Info(string.Format("Player {0} logged in ({1} {2}, {3})", player.PublicId, gameCode, gameVersion, status));

      var builder = Response(PlatformCommand.CreateSession)
        .Write((byte)status)
        .WriteRaw(sessionId, 0, sessionId.Length)
        .Write(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
        .Write(player.PublicId);

      if (status == CreateSessionStatus.DeviceTokenCreated)
      {
        builder.Write(deviceToken);
      }

      // No newer app version and no external service tokens; relative content urls resolve to
      // the CDN files of this server.
      player.Send(builder
        .Write(string.Empty)
        .Write(connection.CdnBaseUrl)
        .Write(new Dictionary<string, string>())
        .BuildCopy());
    }

    /// <summary>
    /// A reconnect within the session: the client resends the commands after the last one
    /// received. Frames sent while it was away are not kept.
    /// </summary>
    private void ResumeSession(Connection connection, BrivatecMessageReader reader)
    {
      var sessionId = reader.ReadBytesCopy(SESSION_ID_LENGTH);
      var player = _players.Values.FirstOrDefault(p => p.SessionId != null && p.SessionId.SequenceEqual(sessionId));

      if (player == null)
      {
        connection.Send(Response(PlatformCommand.ResumeSession)
          .Write((byte)ResumeSessionStatus.SessionNotFound)
          .Write("Session not found")
          .BuildCopy());
        return;
      }

      Attach(player, connection);
      ServerLog.Info(string.Format("Player {0} reconnected", player.PublicId));

      player.Send(Response(PlatformCommand.ResumeSession)
        .Write((byte)ResumeSessionStatus.OK)
        .Write(player.LastReceivedSequence)
        .BuildCopy());
    }

    /// <summary>
    /// A player has one connection: a newer one replaces it.
    /// </summary>
    private static void Attach(Player player, Connection connection)
    {
      if (player.Connection != null && player.Connection != connection)
      {
        player.Connection.Player = null;
        player.Connection.Close();
      }

      player.Connection = connection;
      connection.Player = player;
    }

    #endregion //Connections

    #region Client frames

    private void Handle(Player player, BrivatecMessageReader reader)
    {
      var command = (PlatformCommand)reader.ReadByte();

      switch (command)
      {
        case PlatformCommand.Heartbeat:
          player.Send(Response(PlatformCommand.Heartbeat).BuildCopy());
          break;

        case PlatformCommand.ModelCommand:
          ModelCommand(player, reader);
          break;

        case PlatformCommand.GetModelData:
          GetModelData(player, reader);
          break;

        case PlatformCommand.LoadContent:
        case PlatformCommand.LoadContentClientOnly:
          LoadContent(player, reader, command == PlatformCommand.LoadContent);
          break;

        case PlatformCommand.DiscoverV2:
          Discover(player, reader);
          break;

        case PlatformCommand.GetDiscoverableV2:
          GetDiscoverable(player, reader);
          break;

        case PlatformCommand.ClientAnalytics:
          {
            var sequence = Received(player, reader.ReadInt64());
            var time = reader.ReadInt64();
            player.Send(Response(PlatformCommand.ClientAnalytics).Write(sequence).Write(time).BuildCopy());
            break;
          }

        case PlatformCommand.RegisterPnsHandle:
          {
            var sequence = Received(player, reader.ReadInt64());
            var time = reader.ReadInt64();
            player.Send(Acknowledgement(sequence, time).BuildCopy());
            break;
          }

        case PlatformCommand.AccountEnableV2:
          AccountEnable(player, reader);
          break;

        case PlatformCommand.AccountRestore:
          AccountRestore(player, reader);
          break;

        case PlatformCommand.AccountOverwrite:
          AccountOverwrite(player, reader);
          break;

        case PlatformCommand.LastReceivedMessageSequence:
          break;

        default:
          ServerLog.Warn(string.Format("Player {0}: unhandled message {1}", player.PublicId, command));
          break;
      }
    }

    /// <summary>
    /// Runs the command on the server's copy of the player's models, as the client already did on
    /// its copy. A command resent after a reconnect is acknowledged again but not run twice.
    /// </summary>
    private void ModelCommand(Player player, BrivatecMessageReader reader)
    {
      var sequence = reader.ReadInt64();
      var time = reader.ReadInt64();
      var data = reader.ReadBytesCopy();

      if (sequence <= player.LastReceivedSequence)
      {
        player.Send(Acknowledgement(sequence, time).BuildCopy());
        return;
      }

      player.LastReceivedSequence = sequence;

      try
      {
        player.ExecuteCommand(sequence, time, data);
      }
      catch (Exception e)
      {
        ServerLog.Error(string.Format("Player {0}: command {1} failed: {2}", player.PublicId, sequence, e));
        player.Send(Response(PlatformCommand.CommandFailed)
          .Write(sequence)
          .Write(time)
          .Write(e.InnerException != null ? e.InnerException.Message : e.Message)
          .BuildCopy());
        return;
      }

      player.Send(Acknowledgement(sequence, time).BuildCopy());
    }

    /// <summary>
    /// "" is the primary model, otherwise the RefId of a dynamic model, as saved from the server's
    /// copy.
    /// </summary>
    private void GetModelData(Player player, BrivatecMessageReader reader)
    {
      var sequence = Received(player, reader.ReadInt64());
      var time = reader.ReadInt64();
      var modelId = reader.ReadString();

      var data = player.GetModelData(modelId);
      if (data.Length == 0)
      {
        ServerLog.Warn(string.Format("Player {0}: no model '{1}'", player.PublicId, modelId));
      }

      player.Send(Acknowledgement(sequence, time).Write(data).BuildCopy());
    }

    /// <summary>
    /// The content of a path is the file at that path under StreamingAssets, sent inline as one
    /// item. Content for the server model is also read into the player's session, where the
    /// commands find it.
    /// </summary>
    private void LoadContent(Player player, BrivatecMessageReader reader, bool toServerModel)
    {
      var sequence = Received(player, reader.ReadInt64());
      var time = reader.ReadInt64();
      var transactionId = reader.ReadGuid();
      var definitionType = reader.ReadString();
      var path = reader.ReadString();

      var file = Path.Combine(_streamingAssetsPath, path);
      if (!File.Exists(file))
      {
        ServerLog.Error(string.Format("No content {0} at {1}", definitionType, file));
        player.Send(Response(PlatformCommand.CommandFailed)
          .Write(sequence)
          .Write(time)
          .Write(string.Format("No content {0} {1}", definitionType, path))
          .BuildCopy());
        return;
      }

      var content = File.ReadAllBytes(file);
      var checksum = MD5.HashData(content);

      if (toServerModel)
      {
        try
        {
          player.ConsumeContent(transactionId, definitionType, path, content);
        }
        catch (Exception e)
        {
          ServerLog.Error(string.Format("Player {0}: content {1} {2} not read: {3}", player.PublicId, definitionType, path, e));
        }
      }

      player.Send(Acknowledgement(sequence, time)
        .Write(1)
        .Write(false)
        .Write(checksum)
        .Write(content)
        .BuildCopy());
    }

    private void Discover(Player player, BrivatecMessageReader reader)
    {
      var sequence = Received(player, reader.ReadInt64());
      var time = reader.ReadInt64();
      reader.ReadGuid();
      var typeName = reader.ReadString();
      var sink = (DiscoverySink)reader.ReadByte();
      var queryName = reader.ReadString();
      var parameters = reader.ReadStringArray();

      var results = Discovery.Query(sink, typeName, queryName, parameters);
      ServerLog.Debug(string.Format("Player {0}: discover {1} {2} {3}({4}): {5} found", player.PublicId, sink, typeName, queryName,
        string.Join(",", parameters), results.Count));

      var builder = Acknowledgement(sequence, time);
      foreach (var result in results)
      {
        builder.Write(result);
      }

      player.Send(builder.BuildCopy());
    }

    private void GetDiscoverable(Player player, BrivatecMessageReader reader)
    {
      var sequence = Received(player, reader.ReadInt64());
      var time = reader.ReadInt64();
      reader.ReadGuid();
      var typeName = reader.ReadString();
      var sink = (DiscoverySink)reader.ReadByte();
      var ids = reader.ReadStringArray();

      var results = Discovery.Get(sink, typeName, ids);

      var builder = Acknowledgement(sequence, time);
      foreach (var result in results)
      {
        builder.Write(result);
      }

      player.Send(builder.BuildCopy());
    }

    /// <summary>
    /// An account not linked yet (or linked to this player) is linked to this player. An account
    /// linked to another player answers with a restore token and what that player saved in
    /// discovery under the result type (the game asks for PlayerDataInfoDiscovery), so the game
    /// can offer to restore it or to overwrite the link.
    /// </summary>
    private void AccountEnable(Player player, BrivatecMessageReader reader)
    {
      var resultTypeName = reader.ReadString();
      var accountType = (AccountType)reader.ReadByte();
      var accountId = reader.ReadString();

      var key = accountType + ":" + accountId;
      Guid linkedId;
      if (!_accounts.TryGetValue(key, out linkedId) || linkedId == player.PublicId || !_players.ContainsKey(linkedId))
      {
        _accounts[key] = player.PublicId;
        ServerLog.Info(string.Format("Player {0} linked account {1}", player.PublicId, key));
        player.Send(Response(PlatformCommand.AccountEnableV2).Write(true).BuildCopy());
        return;
      }

      var restoreToken = Guid.NewGuid();
      _accountLinks[restoreToken] = new AccountLink(key, player, _players[linkedId]);
      ServerLog.Info(string.Format("Player {0}: account {1} belongs to player {2}", player.PublicId, key, linkedId));

      var saved = Discovery.Get(DiscoverySink.Player, resultTypeName, new[] { linkedId.ToString() });

      var builder = Response(PlatformCommand.AccountEnableV2).Write(true).Write(restoreToken);
      if (saved.Count > 0)
      {
        builder.Write(saved[0]);
      }

      player.Send(builder.BuildCopy());
    }

    /// <summary>
    /// This device now plays as the account's player: the server tells the game, which reloads
    /// and logs in with the same device token.
    /// </summary>
    private void AccountRestore(Player player, BrivatecMessageReader reader)
    {
      AccountLink link;
      if (!_accountLinks.TryGetValue(reader.ReadGuid(), out link) || link.Requester != player)
      {
        player.Send(Response(PlatformCommand.AccountRestore).Write(false).BuildCopy());
        return;
      }

      _accountLinks.Clear();
      _playersByToken[Convert.ToBase64String(player.DeviceToken)] = link.Saved;
      ServerLog.Info(string.Format("Player {0}: device restored to player {1}", player.PublicId, link.Saved.PublicId));

      player.Send(Response(PlatformCommand.AccountRestore).Write(true).BuildCopy());
      player.Send(Response(PlatformCommand.ServerStatus)
        .Write((byte)ServerStatusSeverity.Warning)
        .Write((byte)ServerStatusKind.AccountRestore)
        .Write(0L)
        .Write("Account restored")
        .BuildCopy());
    }

    /// <summary>
    /// The account is linked to this player instead.
    /// </summary>
    private void AccountOverwrite(Player player, BrivatecMessageReader reader)
    {
      AccountLink link;
      if (!_accountLinks.TryGetValue(reader.ReadGuid(), out link) || link.Requester != player)
      {
        player.Send(Response(PlatformCommand.AccountOverwrite).Write(false).BuildCopy());
        return;
      }

      _accountLinks.Clear();
      _accounts[link.Key] = player.PublicId;
      ServerLog.Info(string.Format("Player {0} took over account {1}", player.PublicId, link.Key));

      player.Send(Response(PlatformCommand.AccountOverwrite).Write(true).BuildCopy());
    }

    /// <summary>
    /// Every queued client message has a sequence; the highest one is what a resume reports.
    /// </summary>
    private static long Received(Player player, long sequence)
    {
      player.LastReceivedSequence = System.Math.Max(player.LastReceivedSequence, sequence);
      return sequence;
    }

    #endregion //Client frames

    #region Side effects of commands

    /// <summary>
    /// Runs after the frame being handled; the commands' services queue their effects here.
    /// </summary>
    public void Defer(Action action)
    {
      _deferred.Enqueue(action);
    }

    private void RunDeferred()
    {
      while (_deferred.Count > 0)
      {
        var action = _deferred.Dequeue();
        try
        {
          action();
        }
        catch (Exception e)
        {
          ServerLog.Error("Side effect failed: " + e);
        }
      }
    }

    /// <summary>
    /// A new shared model gets a new id; its creator loads it at once.
    /// </summary>
    public void CreateSharedModel(Player player, byte[] data)
    {
      var model = _serializer.DeserializeWithType<SharedModel>(data);
      var host = new SharedModelHost(Guid.NewGuid(), model, player.PublicId);
      _sharedModels[host.Id] = host;

      ServerLog.Info(string.Format("Player {0} created {1} {2}", player.PublicId, model.GetType().Name, host.Id));

      SaveDiscoverable(host);
      LoadSharedModel(player, host.Id);
    }

    /// <summary>
    /// The player gets the model and its later commands, if the model lets the player in;
    /// otherwise empty data (the model is unavailable).
    /// </summary>
    public void LoadSharedModel(Player player, Guid id)
    {
      SharedModelHost host;
      byte[] data = new byte[0];

      if (_sharedModels.TryGetValue(id, out host))
      {
        var current = _serializer.SerializeWithType(host.Model);
        if (player.LoadSharedModel(id, current, host.Sequence))
        {
          data = current;
          if (!host.Players.Contains(player))
          {
            host.Players.Add(player);
          }
        }
        else
        {
          ServerLog.Info(string.Format("Player {0} may not load {1} {2}", player.PublicId, host.Model.GetType().Name, id));
        }
      }
      else
      {
        ServerLog.Warn(string.Format("Player {0} loads unknown shared model {1}", player.PublicId, id));
      }

      player.Send(Response(PlatformCommand.LoadSharedModel)
        .Write(id)
        .Write(data)
        .BuildCopy());
    }

    public void UnloadSharedModel(Player player, Guid id)
    {
      SharedModelHost host;
      if (_sharedModels.TryGetValue(id, out host))
      {
        host.Players.Remove(player);
      }

      player.UnloadSharedModel(id);
      player.Send(Response(PlatformCommand.UnsubscribeBroker).Write(id).BuildCopy());
    }

    /// <summary>
    /// The command gets the model's next sequence and runs on the server's copy of the model,
    /// then in the session of every player that loaded it and in the sender's session, loaded or
    /// not (where the sender's session performs the command's guarded actions), and goes to the
    /// clients of the players that loaded it.
    /// </summary>
    public void ExecuteSharedCommand(Guid id, Guid senderId, byte[] payload, long time)
    {
      SharedModelHost host;
      if (!_sharedModels.TryGetValue(id, out host))
      {
        ServerLog.Warn(string.Format("Shared command from {0} for unknown shared model {1}", senderId, id));
        return;
      }

      host.Sequence++;

      Player sender;
      if (_players.TryGetValue(senderId, out sender) && !sender.SharedModels.IsLoaded(id))
      {
        sender.SharedModels.LoadModel(id, _serializer.SerializeWithType(host.Model));
        sender.ExecuteSharedCommand(id, senderId, payload, host.Sequence, time);
        sender.SharedModels.UnloadModel(id);
      }

      ISharedCommand command = null;
      try
      {
        command = _serializer.DeserializeWithType<ISharedCommand>(payload);
        _hostContext.Sequence = host.Sequence;
        _hostContext.Time = time;
        command.Execute(host.CreateContext(senderId, _hostContext, _serializer));
      }
      catch (Exception e)
      {
        ServerLog.Error(string.Format("Shared command {0} on {1} failed: {2}", command != null ? command.GetType().Name : "?", id, e));
      }

      ServerLog.Debug(string.Format("Player {0}: {1} on {2} {3} #{4}", senderId, command != null ? command.GetType().Name : "?",
        host.Model.GetType().Name, id, host.Sequence));

      SaveDiscoverable(host);

      var frame = Response(PlatformCommand.SharedCommand)
        .Write(host.Sequence)
        .Write(time)
        .Write(id)
        .Write(senderId)
        .Write(payload)
        .BuildCopy();

      foreach (var player in host.Players.ToList())
      {
        player.ExecuteSharedCommand(id, senderId, payload, host.Sequence, time);
        player.Send(frame);
      }
    }

    public void CreateAndSubscribeBroker(Player player, long requestId)
    {
      var broker = new Broker(Guid.NewGuid());
      _brokers[broker.Id] = broker;
      SubscribeBroker(player, broker.Id, requestId);
    }

    /// <summary>
    /// The reply carries the broker's last message sequence, from which the client syncs what it
    /// missed.
    /// </summary>
    public void SubscribeBroker(Player player, Guid id, long requestId)
    {
      var broker = GetBroker(id);
      if (!broker.Subscribers.Contains(player))
      {
        broker.Subscribers.Add(player);
      }

      player.Brokers.Add(id);

      player.Send(Response(PlatformCommand.SubscribeBroker)
        .Write(id)
        .Write(broker.Sequence)
        .Write(requestId)
        .BuildCopy());
    }

    public void UnsubscribeBroker(Player player, Guid id)
    {
      Broker broker;
      if (_brokers.TryGetValue(id, out broker))
      {
        broker.Subscribers.Remove(player);
      }

      player.Brokers.Remove(id);
      player.Send(Response(PlatformCommand.UnsubscribeBroker).Write(id).BuildCopy());
    }

    /// <summary>
    /// A message gets the broker's next sequence, is kept for later syncs and goes to every
    /// subscriber, the sender included.
    /// </summary>
    public void PublishMessage(Guid id, Guid senderId, byte[] payload, long time)
    {
      if (id == Guid.Empty)
      {
        ServerLog.Debug(string.Format("Player {0}: message to no broker dropped", senderId));
        return;
      }

      var broker = GetBroker(id);
      var message = broker.Add(senderId, payload, time);

      var frame = SharedMessageFrame(id, message);
      foreach (var player in broker.Subscribers)
      {
        player.Send(frame);
      }
    }

    /// <summary>
    /// Sends the kept messages with sequences from..to again.
    /// </summary>
    public void SyncBroker(Player player, Guid id, long from, long to)
    {
      Broker broker;
      if (!_brokers.TryGetValue(id, out broker))
      {
        return;
      }

      foreach (var message in broker.Messages.Where(m => m.Sequence >= from && m.Sequence <= to))
      {
        player.Send(SharedMessageFrame(id, message));
      }
    }

    /// <summary>
    /// The inbox message the player's command sent to itself; the player's next ExecuteInboxCommand
    /// runs it.
    /// </summary>
    public void DeliverInboxMessage(Player player, byte[] message)
    {
      player.Send(Response(PlatformCommand.InboxMessage).Write(message).BuildCopy());
    }

    /// <summary>
    /// Forgets what the player loaded and subscribed to with its previous client.
    /// </summary>
    private void LeaveAll(Player player)
    {
      foreach (var id in player.LoadedSharedModels)
      {
        SharedModelHost host;
        if (_sharedModels.TryGetValue(id, out host))
        {
          host.Players.Remove(player);
        }
      }

      foreach (var id in player.Brokers)
      {
        Broker broker;
        if (_brokers.TryGetValue(id, out broker))
        {
          broker.Subscribers.Remove(player);
        }
      }

      player.Brokers.Clear();
    }

    private Broker GetBroker(Guid id)
    {
      Broker broker;
      if (!_brokers.TryGetValue(id, out broker))
      {
        broker = new Broker(id);
        _brokers[id] = broker;
      }

      return broker;
    }

    /// <summary>
    /// A shared model that describes itself for discovery (CreateDiscovery(Guid id), as guilds,
    /// leaderboards and underfire missions do) is saved in the shared sink under its id after
    /// every change, so players find it.
    /// </summary>
    private void SaveDiscoverable(SharedModelHost host)
    {
      var method = host.Model.GetType().GetMethod("CreateDiscovery", new[] { typeof(Guid) });
      if (method == null || !typeof(IDiscoverable).IsAssignableFrom(method.ReturnType))
      {
        return;
      }

      try
      {
        var discoverable = (IDiscoverable)method.Invoke(host.Model, new object[] { host.Id });
        Discovery.Save(DiscoverySink.Shared, host.Id.ToString(), discoverable);
      }
      catch (Exception e)
      {
        ServerLog.Error(string.Format("Discoverable of {0} {1} not saved: {2}", host.Model.GetType().Name, host.Id, e));
      }
    }

    #endregion //Side effects of commands

    #region Frames

    private static BrivatecMessageBuilder Response(PlatformCommand command)
    {
      return BrivatecMessageBuilder.CommandResponse(0).Write(command);
    }

    private static BrivatecMessageBuilder Acknowledgement(long sequence, long time)
    {
      return Response(PlatformCommand.CommandAcknowledgement).Write(sequence).Write(time);
    }

    private static byte[] SharedMessageFrame(Guid brokerId, Broker.Message message)
    {
      return Response(PlatformCommand.SharedMessage)
        .Write(message.Sequence)
        .Write(message.Time)
        .Write(brokerId)
        .Write(message.SenderId)
        .Write(message.Payload)
        .BuildCopy();
    }

    #endregion //Frames

    private sealed class AccountLink
    {
      public AccountLink(string key, Player requester, Player saved)
      {
        Key = key;
        Requester = requester;
        Saved = saved;
      }

      public string Key { get; private set; }
      public Player Requester { get; private set; }
      public Player Saved { get; private set; }
    }
  }
}
