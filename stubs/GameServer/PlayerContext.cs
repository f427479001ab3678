// Stands in for the game's server: the services a command runs with on the server, for one player.
// Shared commands, shared models, broker calls and inbox messages are handed to the hub, which
// carries them out once the frame being handled is done; discoverables are saved at once, analytics
// events kept on the hub. Without a player (the server's own copy of a shared model) every other
// service does nothing.
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Communication;

namespace GameServer
{
  internal sealed class PlayerContext : ICommandExecutionContext2
  {
    public PlayerContext(Hub hub, Player player, ILoggingService log)
    {
      LoggingService = log;
      AnalyticService = new PlayerAnalyticService(hub);
      BrokerService = new PlayerBrokerService(hub, player, this);
      ContentService = new PlayerContentService(Content);
      DiscoveryService = new PlayerDiscoveryService(hub, player);
      IapService = new NoIapService();
      InboxService = new PlayerInboxService(hub, player);
      WalletService = new NoWalletService();
      SharedModelService = new PlayerSharedModelService(hub, player, this);
      CommunicationService = new NoCommunicationService();
    }

    /// <summary>Downloaded content by transaction id, while the session reads it.</summary>
    public Dictionary<Guid, byte[]> Content { get; } = new Dictionary<Guid, byte[]>();

    public long Sequence { get; set; }

    public long Time { get; set; }

    public IAnalyticService AnalyticService { get; private set; }
    public IBrokerService BrokerService { get; private set; }
    public IContentService ContentService { get; private set; }
    public ILoggingService LoggingService { get; private set; }
    public IDiscoveryService DiscoveryService { get; private set; }
    public IIapService IapService { get; private set; }
    public IInboxService InboxService { get; private set; }
    public IWalletService WalletService { get; private set; }
    public ISupportService SupportService { get; private set; }
    public ISharedModelService SharedModelService { get; private set; }
    public ICommunicationService CommunicationService { get; private set; }

    private sealed class PlayerSharedModelService : ISharedModelService
    {
      private readonly Hub _hub;
      private readonly Player _player;
      private readonly PlayerContext _context;

      public PlayerSharedModelService(Hub hub, Player player, PlayerContext context)
      {
        _hub = hub;
        _player = player;
        _context = context;
      }

      public void Execute(Guid id, Guid senderId, byte[] payload)
      {
        if (_player != null)
        {
          var time = _context.Time;
          _hub.Defer(() => _hub.ExecuteSharedCommand(id, senderId, payload, time));
        }
      }

      public void CreateSharedModel(byte[] data)
      {
        if (_player != null)
        {
          _hub.Defer(() => _hub.CreateSharedModel(_player, data));
        }
      }

      public void LoadSharedModel(Guid id)
      {
        if (_player != null)
        {
          _hub.Defer(() => _hub.LoadSharedModel(_player, id));
        }
      }

      public void UnloadSharedModel(Guid id)
      {
        if (_player != null)
        {
          _hub.Defer(() => _hub.UnloadSharedModel(_player, id));
        }
      }
    }

    private sealed class PlayerBrokerService : IBrokerService
    {
      private readonly Hub _hub;
      private readonly Player _player;
      private readonly PlayerContext _context;

      public PlayerBrokerService(Hub hub, Player player, PlayerContext context)
      {
        _hub = hub;
        _player = player;
        _context = context;
      }

      public void Subscribe(Guid id)
      {
        if (_player != null)
        {
          _hub.Defer(() => _hub.SubscribeBroker(_player, id, 0));
        }
      }

      public void CreateAndSubscribe(long requestId)
      {
        if (_player != null)
        {
          _hub.Defer(() => _hub.CreateAndSubscribeBroker(_player, requestId));
        }
      }

      public void Unsubscribe(Guid id)
      {
        if (_player != null)
        {
          _hub.Defer(() => _hub.UnsubscribeBroker(_player, id));
        }
      }

      public void Publish(Guid id, Guid senderId, byte[] payload)
      {
        if (_player != null)
        {
          var time = _context.Time;
          _hub.Defer(() => _hub.PublishMessage(id, senderId, payload, time));
        }
      }

      public void Sync(Guid id, long from, long to)
      {
        if (_player != null)
        {
          _hub.Defer(() => _hub.SyncBroker(_player, id, from, to));
        }
      }

      public void Publish(Guid id, Guid senderId, byte commandType, byte[] payload)
      {
        if ((PlatformCommand)commandType == PlatformCommand.SharedCommand)
        {
          _context.SharedModelService.Execute(id, senderId, payload);
        }
        else
        {
          Publish(id, senderId, payload);
        }
      }

      public void CreateSharedModel(byte[] data)
      {
        _context.SharedModelService.CreateSharedModel(data);
      }

