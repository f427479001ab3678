using System;
using System.Collections.Generic;
using Brivatec.Sdk.Analytics;
using Brivatec.Sdk.Iap;
using Brivatec.Sdk.Serializers;

namespace Brivatec.Sdk
{

	//Context given to commands on execution
	public class ModelCommandContext
	{
		private readonly ISerializer _serializer;

		/// <summary>
		/// Only PublicId and the services are fixed here; BrivatecContext and Time are set per
		/// command by the model manager before each Execute call.
		/// </summary>
		public ModelCommandContext(Guid publicId, IContentManager contentManager, IAnalyticsManager analyticsManager,
			IModelManager modelClientService, ISerializer serializer)
		{
			PublicId = publicId;
			ContentManager = contentManager;
			AnalyticsManager = analyticsManager;
			ModelService = modelClientService;
			_serializer = serializer;
		}

		// Expose the services available in a game service command execution context
		public ICommandExecutionContext2 BrivatecContext { get; set; }

		//The current transaction time
		public long Time { get; set; }


		public Guid PublicId { get; private set; }
		public IContentManager ContentManager { get; private set; }
		public IAnalyticsManager AnalyticsManager { get; private set; }
		public IModelManager ModelService { get; private set; }

		/// <summary>
		/// Initiates broadcast of command on shared bus client side.
		/// Does not guarantee broadcast at some stage. Failure results in client being kicked off
		/// </summary>
		/// <param name="brokerId">Identifies the broker to send on. This alocation is managed by the game's
		/// backend server app and is usually communicated to clients by the game client side code
		/// e.g. for a PvP match a broker ID might be allocated by a matchmaking system and then sent
		/// to clients as part of a matchmaking response</param>
		/// <param name="command">The command to broadcast</param>
		public void PublishCommand(Guid brokerId, ISharedCommand command)
		{
			// The command is serialized with its type so the receiving side can rebuild the
			// concrete ISharedCommand; the sender's PublicId travels with it.
			BrivatecContext.SharedModelService.Execute(brokerId, PublicId, _serializer.SerializeWithType(command));
		}

		/// <summary>
		/// Sends a publically readable inbox message to another player.
		/// 
		/// Messages are limited to a maximum of 64K.
		/// Players should be online for the message to be delivered, but some best-effort storage is done
		/// to deliver messages that are sent whilst the target player is offline.
		/// </summary>
		/// <param name="brokerId"></param>
		/// <param name="message"></param>
		public void PublishMessage(Guid brokerId, ISharedMessage message)
		{
			// The message is serialized with its type and tagged with this player's PublicId.
			BrivatecContext.BrokerService.Publish(brokerId, PublicId, _serializer.SerializeWithType(message));
		}

		/// <summary>
		/// Creates a shared model when the request is recieved by the server.
		/// The developer needs to manage keep the guid id in their local model. Then used to publish to the shared model
		/// 
		/// Failure results in client being kicked off
		/// </summary>
		/// <param name="sharedModel">Model to add to all of the brokers share model list</param>
		public void CreateSharedModel(SharedModel sharedModel)
		{
			// The shared model is serialized with its type before being handed over; keep its Guid
			// in the local model to publish to it later.
			BrivatecContext.SharedModelService.CreateSharedModel(_serializer.SerializeWithType(sharedModel));
		}

		/// <summary>
		/// Unloads a shared model.
		/// 
		/// Failure results in client being kicked off
		/// </summary>
		/// <param name="sharedModelId">Model to remove</param>
		public void UnloadSharedModel(Guid sharedModelId)
		{
			// Takes only the id, so the model must have been created or loaded earlier under that
			// id.
			BrivatecContext.SharedModelService.UnloadSharedModel(sharedModelId);
		}

		/// <summary>
		/// Asks the shared model service to load the shared model with this id; pairs with
		/// UnloadSharedModel.
		/// </summary>
		public void LoadSharedModel(Guid sharedModelId)
		{
			BrivatecContext.SharedModelService.LoadSharedModel(sharedModelId);
		}

		/// <summary>
		/// Registers a discoverable object with the player's discovery service.
		/// </summary>
		/// <param name="discoverable">Object to save</param>
		public void SaveDiscoverable(IDiscoverable discoverable)
		{
			// Stored under this player's PublicId in the player sink, so each player has their own
			// entry.
			BrivatecContext.DiscoveryService.SaveDiscoverable(DiscoverySink.Player, PublicId, discoverable);
		}
		
		/// <summary>
		/// Registers a discoverable object with the global world discovery service.
		/// </summary>
		/// <param name="discoverable">Object to save</param>
		/// <param name="id">Id to use to store the discoverable object, this should be unique. Generally the ShardId is used</param>
		public void SaveWorldDiscoverable(IDiscoverable discoverable, string id)
		{
			// Unlike SaveDiscoverable, the caller supplies the key, so two calls with the same id
			// target the same world entry.
			BrivatecContext.DiscoveryService.SaveDiscoverable(DiscoverySink.World, id, discoverable);
		}

		//Called by SharedModel to sync broker
		public void RequestMessages(Guid brokerId, long from, long to)
		{
			// Requests the broker messages in the range from..to for this broker.
			BrivatecContext.BrokerService.Sync(brokerId, from, to);
		}

		/// <summary>
		/// Guid.Empty means the player has no wallet yet, so a fresh WalletModel is created;
		/// otherwise the existing wallet is loaded as a shared model by its id.
		/// </summary>
		public void LoadOrCreateWallet()
		{
			if (BrivatecContext.WalletService.WalletId == Guid.Empty)
			{
				var walletModel = new WalletModel();
				var data = _serializer.SerializeWithType(walletModel);
				BrivatecContext.WalletService.Create(data);
			}
			else
			{
				BrivatecContext.SharedModelService.LoadSharedModel(BrivatecContext.WalletService.WalletId);
			}
		}

		public void SendWalletCommand(ISharedCommand command)
		{
			// Serialized with its type, like other shared commands, so the wallet side can resolve
			// the concrete command.
			var bytes = _serializer.SerializeWithType(command);

			BrivatecContext.WalletService.Send(bytes);
		}

		public void NotificationSendPush(string message, string androidTitle, int iosBadgeNumber,
			List<Guid> publicIds)
		{
			// A schedule time of 0 is passed for an immediate send, as opposed to
			// NotificationSendPushScheduled.
			BrivatecContext.CommunicationService.SendPush(message, androidTitle, iosBadgeNumber, publicIds, 0L);
		}

		public void NotificationSendPushScheduled(string message, string androidTitle, int iosBadgeNumber,
			List<Guid> publicIds, long scheduledTimeEpochSeconds)
		{
			// scheduledTimeEpochSeconds is in seconds since the Unix epoch.
			BrivatecContext.CommunicationService.SendPush(message, androidTitle, iosBadgeNumber, publicIds,
				scheduledTimeEpochSeconds);
		}

		// Send a command that is executed immediately by the game service we are sending to, it can be sent to the game service
		// that created this game or any game service that shares the same game server.

		public void SendTrustedCommand(TrustedCommand command)
		{
			var bytes = _serializer.SerializeWithType(command);
			// The first argument is the inbox message type tag; ModelManager reads this byte first
			// to choose between trusted and support commands.
			BrivatecContext.InboxService.Send((byte) InboxMessageType.TrustedCommand, bytes);
		}
	}
}
