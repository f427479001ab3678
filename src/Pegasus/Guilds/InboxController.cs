/*
 * Tracks the player's guild inbox, a shared model delivered through a command pipeline, and turns
 * its contents into guild actions. The constructor subscribes to shared models before sending the
 * load command; OnSharedModel then stores the inbox, records its id on a player that had none,
 * registers for commands executed on it, raises InboxLoaded and consumes pending kicks. Each later
 * shared command on the inbox raises InboxChanged and consumes kicks again. Count getters return 0
 * until an inbox exists, and the clear and consume methods send commands only when their list has
 * entries. Join request responses are resolved through a GuildController, either directly or from
 * a coroutine that first waits for the inbox and a settled guild state.
 */
using Brivatec.Sdk;
using QuareTor.Sdk.Logging;
using Pegasus.Model;
using Pegasus.Model.Guilds;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.Guilds
{
    public class InboxController
    {
        private PlayerModel _player;
        private CommandPipeline _pipeline;
        private ILog _log;

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<Guid, InboxModel> InboxChanged = (Guid guid, InboxModel model) => { };
        public event Action<Guid, InboxModel> InboxLoaded = (Guid guid, InboxModel model) => { };

        /// <summary>
        /// Stays null until the first InboxModel arrives through OnSharedModel.
        /// </summary>
        public InboxModel Inbox { get; private set; }

        public InboxController(CommandPipeline pipeline, PlayerModel player)
        {
            _log = LogManager.GetLogger<InboxController>();
            _pipeline = pipeline;
            _player = player;

            // Subscribing before issuing the load command means an inbox delivered in response to
            // it is not missed.
            _pipeline.OnSharedModel += this.OnSharedModel;
            _pipeline.ExecuteCommand(new LoadInboxCommand(_player));
        }

		/// <summary>
		/// Sends the clear command only when kick notifications exist, so an unloaded or empty
		/// inbox produces no pipeline command.
		/// </summary>
		public void ClearKickNotifications()
		{
			// Like the ban check, this tests the list for null before reading Count.
			if (Inbox != null && Inbox.GuildKickNotifications != null && Inbox.GuildKickNotifications.Count > 0)
			{
				_pipeline.ExecuteCommand(new ClearKickNotificationsCommand(_player));
			}
		}

        public void ClearBanNotifications() 
        {
            if (Inbox != null && Inbox.GuildBanNotifications != null && Inbox.GuildBanNotifications.Count > 0) 
            {
				_pipeline.ExecuteCommand(new ClearBanNotificationsCommand(_player));
			}
        }

        /// <summary>
        /// Called after every inbox load, every shared command on the inbox and every response
        /// pass, so kicks are handed to the pipeline as soon as they are present.
        /// </summary>
        public void ConsumeGuildKicks()
        {
            if (Inbox != null && Inbox.GuildKicks != null && Inbox.GuildKicks.Count > 0)
            {
                _pipeline.ExecuteCommand(new ConsumeGuildKicksCommand(_player, Inbox.GuildKicks));
            }
        }

        private void OnSharedModel(Guid id, SharedModel model)
        {
            // The handler sees every shared model from the pipeline; anything that is not an inbox
            // is ignored.
            if (model is InboxModel)
            {
                Inbox = model as InboxModel;

                // An empty InboxId means the player had no inbox, so the delivered one is new and
                // its id is stored on the player through SetInboxCommand.
                if (_player.InboxId == Guid.Empty)
                {
                    _log.Debug(() => "Inbox created");
                    _pipeline.ExecuteCommand(new SetInboxCommand(_player, id));
                }
                else
                {
                    _log.Debug(() => $"Inbox loaded id: {id}");
                }
                
                // Any command executed on this inbox from now on reaches OnSharedCommandExecuted.
                _pipeline.RegisterOnSharedCommandExecuted(Inbox, OnSharedCommandExecuted);
                InboxLoaded(id, Inbox);
                ConsumeGuildKicks();
            }
        }

        /// <summary>
        /// Each count falls back to 0 while the inbox or its list is null.
        /// </summary>
        public int GetInvitationsAmount()
        {
            if (Inbox != null && Inbox.GuildInvitations != null)
            {
                return Inbox.GuildInvitations.Count;
            }
            return 0;
        }

		public int GetKickAmount()
		{
			if (Inbox != null && Inbox.GuildKickNotifications != null)
			{
				return Inbox.GuildKickNotifications.Count;
			}
			return 0;
		}

        public int GetBanAmount()
        {
            if (Inbox != null && Inbox.GuildBanNotifications != null)
            {
                return Inbox.GuildBanNotifications.Count;
            }
            return 0;
        }

        /// <summary>
        /// Fires for every shared command on the inbox regardless of its type, passing the current
        /// model.
        /// </summary>
        private void OnSharedCommandExecuted(Guid senderId, ISharedCommand sharedCommand)
        {
            this.InboxChanged(senderId, Inbox);
            ConsumeGuildKicks();
        }

        /// <summary>
        /// Resolves each unprocessed response: an accepted one joins its guild if the player is
        /// free and has no kick from that guild, and every other case cancels the request. With no
        /// guild and accepted responses from guilds A then B and no kicks, the player joins A and B
        /// is cancelled.
        /// </summary>
        public void ProcessJoinRequestResponses(GuildController guildController)
        {
            if (Inbox.GuildResponses != null && Inbox.GuildResponses.Count > 0)
            {
                // Read once before the loop and cleared after the first join, so accepting several
                // responses in one pass calls JoinOpenGuild at most once.
                var canJoin = _player.GuildId == Guid.Empty;
                var processedCount = 0;
                foreach (var response in Inbox.GuildResponses)
                {
                    // Already processed responses are skipped, so running this pass again does not
                    // repeat a join or cancel.
                    if (response.Processed)
                    {
                        continue;
                    }

                    if (response.Accepted)
                    {
                        if (canJoin)
                        {
                            // A null kick list is treated as no kick, and Find yields null when no
                            // kick matches the guild.
                            var kick = Inbox.GuildKicks != null ? Inbox.GuildKicks.Find(xs => xs.GuildId == response.GuildId) : null;
                            //check if player was kicked or banned but didn't know it yet
                            if (kick != null)
                            {
                                _log.Info(() => $"Player kicked or banned after request, ignoring accepted join request for joining guild {response.GuildId}...");
                                guildController.CancelJoinRequest(response.GuildId, false);
                            }
                            else
                            {
                                _log.Info(() => $"Guild join request accepted, joining guild {response.GuildId}...");
                                guildController.JoinOpenGuild(response.GuildId);
                                canJoin = false;
                            }
                        }
                        else
                        {
                            _log.Info(() => $"Ignoring accepted join request for joining guild {response.GuildId}...");
                            guildController.CancelJoinRequest(response.GuildId, false);
                        }
                    }
                    else
                    {
                        _log.Info(() => $"Join request rejected for joining guild {response.GuildId}...");
                        guildController.CancelJoinRequest(response.GuildId, false);
                    }

                    // Sent for every branch above, marking this guild's response processed in the
                    // inbox identified by the player's InboxId.
                    _pipeline.ExecuteCommand(new ProcessGuildResponseCommand(response.GuildId, _player.InboxId));
                    processedCount++;
                }

                if(processedCount > 0)
                {
                    _log.Debug(() => $"{processedCount} guild join request responses processed.");
                }
            }
            // Runs even when there are no responses, so pending kicks are consumed on every call.
            ConsumeGuildKicks();
        }

        /// <summary>
        /// Yields one frame at a time until the inbox exists and the guild state is None or Normal,
        /// then processes responses once and registers a handler that repeats the pass whenever a
        /// guild response is added to the inbox.
        /// </summary>
        public IEnumerator CoProcessJoinRequestResponses(GuildController guildController)
        {
            while (Inbox == null)
            {
                yield return null;
            }

            while (guildController.GuildState != GuildState.None && guildController.GuildState != GuildState.Normal)
            {
                yield return null;
            }

            ProcessJoinRequestResponses(guildController);

            // Only AddGuildResponseSharedCommand triggers reprocessing; other commands on the
            // inbox are ignored by this handler.
            _pipeline.RegisterOnSharedCommandExecuted(Inbox, (senderId, sharedCommand) =>
            {
                if (sharedCommand is AddGuildResponseSharedCommand)
                {
                    ProcessJoinRequestResponses(guildController);
                }
            });
        }
    }
}