      public void LoadSharedModel(Guid id)
      {
        _context.SharedModelService.LoadSharedModel(id);
      }

      public void UnloadSharedModel(Guid id)
      {
        _context.SharedModelService.UnloadSharedModel(id);
      }
    }

    /// <summary>
    /// A trusted command goes to the player whose command (or shared command) sent it: it is kept
    /// until the player's ExecuteInboxCommand asks for it, and sent to the client, which then runs
    /// that ExecuteInboxCommand.
    /// </summary>
    private sealed class PlayerInboxService : IInboxService
    {
      private readonly Hub _hub;
      private readonly Player _player;

      public PlayerInboxService(Hub hub, Player player)
      {
        _hub = hub;
        _player = player;
      }

      public void Subscribe()
      {
      }

      public byte[] GetPayload()
      {
        return _player.InboxMessages.Dequeue();
      }

      public void Send(byte[] payload)
      {
        if (_player != null)
        {
          _player.InboxMessages.Enqueue(payload);
          _hub.Defer(() => _hub.DeliverInboxMessage(_player, payload));
        }
      }

      /// <summary>
      /// The message is framed as the client's inbox service frames it: the type, then the command.
      /// </summary>
      public void Send(byte type, byte[] payload)
      {
        var message = BrivatecMessageBuilder
          .Package(1048576)
          .Write(type)
          .Write(payload)
          .BuildCopy();

        Send(message);
      }
    }

    private sealed class PlayerDiscoveryService : IDiscoveryService
    {
      private readonly Hub _hub;
      private readonly Player _player;

      public PlayerDiscoveryService(Hub hub, Player player)
      {
        _hub = hub;
        _player = player;
      }

      public bool TryCreateDiscoverable(DiscoverySink sink, Guid id, IDiscoverable discoverable)
      {
        return TryCreateDiscoverable(sink, id.ToString(), discoverable);
      }

      public bool TryCreateDiscoverable(DiscoverySink sink, string id, IDiscoverable discoverable)
      {
        return _player != null && _hub.Discovery.TryCreate(sink, id, discoverable);
      }

      public void SaveDiscoverable(DiscoverySink sink, Guid id, IDiscoverable discoverable)
      {
        SaveDiscoverable(sink, id.ToString(), discoverable);
      }

      public void SaveDiscoverable(DiscoverySink sink, string id, IDiscoverable discoverable)
      {
        if (_player != null)
        {
          _hub.Discovery.Save(sink, id, discoverable);
        }
      }
    }

    private sealed class PlayerContentService : IContentService
    {
      private readonly Dictionary<Guid, byte[]> _content;

      public PlayerContentService(Dictionary<Guid, byte[]> content)
      {
        _content = content;
      }

      public byte[] GetContent(Guid transactionId)
      {
        byte[] data;
        return _content.TryGetValue(transactionId, out data) ? data : null;
      }
    }

    /// <summary>The events the commands send (model_event...) are kept on the hub, for tests.</summary>
    private sealed class PlayerAnalyticService : IAnalyticService
    {
      private readonly Hub _hub;

      public PlayerAnalyticService(Hub hub)
      {
        _hub = hub;
      }

      public Guid SendEvent(string eventType, Dictionary<string, string> properties)
      {
        return Guid.Empty;
      }

      public void SendEvent(AnalyticsEvent analyticsEvent)
      {
        _hub.AnalyticsEvents.Add(analyticsEvent);
      }
    }

    /// <summary>In-app purchases are dormant in the game: nothing is validated or paid.</summary>
    private sealed class NoIapService : IIapService
    {
      public void Validate(Guid transactionId, PurchaseProduct product, PurchaseReceipt receipt)
      {
      }

      public void UpdatePurchaseStatus(Guid transactionId, PurchaseStatus status)
      {
      }

      public void UpdatePurchaseStatus(Guid transactionId, PurchaseStatus status, string message)
      {
      }
    }

    private sealed class NoWalletService : IWalletService
    {
      public Guid WalletId
      {
        get { return Guid.Empty; }
      }

      public void Create(byte[] data)
      {
      }

      public void Send(byte[] payload)
      {
      }

      public List<Purchase> GetPendingPurchases()
      {
        return new List<Purchase>();
      }

      public void ValidatePurchase(Guid transactionId, Guid productId)
      {
      }
    }

    private sealed class NoCommunicationService : ICommunicationService
    {
      public void SendPush(string message, string androidTitle, int iosBadgeNumber, List<Guid> publicIds, long scheduledTimeEpochSeconds = 0)
      {
      }

      public void CancelPush(List<string> scheduledNotificationIds)
      {
      }
    }
  }
}
