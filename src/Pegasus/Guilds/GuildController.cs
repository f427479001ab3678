/*
 * Tracks the local player's guild membership and guild chat, and turns UI requests such as create,
 * join, edit, invite, kick and promote into pipeline commands. Pipeline callbacks (shared models,
 * broker subscribe and unsubscribe, shared messages and executed commands) move the controller
 * through its GuildState values and raise the public events. A flow usually spans several
 * callbacks: a command is sent, the loaded GuildModel arrives in OnSharedModel, a shared command
 * confirms the change, and subscribing to the chat broker finishes it. Discovery coroutines and
 * GetGuildInfoById fetch guild listings, and the permission checks consult the guild rank table
 * from content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brivatec.Sdk;
using Brivatec.Sdk.Extensions;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.Logging;
using Pegasus.Model;
using Pegasus.Model.Discovery;
using Pegasus.Model.Guilds;
using Pegasus.UX.Popup;
using UnityEngine;
using QuareTor.Sdk.UX.Popup;
using UnityEngine.Analytics;

namespace Pegasus.Guilds {
	public class GuildController {
		private ILog _log = LogManager.GetLogger<GuildController>();
		private PlayerModel _player;
		private CommandPipeline _pipeline;
		private InboxController _inbox;
		/// <summary>
		/// Cache of discovery results keyed by guild id, filled by GetGuildInfoById and cleared for
		/// the current guild after every shared guild command, and after leave commands, so later
		/// lookups fetch fresh data.
		/// </summary>
		private Dictionary<Guid, GuildDiscovery> _guildInfos = new Dictionary<Guid, GuildDiscovery>();
		/// <summary>
		/// Chat messages for this controller in arrival order; added from the chat broker and by
		/// DebugChatMessage, and cleared when the player joins or creates a guild.
		/// </summary>
		private List<ChatMessage> _messages = new List<ChatMessage>();
		/// <summary>
		/// Every event starts with an empty handler so it can be raised without a null check.
		/// </summary>
		public event Action<GuildState, GuildController> GuildStateChanged   = (state, controller) => {};
		public event Action<Guid, GuildModel>            GuildCreated        = (guid, model   ) => {};
		public event Action<Guid>                        JoinFailed          = (guid          ) => {};
		public event Action<ISharedCommand>              GuildCommandExecuted = (cmd           ) => {};
		public event Action<ChatMessage>                 Message             = (message       ) => {};
		public event Action                              MessagesRead        = (              ) => {};
		public event Action                              GuildRequestsChanged = (              ) => {};
		public event Action 							GuildInvitesChanged = (				  ) => {};


		public GuildController(PlayerModel player, CommandPipeline pipeline, InboxController inbox) {
			_player   = player;
			_pipeline = pipeline;
			_inbox    = inbox;
		}

		public long LoadedChatSequence { get; protected set; }

		public PlayerModel Player {
			get { return _player; }
		}

		public CommandPipeline Pipeline {
			get { return _pipeline; }
		}

		public GuildModel Guild { get; private set; }

		public Guid GuildId { get; private set; }

		public GuildState GuildState { get; protected set; }

		public long LastMessageSeenTime {
			get { return _player.LastChatMessageTimestamp; }
		}

		/// <summary>
		/// Finds the first message newer than the last-seen timestamp and counts every unmuted
		/// message from there to the end of the list. For example, with times 10, 20, 15, 30 and a
		/// seen timestamp of 12, counting starts at index 1 and gives 3 if no sender is muted.
		/// </summary>
		public int NewMessageCount {
			get {
				for (int i = 0; i < _messages.Count; i++) {
					if (_messages[i].Message.Time > _player.LastChatMessageTimestamp) {
						int c = 0;
						for (; i < _messages.Count; i++) {
							if (!_player.IsMuted(_messages[i].SenderId)) {
								c++;
							}
						}
						return c;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Works like NewMessageCount but also skips system messages, so it counts only messages
		/// that players wrote.
		/// </summary>
		public int NewChatMessageCount {
			get {
				for (int i = 0; i < _messages.Count; i++) {
					if (_messages[i].Message.Time > _player.LastChatMessageTimestamp) {
						int c = 0;
						for (; i < _messages.Count; i++) {
							if (!_player.IsMuted(_messages[i].SenderId) && !_messages[i].Message.IsSystemMessage) {
								c++;
							}
						}
						return c;
					}
				}
				return 0;
			}
		}

		public Guid CurrentChatBrokerId {
			// Returns Guid.Empty while no guild model is loaded.
			get { return Guild == null ? Guid.Empty : Guild.ChatBrokerId; }
		}

		/// <summary>
		/// Returns the live list rather than a copy, so callers see later additions.
		/// </summary>
		public List<ChatMessage> Messages {
			get { return _messages; }
		}

		/// <summary>
		/// Starts from an empty guild: it loads the player's guild if one is recorded, or settles
		/// in None, and then subscribes to the pipeline callbacks. Each call subscribes the
		/// handlers again, so it is meant to run once per controller.
		/// </summary>
		public void Init() {
			GuildId = Guid.Empty;
			Guild   = null;
			Guid guildId = Player.GuildId;
			if (guildId != Guid.Empty) {
				_log.Debug(() => { return string.Format("Loading Guild {0}", guildId); });
				ChangeState(GuildState.Loading);
				// The loaded model comes back through OnSharedModel while the state is Loading.
				Pipeline.ExecuteCommand(new LoadGuildCommand() { GuildId = guildId });
			} else {
				_log.Debug(() => { return string.Format("Player not in guild"); });
				ChangeState(GuildState.None);
			}
			Pipeline.OnSharedModel       += OnSharedModel;
			Pipeline.OnUnsubscribeBroker += OnUnsubscribeBroker;
			Pipeline.OnSubscribeBroker   += OnSubscribeBroker;
			Pipeline.OnSharedMessage     += OnSharedMessage;
			Pipeline.OnCommandExecuted += Pipeline_OnCommandExecuted;
		}

		/// <summary>
		/// Handles local command results that affect discovery data or the request list, as opposed
		/// to the guild-wide shared commands handled in OnSharedCommandExecuted.
		/// </summary>
		private void Pipeline_OnCommandExecuted(ModelCommand command)
		{
			if(command is CancelRequestJoinGuildCommand)
			{
				GuildRequestsChanged.Invoke();
			}
			else if(command is LeaveGuildSuccessfulCommand)
			{
				//Force refresh
				_guildInfos.Remove((command as LeaveGuildSuccessfulCommand).GuildId);
			}
			else if(command is ForceLeaveGuildCommand)
			{
				//Force refresh
				_guildInfos.Remove((command as ForceLeaveGuildCommand).GuildId);
			}
		}

		/// <summary>
		/// Any state other than Joining forgets the pending join target, so OnSharedModel only
		/// shows the full-guild popup while a join is in progress. GuildStateChanged is raised only
		/// when the state actually changes.
		/// </summary>
		private void ChangeState(GuildState newState) {
			if (newState != GuildState.Joining) {
				_guildToJoin = Guid.Empty;
			}
			if (newState != GuildState) {
				GuildState = newState;
				GuildStateChanged(GuildState, this);
			}
		}

		/// <summary>
		/// Finishes a leave once the broker being left drops, and treats losing the broker while
		/// joining as a failed join that raises JoinFailed.
		/// </summary>
		void OnUnsubscribeBroker(Guid id) {
			// _leavingFromId is recorded by LeaveGuild, so only the guild being left can complete
			// the Leaving state.
			if (GuildState == GuildState.Leaving && _leavingFromId != Guid.Empty && _leavingFromId == id) {
				Guild   = null;
				GuildId = Guid.Empty;
				ChangeState(GuildState.None);
				_leavingFromId = Guid.Empty;
			} else if (GuildState == GuildState.Joining && id == GuildId) {
				Guild   = null;
				GuildId = Guid.Empty;
				ChangeState(GuildState.None);
				JoinFailed(id);
			}
			_log.Debug(() => { return string.Format("OnUnsubscribeBroker {0}", id); });
		}

		/// <summary>
		/// Builds a chat message locally and appends it straight to the list, raising Message
		/// without sending anything through the pipeline. It uses the current chat broker id and a
		/// fixed default sender id.
		/// </summary>
		public void DebugChatMessage(DateTime timestamp, string msg = null) {
			ChatSharedMessage newMessage = new ChatSharedMessage();
			newMessage.Time = timestamp.ToUnixTimeMilliseconds();

			Guid playerId = new Guid();
			string label  = string.Format("Player {0}", playerId.ToString().Substring(0, 3));
			if (string.IsNullOrEmpty(msg)) {
				newMessage.Message = "Debug message from " + label + " at " + timestamp.ToLocalTime();
			} else {
				newMessage.Message = msg;
			}

			ChatMessage chatMsg = new ChatMessage();
			chatMsg.Message  = newMessage;
			chatMsg.SenderId = playerId;
			chatMsg.BrokerId = CurrentChatBrokerId;

			_messages.Add(chatMsg);
			Message(chatMsg);
		}

		/// <summary>
		/// A null model means the requested guild could not be loaded. When it was the pending join
		/// target, the player sees a full-guild popup and the state returns to None. When it is the
		/// player's recorded guild, the player is forced out.
		/// </summary>
		void OnSharedModel(Guid id, SharedModel sharedModel) {
			if (sharedModel == null) {
				if (id == _guildToJoin) {
					SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, popup => {
						string title   = Pegasus.UX.Localization.Instance.GetText("LOC_UI_GUILD_ERROR_FULL_TITLE");
						string message = Pegasus.UX.Localization.Instance.GetText("LOC_UI_GUILD_ERROR_FULL_MESSAGE");
						string close   = Pegasus.UX.Localization.Instance.GetText("LOC_CLOSE");
						popup.Init(title, message, close, null, null);
					});
					ChangeState(GuildState.None);
					return;
				}
				if (id == Player.GuildId) {
					Pipeline.ExecuteCommand(new ForceLeaveGuildCommand() { GuildId = id, Player = new ModelRef<PlayerModel>(_player) });
					ChangeState(GuildState.None);
				}
				return;
			}
			// Guild models are accepted only while a flow expects one: never in None, and while
			// Loading only for the player's own guild.
			if (sharedModel is GuildModel) {
				if (GuildState == GuildState.None) {
					_log.Error(() => { return string.Format("OnSharedModel: Unknown guild model receivet (Loaded:{0} {1})", id, sharedModel); });
					return;
				}
				if (GuildState == GuildState.Loading && id != Player.GuildId) {
					_log.Error(() => { return string.Format("OnSharedModel: Loaded guild model is not players own guild (Loaded:{0} Players:{1})", id, Player.GuildId); });
					return;
				}

				// Registers for the guild's shared commands only when a different guild arrives,
				// so repeated models for the same id do not register twice.
				if (GuildId != id) {
					GuildId = id;
					Guild   = (GuildModel)sharedModel;
					Pipeline.RegisterOnSharedCommandExecuted(Guild, OnSharedCommandExecuted);
				}

				// The next step depends on the flow. Loading goes straight to chat subscription.
				// Creating and Joining first confirm membership with JoinOpenGuildCommand, whose
				// shared result is handled in OnSharedCommandExecuted.
				if (GuildState == GuildState.Loading) {
					Pipeline.ExecuteCommand(new SubscribeGuildChatCommand() { GuildId = GuildId });
					_log.Debug(() => { return string.Format("OnSharedModel Loaded players guild {0} {1} (GuildModel)", id, sharedModel); });
				} else if (GuildState == GuildState.Creating) {
					Pipeline.ExecuteCommand(new JoinOpenGuildCommand(Player, id));
					_log.Debug(() => { return string.Format("OnSharedModel Loaded creating guild {0} {1} (GuildModel)", id, sharedModel); });
				} else if (GuildState == GuildState.Joining) {
					Pipeline.ExecuteCommand(new JoinOpenGuildCommand(Player, id));
					_log.Debug(() => { return string.Format("OnSharedModel Loaded joining guild {0} {1} (GuildModel)", id, sharedModel); });
				}

				_log.Debug(() => { return string.Format("Guild info: {2} Member(s), JoinType: {0}, Chat broker: {1}, Join Requests: {3}", Guild.JoinType.ToString(), Guild.ChatBrokerId, Guild.Members.Count, (Guild.PendingRequests == null ? 0 : Guild.PendingRequests.Count)); });
			}
		}
		/// <summary>
		/// Reacts to commands executed on the guild's shared model and raises the matching events.
		/// Several branches read Guild without a null check, so they expect a loaded guild.
		/// </summary>
		void OnSharedCommandExecuted(Guid senderId, ISharedCommand sharedCommand) {
			if (sharedCommand is JoinOpenGuildSharedCommand) {
				// Only the local player's own join continues a create or join flow. Membership is
				// checked on the model, and a player who is not listed is forced out rather than
				// subscribed to chat.
				if (senderId == _pipeline.PublicId) {
					if (GuildState == GuildState.Creating || GuildState == GuildState.Joining) {
						if (Guild.HasMember(_pipeline.PublicId)) {
							// Messages from any earlier guild are dropped before the new guild's
							// chat is loaded.
							_messages.Clear();
							Pipeline.ExecuteCommand(new SubscribeGuildChatCommand() { GuildId = GuildId });
						} else {
							Pipeline.ExecuteCommand(new ForceLeaveGuildCommand() { GuildId = GuildId, Player = new ModelRef<PlayerModel>(_player) });
						}
					}
				}
			}
			// During creation this shared command completes the flow, which sets Normal and raises
			// GuildCreated.
			if (sharedCommand is SetGuildChatSharedCommand) {
				if (GuildState == GuildState.Creating) {
                    
					ChangeState(GuildState.Normal);
					GuildCreated(GuildId, Guild);
					_log.Info(() => { return string.Format("Guild Created id :{0}", GuildId); });
				}
			}

			// Any kick that leaves the local player outside the member list makes this client
			// leave too.
			if (sharedCommand is KickGuildMemberSharedCommand) {
				if (!Guild.HasMember(_pipeline.PublicId)) {
					LeaveGuild();
				}
			}

			// When an edit leaves the guild Open, every pending request is accepted automatically.
			// Player data is looked up first to get each requester's inbox id, and
			// AcceptJoinRequest still applies its own permission check.
			if (sharedCommand is EditGuildSharedCommand) {
				if (Guild.JoinType == GuildJoinType.Open) {
					if(Guild.PendingRequests != null && Guild.PendingRequests.Count > 0)
					{
						List<string> playerIdStrings = new List<string>();
						foreach (var kvp in Guild.PendingRequests) {
							playerIdStrings.Add(kvp.Key.ToString());
						}

						if (Guild.JoinType == GuildJoinType.Open) {
							_pipeline.GetDiscoverable<PlayerDataInfoDiscovery>(DiscoverySink.Player, playerIdStrings.ToArray(), delegate (PlayerDataInfoDiscovery[] obj) {
								if (obj != null) {
									for (int i = 0; i < obj.Length; i++) {
										AcceptJoinRequest(obj[i].PlayerId, obj[i].InboxId);
									}
								}
							});
						}
					}
				}
			}

			// Any shared change makes the cached discovery entry for this guild stale.
			_guildInfos.Remove(GuildId);
			GuildCommandExecuted(sharedCommand);
			if (sharedCommand is RequestJoinGuildSharedCommand ||
				sharedCommand is CancelRequestJoinGuildSharedCommand ||
				sharedCommand is AcceptJoinRequestSharedCommand ||
				sharedCommand is RejectJoinRequestSharedCommand) {
				GuildRequestsChanged();
			}

			if(sharedCommand is InviteToGuildSharedCommand ||
				sharedCommand is AddGuildInviteSharedCommand ||
				sharedCommand is CancelGuildInvitationCommandSharedCommand ||
				sharedCommand is RejectGuildInvitationSharedCommand ||
				sharedCommand is AddPlayerToInviteOnlyGuildSharedCommand)
			{
				GuildInvitesChanged();
			}
			
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift the items still to be visited.
		/// </summary>
		private void ClearMessages(Guid broker) {
			for (int i = _messages.Count - 1; i >= 0; i--) {
				if (_messages[i].BrokerId == broker) {
					_messages.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// A subscribe with request id 1001, while the guild has no chat broker, sets the new
		/// broker as the guild chat; its shared result later completes creation. Any other
		/// subscribe moves the state to Normal.
		/// </summary>
		void OnSubscribeBroker(Guid id, long sequence, long requestId) {
			if (Guild != null && Guild.ChatBrokerId == Guid.Empty && requestId == 1001L) {
				_log.Debug(() => { return string.Format("OnSubscribeBroker {0} (Guild Chat Broker) sequence {1}", id, sequence); });
				Pipeline.ExecuteCommand(new SetGuildChatCommand() { GuildId = GuildId, ChatBrokerId = id });
			} else {
				ChangeState(GuildState.Normal);
				_log.Debug(() => { return string.Format("OnSubscribeBroker {0} sequence {1}", id, sequence); });
			}

			// Records the chat broker's latest sequence and syncs up to the last 100 messages. For
			// example, sequence 250 syncs 150 to 250, and sequence 40 syncs 1 to 40, because the
			// start is clamped to 1.
			if (Guild != null && id == Guild.ChatBrokerId && Guild.ChatBrokerId != Guid.Empty) {
				LoadedChatSequence = sequence;
				if (sequence > 0) {
					long from = Math.Max(sequence - 100, 1L);
					long to   = sequence;
					Pipeline.ExecuteCommand(new SyncBrokerCommand() { Guid = id, FromSequenceNumber = from, ToSequenceNumber = to });
				}
			}
		}

		/// <summary>
		/// Only messages from the current guild's chat broker are stored. A message whose sequence
		/// equals the loaded chat sequence, the last one of the sync, triggers a player-info
		/// request for every sender in the list.
		/// </summary>
		void OnSharedMessage(Guid brokerId, long sequenceId, Guid senderId, ISharedMessage message) {
			if (this.Guild == null) {
				return;
			}
			if (brokerId == this.Guild.ChatBrokerId) {
				ChatMessage chat = new ChatMessage() {
					Message     = (ChatSharedMessage)message,
					SequenceId  = sequenceId,
					SenderId    = senderId,
					BrokerId    = brokerId
				};
				_messages.Add(chat);
				Message(chat);
				_log.Trace(() => { return "Chat msg from:" + chat.SenderId + " : " + chat.Message.Message + " time:" + chat.Message.Time; });
			}
			
			if (sequenceId == LoadedChatSequence)
			{
				Guid[] guids = Messages.Select(x => x.SenderId).ToArray();
				SingletonMonoBehaviour<GameManager>.Instance.PlayerInfoController.GetPlayerInfos(guids, null);
			}
			
		}

		/// <summary>
		/// Sending counts as reading, so MessagesRead is raised as well.
		/// </summary>
		public void SendChatMessage(string msg) {
			if (Guild == null || GuildId == Guid.Empty) {
				_log.Error(() => { return "Player not in Guild!"; });
				return;
			}
			Pipeline.ExecuteCommand(new SendChatMessageCommand() { Player = new ModelRef<PlayerModel>(Player), Guid = CurrentChatBrokerId, Message = msg });
			MessagesRead();
		}

		public class ChatMessage {
			public ChatSharedMessage Message;
			public Guid              SenderId;
			public Guid              BrokerId;
			public long              SequenceId;
		}

		public class GuildCreationParameters {
			public string     Name;
			public Guid       GuildId;
			public GuildModel GuildModel;
		}

		/// <summary>
		/// Refused while a guild is set. Other join requests are cancelled, and the state becomes
		/// Creating so that the created model arriving in OnSharedModel continues with the join
		/// step. IdNumber uses Unity's integer Random.Range, whose upper bound is exclusive, giving
		/// 0 to 9998.
		/// </summary>
		public void CreateNewGuild(string name, string description, int badgeIconId, int badgeColorId, int badgeStyleId, GuildPurpose guildPurpose, GuildJoinType joinType, int levelRequirement) {
			_log.Info(() => { return "Creating new Guild..."; });
			if (Guild != null || GuildId != Guid.Empty) {
				_log.Error(() => { return "Player already in Guild!"; });
				return;
			}
			CancelJoinRequests();
			ChangeState(GuildState.Creating);
			Pipeline.ExecuteCommand(new CreateGuildCommand() { 
				Player             = new ModelRef<PlayerModel>(Player),                                           
				Cashier            = new ModelRef<CashierModel>(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier), 
				IdNumber           = UnityEngine.Random.Range(0, 9999), 
				Name               = name, 
				Description        = description, 
				BadgeIconId        = badgeIconId, 
				BadgeColorId       = badgeColorId, 
				BadgeStyleId       = badgeStyleId, 
				LevelRequirement   = levelRequirement, 
				Purpose            = guildPurpose, 
				JoinType           = joinType
			});
		}

		/// <summary>
		/// Requires a loaded guild and edit rights. A player without toggle-open rights may still
		/// edit, but only if the join type stays the same.
		/// </summary>
		public void EditGuild(string name, string description, int badgeIconId, int badgeColorId, int badgeStyleId, GuildPurpose guildPurpose, GuildJoinType joinType, int levelRequirement) {
			if (Guild == null || GuildId == Guid.Empty) {
				_log.Error(() => { return "Player not in Guild!"; });
				return;
			}

			if(!CanEditDetails())
			{
				_log.Error(() => { return "You are not allowed to edit"; });
				return;
			}
			
			if(!CanEditOpenState())
			{
				if(joinType != Guild.JoinType)
				{
					_log.Error(() => { return "You are not allowed to edit join type"; });
					return;
				}
			}

			Pipeline.ExecuteCommand(new EditGuildCommand() {
				Player             = new ModelRef<PlayerModel>(Player),
				Name               = name,
				Description        = description,
				BadgeIconId        = badgeIconId,
				BadgeColorId       = badgeColorId,
				BadgeStyleId       = badgeStyleId,
				LevelRequirement   = levelRequirement,
				Purpose            = guildPurpose,
				JoinType           = joinType
			});
		}

		/// <summary>
		/// Chooses the path from the discovered join type: Open joins directly and RequestOnly
		/// sends a request. InviteOnly guilds and guilds that banned the player are refused.
		/// </summary>
		public void JoinGuild(GuildDiscovery guildInfo) {
			if (Guild != null || GuildId != Guid.Empty) {
				_log.Error(() => { return "Player already in Guild!"; });
				return;
			}

			if(guildInfo.JoinType == GuildJoinType.InviteOnly)
			{
				_log.Error(() => { return "Can't join to a invite only guild"; });
				return;
			}

			if (Player.IsBanned(guildInfo.GuildId)) {
				_log.Error(() => { return "You are banned from the guild"; });
				return;
			}

			if (guildInfo.JoinType == GuildJoinType.Open) {
				JoinOpenGuild(guildInfo.GuildId);
			} else if (guildInfo.JoinType == GuildJoinType.RequestOnly) {
				RequestJoinGuild(guildInfo.GuildId);
			}
		}
		
		/// <summary>
		/// Only runs from the None state for a new, non-empty id. The state is set to Joining
		/// before _guildToJoin is stored, because any other state would clear it. The add command
		/// is followed by loading the guild, which continues in OnSharedModel.
		/// </summary>
		public void JoinOpenGuild(Guid id) {
			if (Guild != null || GuildId != Guid.Empty) {
				_log.Error(() => { return "Player already in Guild!"; });
				return;
			}
			if (id == Guid.Empty || Player.GuildId == id) { return; }
			if (GuildState != GuildState.None) { return; }
			CancelJoinRequests();
			_log.Info(() => { return "Attempting to join open guild " + id; });
			ChangeState(GuildState.Joining);
			_guildToJoin = id;
			Pipeline.ExecuteCommand(new AddPlayerToOpenGuildCommand(Player, id));
			Pipeline.ExecuteCommand(new LoadGuildCommand() { GuildId = id });
		}

		/// <summary>
		/// Does nothing if a request to this guild already exists. Otherwise it cancels every other
		/// request first and sends a new one with a freshly generated id.
		/// </summary>
		public void RequestJoinGuild(Guid id) {
			if (Guild != null || GuildId != Guid.Empty) {
				_log.Error(() => { return "Player already in Guild!"; });
				return;
			}
			if (id == Guid.Empty || Player.GuildId == id || Player.GuildJoinRequests.ContainsKey(id)) { return; }
			CancelJoinRequests();
			_log.Info(() => { return "Sending request to join closed guild " + id; });
			Pipeline.ExecuteCommand(new RequestJoinGuildCommand(Player, id, Guid.NewGuid()));
		}

		/// <summary>
		/// Ignores empty ids and the player's current guild. playerCancelled is passed through to
		/// the command.
		/// </summary>
		public void CancelJoinRequest(Guid id, bool playerCancelled = true) {
			if (id == Guid.Empty || Player.GuildId == id) { return; }
			_log.Info(() => { return "Canceling request to join closed guild " + id; });
			Pipeline.ExecuteCommand(new CancelRequestJoinGuildCommand(Player, id, playerCancelled));
		}

		/// <summary>
		/// Requires accept rights and looks up the stored request for playerId in the loaded
		/// guild's pending requests.
		/// </summary>
		public void AcceptJoinRequest(Guid playerId, Guid inboxId) {
			if(!CanAccept())
			{
				_log.Info(() => { return "You are not allowed to accept"; });
				return;
			}
			_log.Info(() => { return "Accepting join request of " + playerId + " to join closed guild " + GuildId; });
			Pipeline.ExecuteCommand(new AcceptJoinRequestCommand(playerId, GuildId, inboxId, Guild.PendingRequests[playerId]));
		}

		public void RejectJoinRequest(Guid playerId, Guid inboxId) {
			if(!CanAccept())
			{
				_log.Info(() => { return "You are not allowed to reject"; });
				return;
			}
			_log.Info(() => { return "Rejecting join request of " + playerId + " to join closed guild " + GuildId; });
			Pipeline.ExecuteCommand(new RejectJoinRequestCommand(playerId, GuildId, inboxId, Guild.PendingRequests[playerId]));
		}

		public void InviteToGuild(Guid targetId, Guid targetInboxId)
		{
			if(!CanInvite(targetId))
			{
				_log.Info(() => { return "You are not allowed to invite " + targetId; });
				return;
			}

			Pipeline.ExecuteCommand(new InviteToGuildCommand(targetId, targetInboxId, Player, Guid.NewGuid()));
		}

		/// <summary>
		/// Follows the same guards as JoinOpenGuild, then checks expiry: invite.Time plus the
		/// configured seconds times 1000 must not be before the pipeline time. For example, an
		/// invite at 1,000,000 with 3600 seconds expires after 4,600,000. _guildToJoin is not set
		/// on this path.
		/// </summary>
		public void AcceptGuildInvite(Guid targetId, PendingGuildInvite invite)
		{
			if (Guild != null || GuildId != Guid.Empty) {
				_log.Error(() => { return "Player already in Guild!"; });
				return;
			}
			if (targetId == Guid.Empty || Player.GuildId == targetId) { return; }
			if (GuildState != GuildState.None) { return; }
			var cfg = _pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

			if (invite.Time + (cfg.GuildInviteExpirationSecs * 1000) < _pipeline.Time)
			{
				_log.Error(() => "Invitation has expired");
				return;
			}

			CancelJoinRequests();
			_log.Info(() => { return "Attempting to join invite only guild " + targetId; });
			ChangeState(GuildState.Joining);
			Pipeline.ExecuteCommand(new AddPlayerToInviteOnlyGuildCommand(Player, targetId));
			Pipeline.ExecuteCommand(new LoadGuildCommand() { GuildId = targetId });
		}

		public void RejectGuildInvite(Guid targetId, Guid targetInboxId)
		{
			if(targetId == Guid.Empty || targetInboxId == Guid.Empty){ return; }
			_log.Info(() => { return "Rejecting guild invite " + targetId; });

			Pipeline.ExecuteCommand(new RejectGuildInvitationCommand(targetId, targetInboxId));
		}
		public void CancelGuildInvite(Guid targetId, Guid targetInboxId)
		{
			if(targetId == Guid.Empty || targetInboxId == Guid.Empty) { return; }

			if(!CanInvite(targetId))
			{
				_log.Info(() => { return "You are not allowed to cancel invite " + targetId; });
				return;
			}
			_log.Info(() => { return "Rejecting guild invite " + targetId; });

			Pipeline.ExecuteCommand(new CancelGuildInvitationCommand(targetId, targetInboxId, Player));
		}

		/// <summary>
		/// permanent selects the ban check instead of the kick check, and both cases send the same
		/// kick command.
		/// </summary>
		public void KickOrBanMember(Guid targetId, Guid targetInboxId, bool permanent)
		{
			if(permanent)
			{
				if(!CanBan(targetId))
				{
					_log.Info(() => { return "You are not allowed to ban " + targetId; });
					return;
				}
			}
			else
			{
				if(!CanKick(targetId))
				{
					_log.Info(() => { return "You are not allowed to kick " + targetId; });
					return;
				}
			}
			Pipeline.ExecuteCommand(new KickGuildMemberCommand(targetId, targetInboxId, Player, permanent));
		}

		/// <summary>
		/// Sends the same promote command as Promote. CanTransferLeader limits it to a leader
		/// acting on a co-leader.
		/// </summary>
		public void TransferLeader(Guid targetId)
		{
			if(!CanTransferLeader(targetId))
			{
				_log.Info(() => { return "You are not allowed to promote " + targetId; });
				return;
			}

			Pipeline.ExecuteCommand(new PromoteDemoteGuildRankCommand(targetId, Player, true));
		}

		public void Promote(Guid targetId)
		{
			if(!CanPromote(targetId))
			{
				_log.Info(() => { return "You are not allowed to promote " + targetId; });
				return;
			}

			Pipeline.ExecuteCommand(new PromoteDemoteGuildRankCommand(targetId, Player, true));
		}

		public void Demote(Guid targetId)
		{
			if(!CanDemote(targetId))
			{
				_log.Info(() => { return "You are not allowed to demote " + targetId; });
				return;
			}

			Pipeline.ExecuteCommand(new PromoteDemoteGuildRankCommand(targetId, Player, false));
		}		

		/// <summary>
		/// Copies the keys first so the loop is unaffected if the cancel commands change the
		/// dictionary.
		/// </summary>
		public void CancelJoinRequests() {
			Guid[] guildIDsToCancel = Player.GuildJoinRequests.Keys.ToArray();
			for (int i = 0; i < guildIDsToCancel.Length; i++) {
				CancelJoinRequest(guildIDsToCancel[i]);
			}
		}

		/// <summary>
		/// Guild id being left, matched in OnUnsubscribeBroker to finish the leave; reset to empty
		/// once matched.
		/// </summary>
		Guid _leavingFromId;

		/// <summary>
		/// Clears the local guild right away, and OnUnsubscribeBroker moves the state from Leaving
		/// to None when the broker drops.
		/// </summary>
		public void LeaveGuild() {
			_log.Info(() => { return "Leaving guild " + Player.GuildId; });
			ChangeState(GuildState.Leaving);
			Pipeline.ExecuteCommand(new LeaveGuildCommand(Player));
			_leavingFromId  = GuildId;
			GuildId = Guid.Empty;
			Guild   = null;
		}

		/// <summary>
		/// Uses the last message's time as the new seen timestamp and only sends it when that time
		/// is newer than the stored one.
		/// </summary>
		public void MarkAllChatMessagesAsRead() {
			if (_messages.Count > 0 && _messages[_messages.Count-1].Message.Time > Player.LastChatMessageTimestamp) {
				Pipeline.ExecuteCommand(new SetLastMessageTimeCommand() { Player = new ModelRef<PlayerModel>(Player), Timestamp = _messages[_messages.Count-1].Message.Time });
				MessagesRead();
			}
		}

		/// <summary>
		/// Appends results not already present by GuildId, and limit counts added guilds rather
		/// than scanned ones. For example, with limit 2, input A, B, C and B already in the output,
		/// A and C are added.
		/// </summary>
		void AddDiscoveryResults(string bucketId, List<GuildDiscovery> resultsOut, GuildDiscovery[] resultsIn, int limit) {
			_log.Info(() => string.Format("Bucket {0} found {1} guilds..", bucketId, resultsIn.Length));
			for (int j = 0, i = 0; i < resultsIn.Length && j < limit; i++) {
				bool found = false;
				for (int k = 0; k < resultsOut.Count; k++) {
					if (resultsOut[k].GuildId == resultsIn[i].GuildId) {
						found = true;
						break;
					}
				}
				if (!found) {
					resultsOut.Add(resultsIn[i]);
					j++;
				}
			}
		}

		/// <summary>
		/// Starts the pending-request lookup and every GetDefaultBucket search together and counts
		/// the queries still running. It then polls every 0.5 seconds and reports partial results
		/// only when the count grew. The final call passes true. If every query finishes before the
		/// loop, only the final call happens.
		/// </summary>
		public IEnumerator CoDefaultGuildDiscovery(Action<List<GuildDiscovery>, bool> resultsCallback) {
			List<GuildDiscovery> results = new List<GuildDiscovery>();
			 
			int queriesRunning = 0;
			 
			if (_player.GuildJoinRequests.Count > 0) {
				queriesRunning++;
				string[] pendingRequestIds = _player.GuildJoinRequests.Keys.Select(key => key.ToString()).ToArray();
				_log.Debug(() => { return  "Discovering guilds with pending requests: " + string.Join(",", pendingRequestIds); });
				_pipeline.GetDiscoverable<GuildDiscovery>(DiscoverySink.Shared, pendingRequestIds, delegate (GuildDiscovery[] pendingResults) {
					// Guilds the player has asked to join are added without the duplicate check
					// that the bucket results get.
					results.AddRange(pendingResults);
					queriesRunning--;
				});
			}
		 
			List<GuildSearchParams> searchParams = _pipeline.ContentManager.GetContent<GuildSearchParamsList>("BinaryGed/GuildSearchParamsList");
			foreach (var discoveryItem in searchParams) {
				if (discoveryItem.DiscoveryType == "GetDefaultBucket") {
					_log.Debug(() => { return string.Format("Default search {0}: MinMembers: {1}, MaxMembers: {2}, JoinType: {3}, Result limit: {4}, "
						+ "Purpose: {5}", discoveryItem.Id, discoveryItem.MinMembers, discoveryItem.MaxMembers, 
						discoveryItem.JoinType, discoveryItem.ResultLimit, discoveryItem.Purpose); });
					queriesRunning++;
					_pipeline.Discover<GuildDiscovery>(DiscoverySink.Shared, "GetDefaultBucket", new string[] { 
						discoveryItem.ResultLimit.ToString() , discoveryItem.MinMembers.ToString(),  discoveryItem.MaxMembers.ToString() 
					}, 
					delegate (GuildDiscovery[] bucketResults) {
						AddDiscoveryResults(discoveryItem.Id, results, bucketResults, discoveryItem.ResultLimit);
						queriesRunning--;
					});
				} else if(!string.IsNullOrEmpty(discoveryItem.DiscoveryType)) {
					_log.Error(() => { return string.Format("Unsupported search {0} with type {1}", discoveryItem.Id, discoveryItem.DiscoveryType); });
				}
			}


			_log.Trace(() => "Waiting for guild discovery...");
		 
			int lastResultCount = 0;
			while (queriesRunning > 0) {
				yield return new WaitForSeconds(0.5f);
				if (lastResultCount != results.Count) {
					lastResultCount = results.Count;
					resultsCallback(results, false);
				}
			}
			resultsCallback(results, true);
			 
		}

		/// <summary>
		/// resultsFound starts at -1 to mean no answer yet, so the coroutine waits frame by frame
		/// until the callback sets it, even to 0. One result is picked at random from the bucket,
		/// or null if the bucket is empty.
		/// </summary>
		public IEnumerator CoSingleGuildDiscovery(Action<GuildDiscovery> resultCallback)
		{
			int resultsFound = -1;

			GuildSearchParams searchParam = _pipeline.ContentManager.GetContent<GuildSearchParamsList>("BinaryGed/GuildSearchParamsList").Find(a => a.Id == "SingleGuildSuggestion");

			GuildDiscovery result = null;
			
			_log.Debug(() => { return string.Format("Single guild search {0}: MinMembers: {1}, MaxMembers: {2}, JoinType: {3}, Result limit: {4}, "
				+ "Purpose: {5}", searchParam.Id, searchParam.MinMembers, searchParam.MaxMembers, 
				searchParam.JoinType, searchParam.ResultLimit, searchParam.Purpose); });

			_pipeline.Discover<GuildDiscovery>(DiscoverySink.Shared, "GetDefaultBucket", new string[] { 
					searchParam.ResultLimit.ToString() , searchParam.MinMembers.ToString(),  searchParam.MaxMembers.ToString(), "'"+ searchParam.JoinType +"'", "'"+ searchParam.Purpose +"'"
				}, 
				delegate (GuildDiscovery[] bucketResults) {
					System.Random rng = new System.Random();
					resultsFound = bucketResults.Length;
					result = bucketResults.Length > 0 ? bucketResults[rng.Next(0, bucketResults.Length)] : null;
				}
			);

			_log.Trace(() => "Waiting for guild discovery...");

			while (resultsFound < 0)
				yield return null;
			
			resultCallback(result);
		}

		/// <summary>
		/// Normalizes the name to lowercase letters and digits, so "Star Fox!" becomes "starfox".
		/// The bucket name and argument list are chosen by which of the purpose and join-type
		/// filters are set, and up to 50 guilds are requested.
		/// </summary>
		public IEnumerator CoDiscoverGuildsByName(Action<List<GuildDiscovery>, bool> resultsCallback, string name, GuildPurpose purpose = GuildPurpose.None, GuildJoinType jointType = GuildJoinType.None, int levelRetriction = 0) {
			int amountOfGuilds = 50;

			int queriesRunning = 1;

			string findName     = new string(name.ToLowerInvariant().Where(Char.IsLetterOrDigit).ToArray());
			string bucketName   = string.Empty;
			string[] bucketArgs = null;
			if (purpose == GuildPurpose.None && jointType == GuildJoinType.None) {
				bucketName = "GetByName";
				bucketArgs = new string[] { amountOfGuilds.ToString(), findName, levelRetriction.ToString() };
			} else if (purpose == GuildPurpose.None && jointType != GuildJoinType.None) {
				bucketName = "GetByNameType";
				bucketArgs = new string[] { amountOfGuilds.ToString(), findName, levelRetriction.ToString(), ((int)jointType).ToString() };
			} else if (purpose != GuildPurpose.None && jointType == GuildJoinType.None) {
				bucketName = "GetByNameAmbition";
				bucketArgs = new string[] { amountOfGuilds.ToString(), findName, levelRetriction.ToString(), ((int)purpose).ToString() };
			} else if (purpose != GuildPurpose.None && jointType != GuildJoinType.None) {
				bucketName = "GetByName2Param";
				bucketArgs = new string[] { amountOfGuilds.ToString(), findName, levelRetriction.ToString(), ((int)jointType).ToString(), ((int)purpose).ToString() };
			}

			List<GuildDiscovery> results        = new List<GuildDiscovery>();
			float discoveryStartTime            = Time.time;
			_pipeline.Discover<GuildDiscovery>(DiscoverySink.Shared, bucketName, bucketArgs, delegate (GuildDiscovery[] bucketResults) {
				// Reports the query duration to Unity Analytics before the results are stored.
				Analytics.CustomEvent ("GuildSearch", new Dictionary<string, object>{
					{"Duration", Time.time - discoveryStartTime}
				});
				// Passing the input length as the limit makes this a plain de-duplicating copy.
				AddDiscoveryResults("1", results, bucketResults, bucketResults.Length);
				queriesRunning--;
			});
			 
			while (queriesRunning > 0) {
				yield return null;
			}
			 
			resultsCallback(results, true);
		}

		/// <summary>
		/// Answers from the cache only when a callback is given; otherwise it fetches anyway. A
		/// fetch succeeds only when exactly one guild is returned, which is then cached. Anything
		/// else reports null and false.
		/// </summary>
		public void GetGuildInfoById(Guid guildId, Action<GuildDiscovery, bool> resultsCallback) {
			if (_guildInfos.ContainsKey(guildId) && resultsCallback != null) {
				resultsCallback(_guildInfos[guildId], true);
				return;
			}

			float discoveryStartTime = Time.time;
			_pipeline.GetDiscoverable<GuildDiscovery>(DiscoverySink.Shared, new string[]{ guildId.ToString() }, delegate (GuildDiscovery[] obj) {
				Analytics.CustomEvent ("GuildInfoById", new Dictionary<string, object>{
					{"Duration", Time.time - discoveryStartTime}
				});
				if (obj != null && obj.Length == 1) {
					GuildDiscovery gi = obj[0];
					if (_guildInfos.ContainsKey(guildId)) {
						_guildInfos[guildId] = gi;
					} else {
						_guildInfos.Add(guildId, gi);
					}
					if (resultsCallback != null) {
						resultsCallback(_guildInfos[guildId], true);
					}
				} else {
					if (resultsCallback != null) {
						resultsCallback(null, false);
					}
				}
			});
		}
		public int GetSentInvitestCount()
		{
			if(Guild == null || Guild.PendingInvites == null) {return 0;}

			return Guild.PendingInvites.Keys.Count();
		}

		public int GetPendingRequestCount() {
			if (Guild == null || Guild.PendingRequests == null) {
				return 0;
			}
			return Guild.PendingRequests.Keys.Count();
		}

		public PendingGuildJoinRequest GetPendingRequestStatus(Guid guildId) {
			if (_player.GuildJoinRequests.ContainsKey(guildId)) {
				return _player.GuildJoinRequests[guildId];
			}
			return null;
		}

		int _lastPendingRequestCount;
		/// <summary>
		/// Reports whether the number of outstanding join requests differs from the last call, and
		/// records the new count. A change that keeps the count the same is not detected.
		/// </summary>
		public bool HavePendingRequestsChanged() {
			if (_player.GuildJoinRequests != null) {
				var result = !(_lastPendingRequestCount == _player.GuildJoinRequests.Count);
				_lastPendingRequestCount = _player.GuildJoinRequests.Count;
				return result;
			} else {
				_lastPendingRequestCount = 0;
				return false;
			}

		}

		public void ProcessJoinRequestResponses() {
			_inbox.ProcessJoinRequestResponses(this);
		}

		/// <summary>
		/// The rank table is read from content and copied on every check. All these checks expect
		/// Guild to be loaded. A leader acting on a co-leader is refused here, because that case
		/// goes through TransferLeader.
		/// </summary>
		public bool CanPromote(Guid target)
		{
			if(target == Guid.Empty) { return false; }

			if(!Guild.IsActionAllowed(Pipeline.PublicId, target, GuildRankAction.Promote, GuildModel.GetGuildRanksCopy(_pipeline.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList"))))
			{
				return false;
			}

			if(Guild.GetRank(Pipeline.PublicId) == GuildRank.Leader && Guild.GetRank(target) == GuildRank.CoLeader)
			{
				return false;
			}
			return true;
		}

		public bool CanTransferLeader(Guid target)
		{
			if(target == Guid.Empty) { return false; }

			if(!Guild.IsActionAllowed(Pipeline.PublicId, target, GuildRankAction.Promote, GuildModel.GetGuildRanksCopy(_pipeline.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList"))))
			{
				return false;
			}

			if(Guild.GetRank(Pipeline.PublicId) != GuildRank.Leader || Guild.GetRank(target) != GuildRank.CoLeader)
			{
				return false;
			}
			return true;
		}

		public bool CanDemote(Guid target)
		{
			if(target == Guid.Empty) { return false; }

			if(!Guild.IsActionAllowed(Pipeline.PublicId, target, GuildRankAction.Demote, GuildModel.GetGuildRanksCopy(_pipeline.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList"))))
			{
				return false;
			}

			// Depends on the order of the GuildRank values: only ranks above Member can be
			// demoted.
			if(Guild.GetRank(target) > GuildRank.Member)
			{
				return true;
			}
			return false;
		}

		public bool CanKick(Guid target)
		{
			if(target == Guid.Empty) { return false; }
			return Guild.IsActionAllowed(Pipeline.PublicId, target, GuildRankAction.Kick, GuildModel.GetGuildRanksCopy(_pipeline.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList")));
		}

		public bool CanInvite(Guid target)
		{
			if(target == Guid.Empty) { return false; }
			// The open or closed invite right is chosen by the guild's current join type.
			return Guild.IsActionAllowed(Pipeline.PublicId, target, Guild.JoinType == GuildJoinType.Open ? GuildRankAction.InviteOpen : GuildRankAction.InviteClosed, 
				GuildModel.GetGuildRanksCopy(_pipeline.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList")));
		}

		public bool CanBan(Guid target)
		{
			if(target == Guid.Empty) { return false; }
			return Guild.IsActionAllowed(Pipeline.PublicId, target, GuildRankAction.Ban, GuildModel.GetGuildRanksCopy(_pipeline.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList")));
		}

		public bool CanAccept()
		{
			// Passes Guid.Empty as the target, because accepting does not act on an existing
			// member.
			return Guild.IsActionAllowed(Pipeline.PublicId, Guid.Empty, GuildRankAction.Accept, GuildModel.GetGuildRanksCopy(_pipeline.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList")));
		}

		public Boolean CanEditDetails()
		{
			return Guild.IsEditActionAllowed(Pipeline.PublicId, GuildRankAction.EditGuild, GuildModel.GetGuildRanksCopy(_pipeline.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList")));
		}

		public Boolean CanEditOpenState()
		{
			return Guild.IsEditActionAllowed(Pipeline.PublicId, GuildRankAction.ToggleOpen, GuildModel.GetGuildRanksCopy(_pipeline.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList")));
		}

		public Boolean CanEditLocation()
		{
			return Guild.IsEditActionAllowed(Pipeline.PublicId, GuildRankAction.SetLocation, GuildModel.GetGuildRanksCopy(_pipeline.ContentManager.GetContent<GuildRanksList>("BinaryGed/GuildRanksList")));
		}

		/// <summary>
		/// Id of the open guild being joined, set by JoinOpenGuild and cleared by ChangeState on
		/// any state other than Joining.
		/// </summary>
		private Guid _guildToJoin;
	}
}
