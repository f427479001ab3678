/*
 * Keeps an in-memory cache of player discovery records keyed by player id. It fills the cache from
 * the pipeline's discovery queries and sends changes to the own record back through save commands.
 * The own record is loaded by QueryPlayersOwnInfo, which creates and saves a default record if
 * none exists, and is later changed through UpdatePlayerInfo. Lookups for other players answer
 * from the cache and fetch only missing ids. GetPlayersForLocation refreshes the cache with a
 * random recently active query at most once per configured interval, then
 * AssemblePlayersForLocation picks players by guild, by location and then by anyone left.
 * UpdatePlayerDiscovery compares the character inventory with the last saved character data and
 * saves what differs.
 */
namespace Pegasus.Location
{
	using System;
	using System.Linq;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Analytics;

	using Brivatec.Sdk;
	using Brivatec.Sdk.Extensions;

	using Pegasus.Model;
	using Pegasus.Model.Discovery;
	using Pegasus.Model.Character;

	using QuareTor.Sdk;
	using QuareTor.Sdk.Core;
	using QuareTor.Sdk.Logging;

	public class PlayerInfoController
	{
		/// <summary>
		/// Passed as the second argument of each GetByPlayerId query and set on every default
		/// record.
		/// </summary>
		public const string BUCKET_ID = "String_Ged_Bucket";

		Brivatec.Sdk.CommandPipeline _pipeline;

		/// <summary>
		/// Holds the own record under _pipeline.PublicId alongside other players' records;
		/// callbacks replace whole entries rather than merging fields.
		/// </summary>
		public Dictionary<Guid, PlayerDataInfoDiscovery> _playerInfos = new Dictionary<Guid, PlayerDataInfoDiscovery>();
			
		/// <summary>
		/// Starts at MinValue so that the first GetPlayersForLocation call sees a large elapsed
		/// time and runs a query.
		/// </summary>
		DateTime LastPlayerDiscoveryQueryTime;
		int MaxGuildMatesPerLocation;
		TimeSpan PlayerInfoDiscoveryFrequency;
		TimeSpan MinLastOnlineDelta;
		/// <summary>
		/// Rotation offset into the cached records of other players; AssemblePlayersForLocation
		/// advances it and wraps it modulo the count at that time.
		/// </summary>
		int PlayerDiscoveryIndex;
		
		/// <summary>
		/// Character records last saved for the own player, used as the baseline when deciding
		/// which characters need saving.
		/// </summary>
		private HashSet<PlayerCharacterDiscovery> _playerCharacterDiscoveryData = new HashSet<PlayerCharacterDiscovery>();

		private ILog _log = LogManager.GetLogger<PlayerInfoController>();

		public PlayerInfoController(CommandPipeline pipeline)
		{
			_pipeline = pipeline;
			LastPlayerDiscoveryQueryTime = DateTime.MinValue;

			// All three settings come from the first ConfigList entry; the frequency and the delta
			// are given in seconds.
			MaxGuildMatesPerLocation = pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].MaxGuildMatesPerLocation;
			PlayerInfoDiscoveryFrequency = TimeSpan.FromSeconds(pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].PlayerInfoDiscoveryUpdateFrequencySecs);
			MinLastOnlineDelta = TimeSpan.FromSeconds(pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].PlayerInfoDiscoveryMinLastOnlineDeltaSecs);

			PlayerDiscoveryIndex = 0;
		}

		public PlayerDataInfoDiscovery CreateDefaultPlayerInfoDiscovery()
		{
			PlayerDataInfoDiscovery playerDiscovery = new PlayerDataInfoDiscovery
			{
				BucketId = BUCKET_ID,
				PlayerLevel = 1,
				LeaderCharacterId = null,
				LastLocationId = null,
				LastLocationEnterTime = 0,
			};

			return playerDiscovery;
		}

		public void CacheOwnInfo(PlayerDataInfoDiscovery playerInfo)
		{
			// Stamps the own public id onto the record, so it is cached under the own key whatever
			// id it held before.
			playerInfo.PlayerId = _pipeline.PublicId;

			CacheInfo(playerInfo.PlayerId, playerInfo);
		}

		public void CacheInfo(Guid playerId, PlayerDataInfoDiscovery playerInfo)
		{
			// Insert-or-replace, so caching the same id twice leaves only the latest record.
			if (_playerInfos.ContainsKey(playerId))
			{
				_playerInfos[playerId] = playerInfo;
			}
			else
			{
				_playerInfos.Add(playerId, playerInfo);
			}
		}
		
		public PlayerDataInfoDiscovery GetOwnDiscoveryInfo()
		{
			// Returns null until CacheOwnInfo has stored the own record, for example before the
			// QueryPlayersOwnInfo callback has run.
			if(_playerInfos.ContainsKey(_pipeline.PublicId))
			{
				return _playerInfos[_pipeline.PublicId];
			}

			return null;
		}

		public void UpdatePlayerInfo(Action<PlayerDataInfoDiscovery> action, bool save)
		{
			// In offline mode nothing happens: the action is not run, nothing is saved and nothing
			// is re-cached.
			if(BuildConfiguration.Active.OfflineMode)
			{
				return;
			}

			PlayerDataInfoDiscovery discoveryInfo = GetOwnDiscoveryInfo();
			
			// The action changes the cached record in place, and the save below sends that changed
			// object.
			action(discoveryInfo);

			if(save)
			{
				_pipeline.ExecuteCommand(new SavePlayerInfoCommand(discoveryInfo));
			}
						
			CacheOwnInfo(discoveryInfo);
		}

		public void QueryPlayersOwnInfo()
		{
			SingletonMonoBehaviour<Pegasus.GameManager>.Instance.StartCoroutine(CoQueryPlayersOwnInfo());
		}

		IEnumerator CoQueryPlayersOwnInfo()
		{
			// The discovery callback decrements this counter, and the loop below yields one frame
			// at a time until the counter reaches zero, so the coroutine ends only after the
			// callback has run.
			int queriesRunning = 1;

			_pipeline.Discover<PlayerDataInfoDiscovery>(DiscoverySink.Player, "GetByPlayerId",
				new string[] { _pipeline.PublicId.ToString(), BUCKET_ID },	
				bucketResults => 				
				{
					// When no stored record exists, a default level-1 record is cached and saved
					// so that later reads of the own info find one.
					if(bucketResults.Length <= 0)
					{
						PlayerDataInfoDiscovery playerInfo = CreateDefaultPlayerInfoDiscovery();
						playerInfo.PlayerId = _pipeline.PublicId;

						CacheOwnInfo(playerInfo);

						_pipeline.ExecuteCommand(new SavePlayerInfoCommand(playerInfo));
					}
					else
					{
						// Every returned record is cached under the own id, so if several come
						// back the last one wins.
						foreach(var playerInfo in bucketResults)
						{
							CacheOwnInfo(playerInfo);
						}
					}

					queriesRunning--;
				});

			while(queriesRunning > 0)
			{
				yield return null;
			}
		}

		public void QueryPlayers(string[] playerIds, Action callback)
		{
			SingletonMonoBehaviour<Pegasus.GameManager>.Instance.StartCoroutine(CoQueryPlayerInfos(playerIds, callback));
		}

		IEnumerator CoQueryPlayerInfos(string[] playerIds, Action callback)
		{
			// Ids are queried one at a time, each waiting for its callback, and the callback
			// passed in runs only after every id has been handled. Results are cached under the
			// PlayerId inside each record, not under the requested string.
			for(int i = 0; i < playerIds.Length; ++i)
			{
				int queriesRunning = 1;

				_pipeline.Discover<PlayerDataInfoDiscovery>(DiscoverySink.Player, "GetByPlayerId",
					new string[] { playerIds[i], BUCKET_ID },
					bucketResults =>
				{
					if (bucketResults.Length > 0)
					{
                        foreach (var playerInfo in bucketResults)
                        {
                            CacheInfo(playerInfo.PlayerId, playerInfo);
                        }
						
					}

					queriesRunning--;
				});

				while (queriesRunning > 0)
				{
					yield return null;
				}
			}

			callback();
		}

		/// <summary>
		/// Builds an array aligned with playerIds. Cached ids are filled at once, Guid.Empty gets a
		/// placeholder and the rest are fetched in one batch. Example: [A cached, Empty, B] gives
		/// [A, placeholder, null] and then the slot for B is filled after the fetch. cb runs
		/// synchronously when nothing had to be fetched, and otherwise from the fetch callback,
		/// where a null result skips it.
		/// </summary>
		public void GetPlayerInfos(Guid[] playerIds, Action<PlayerDataInfoDiscovery[]> cb)
		{
			int playerCount = playerIds.Length;

			List<string> uncachedIds = new List<string>();

			PlayerDataInfoDiscovery[] playerInfos = new PlayerDataInfoDiscovery[playerCount];

			for (int i = 0; i < playerCount; i++)
			{
				Guid playerId = playerIds[i];

				if (_playerInfos.ContainsKey(playerId))
				{
					playerInfos[i] = _playerInfos[playerId];
				}
				else if(playerId == Guid.Empty)
				{
					playerInfos[i] = new PlayerDataInfoDiscovery { PlayerId = Guid.Empty, PlayerName = "Empty GUID" };
				}
				else
				{
					uncachedIds.Add(playerId.ToString());
				}
			}

			if(uncachedIds.Count > 0)
			{				
				float discoveryStartTime = Time.time; // Analytics
				_pipeline.GetDiscoverable<PlayerDataInfoDiscovery>(DiscoverySink.Player, uncachedIds.ToArray(), obj => 
				{
					// Analytics
					Analytics.CustomEvent("DiscoverMultiplePlayerInfos", new Dictionary<string, object>()
					{
						{ "Duration", Time.time - discoveryStartTime }
					});

                    if (obj != null)
					{
						for(int i = 0; i < obj.Length; ++i)
						{
							PlayerDataInfoDiscovery playerInfo = obj[i];

							if(playerInfo != null)
							{
								_playerInfos[playerInfo.PlayerId] = playerInfo;
							}
						}

						// Refills every slot from the cache by id; ids the fetch did not return
						// keep whatever the first loop put there.
						for(int i = 0; i < playerIds.Length; ++i)
						{
							PlayerDataInfoDiscovery cachedInfo;
							if(_playerInfos.TryGetValue(playerIds[i], out cachedInfo))
							{
								playerInfos[i] = cachedInfo;
							}
						}

						if(cb != null)
						{
							cb(playerInfos);
						}
					}
				});
			}
			else if(cb != null)
			{
				cb(playerInfos);
			}
		}

		public void GetPlayerInfo(string playerId, Action<PlayerDataInfoDiscovery> cb)
		{
			// new Guid throws a FormatException for a string that is not a GUID. On a cache hit cb
			// runs immediately, and the fetch below still runs and can call cb a second time.
			Guid playerIdGuid = new Guid(playerId);
			if(_playerInfos.ContainsKey(playerIdGuid))
			{
				if(cb != null)
				{
					cb(_playerInfos[playerIdGuid]);
				}
			}

			float discoveryStartTime = Time.time; // Analytics
			_pipeline.GetDiscoverable<PlayerDataInfoDiscovery>(DiscoverySink.Player, new string[] { playerId }, obj =>
			{
				// Analytics
				Analytics.CustomEvent("DiscoverSinglePlayerInfos", new Dictionary<string, object>()
				{
					{ "Duration", Time.time - discoveryStartTime }
				});

				// A result of any length other than one is ignored and cb is not called; otherwise
				// cb gets obj[0] even when it is null.
				if (obj != null && obj.Length == 1)
				{
					PlayerDataInfoDiscovery playerInfo = obj[0];

					if (playerInfo != null)
					{
						if(_playerInfos.ContainsKey(playerInfo.PlayerId))
						{
							_playerInfos[playerInfo.PlayerId] = playerInfo;
						}
						else
						{
							_playerInfos.Add(playerInfo.PlayerId, playerInfo);
						}
					}

					if (cb != null)
					{
						cb(obj[0]);
					}
				}
			});
		}

		/// <summary>
		/// Example: with a 30 s frequency, calls at 0 s and 10 s query once and then reuse the
		/// cache. The timestamp is now minus MinLastOnlineDelta in Unix milliseconds.
		/// </summary>
		public void GetPlayersForLocation(string locationId, int requiredPlayerCount, Action<List<PlayerDataInfoDiscovery>> cb)
		{
			DateTime now = DateTime.UtcNow;

			if (now.Subtract(LastPlayerDiscoveryQueryTime) > PlayerInfoDiscoveryFrequency)
			{
				LastPlayerDiscoveryQueryTime = now;

				long filteredTimestamp = now.Subtract(MinLastOnlineDelta).ToUnixTimeMilliseconds();

				// In this branch the results are merged by PlayerId and assembly runs inside the
				// callback, so cb is asynchronous here and synchronous in the else branch.
				_pipeline.Discover<PlayerDataInfoDiscovery>(DiscoverySink.Player, "GetRandomPlayersActiveSince",
					new string[] { filteredTimestamp.ToString() },
					playerInfos =>
				{
					_log.Debug(() => $"Got {playerInfos.Count()} player infos from discovery");

					foreach (PlayerDataInfoDiscovery playerInfo in playerInfos)
					{
						_playerInfos[playerInfo.PlayerId] = playerInfo;
					}

					AssemblePlayersForLocation(locationId, requiredPlayerCount, cb);
				});
			}
			else
			{
				// we have just polled recently, no need for a new query
				AssemblePlayersForLocation(locationId, requiredPlayerCount, cb);
			}
		}

		private void AssemblePlayersForLocation(string locationId, int requiredPlayerCount, Action<List<PlayerDataInfoDiscovery>> cb)
		{
			Guid playerId = _pipeline.PublicId;
			Guid guildId = GetOwnDiscoveryInfo().GuildId;

			// Exclude own player from results
			IEnumerable<PlayerDataInfoDiscovery> cachedPlayerInfos = _playerInfos.Values.Where(info => info.PlayerId != playerId);

			// Shift the PlayerDiscoveryIndex along the population cache
			cachedPlayerInfos = cachedPlayerInfos.Skip(PlayerDiscoveryIndex).Concat(cachedPlayerInfos.Take(PlayerDiscoveryIndex));
			// cachedPlayerInfos is a lazy query that is re-evaluated on each Count and
			// enumeration. Example: with 5 other players, index 2 and 3 required, the order starts
			// at the third record and the index becomes (2+3)%5 = 0.
			if (cachedPlayerInfos.Count() > 0)
			{
				PlayerDiscoveryIndex = (PlayerDiscoveryIndex + requiredPlayerCount) % cachedPlayerInfos.Count();
			}

			_log.Info(() => $"Cached players count: {cachedPlayerInfos.Count()}");

			// Gather guild mates
			List<PlayerDataInfoDiscovery> players = new List<PlayerDataInfoDiscovery>();
			if (guildId != Guid.Empty)
			{
				IEnumerable<PlayerDataInfoDiscovery> guildPlayerInfos = cachedPlayerInfos.Where(info => info.GuildId == guildId);

				// Filter duplicated leaderCharacters in this guildmates, then put them into players
				IEnumerable<PlayerDataInfoDiscovery> filteredGuildPlayerInfos = guildPlayerInfos.Where(info => info.LastLocationId == locationId && !players.Contains(info)).ToList();
				// i advances only when a player is added, so up to MaxGuildMatesPerLocation guild
				// mates are taken however many are skipped; this pass does not check
				// requiredPlayerCount.
				for (int i = 0; i < MaxGuildMatesPerLocation;)
				{
					PlayerDataInfoDiscovery player = filteredGuildPlayerInfos.FirstOrDefault();
					if (player == null)
					{
						break;
					}

					if (!players.Select(p => p.LeaderCharacterId).Contains(player.LeaderCharacterId))
					{
						players.Add(player);
						++i;
					}
					filteredGuildPlayerInfos = filteredGuildPlayerInfos.Skip(1);
				}
			}

			_log.Info(() => $"Player count for location after matching guild: {players.Count()}");

			// Gather others in location;
			IEnumerable<PlayerDataInfoDiscovery> otherPlayerInfosInLocation = cachedPlayerInfos.Where(info => !players.Contains(info) && (guildId == Guid.Empty || guildId != info.GuildId) && info.LastLocationId == locationId).ToList();
			// Takes players at this location who are outside the own guild, or any players there
			// when the own guild is empty, until the list reaches requiredPlayerCount. Skip(1)
			// drops the head of the snapshot list on each pass.
			while (players.Count() < requiredPlayerCount)
			{
				PlayerDataInfoDiscovery player = otherPlayerInfosInLocation.FirstOrDefault();
				if (player == null)
				{
					break;
				}

				if (!players.Select(p => p.LeaderCharacterId).Contains(player.LeaderCharacterId))
				{
					players.Add(player);
				}
				otherPlayerInfosInLocation = otherPlayerInfosInLocation.Skip(1);
			}

			_log.Info(() => $"Player count for location after matching location: {players.Count()}");

			// Gather others;
			IEnumerable<PlayerDataInfoDiscovery> otherPlayerInfos = cachedPlayerInfos.Where(info => !players.Contains(info) && (guildId == Guid.Empty || guildId != info.GuildId)).ToList();
			// Same as the location pass but without the location filter, so players from elsewhere
			// fill the remaining slots.
			while (players.Count() < requiredPlayerCount)
			{
				PlayerDataInfoDiscovery player = otherPlayerInfos.FirstOrDefault();
				if (player == null)
				{
					break;
				}

				if (!players.Select(p => p.LeaderCharacterId).Contains(player.LeaderCharacterId))
				{
					players.Add(player);
				}
				otherPlayerInfos = otherPlayerInfos.Skip(1);
			}

			_log.Info(() => $"Player count for location after matching leaders: {players.Count()}");

			// Gather any players not matched yet
			if (players.Count() < requiredPlayerCount)
			{
				// This last pass ignores both the guild filter and the leader-character check,
				// taking only as many as the shortfall. The own player is still excluded through
				// cachedPlayerInfos.
				IEnumerable<PlayerDataInfoDiscovery> wildPlayerInfos = cachedPlayerInfos.Where(info => !players.Contains(info));
				players.AddRange(wildPlayerInfos.Take(requiredPlayerCount - players.Count()));
			}

			_log.Info(() => $"Player count for location after matching wild: {players.Count()}");

			// The list can be shorter than requiredPlayerCount when the cache holds too few other
			// players.
			cb(players);
		}

		#region Characters

		private void SavePlayerCharacter(PlayerCharacterDiscovery characterDiscovery)
		{
			_pipeline.ExecuteCommand(new SavePlayerCharacterDiscoveryCommand(characterDiscovery));
		}

		public void RemovePlayerCharacter(PlayerCharacterDiscovery characterDiscovery)
		{
		}

		/// <summary>
		/// Character ids are built by PlayerCharacterDiscovery.GetId from the player id and each
		/// character id and looked up in the World sink; cb is not called when PlayerCharacters is
		/// null.
		/// </summary>
		public void GetCharacters(PlayerDataInfoDiscovery playerDiscovery, Action<PlayerCharacterDiscovery[]> cb)
		{
			if(playerDiscovery.PlayerCharacters != null)
			{
				string playerId = playerDiscovery.PlayerId.ToString();
				string[] characterIds = playerDiscovery.PlayerCharacters.Select(characterId =>
				{
					return PlayerCharacterDiscovery.GetId(playerId, characterId);
				}).ToArray();

				_pipeline.GetDiscoverable<PlayerCharacterDiscovery>(DiscoverySink.World, characterIds, characters =>
				{
					_log.Info(() => $"Got {characters.Count().ToString()} character(s) from discovery for player {playerDiscovery.PlayerName}.");
					cb(characters);
				});
			}
		}


		/// <summary>
		/// Copies only the character id, the owner id and the progression level.
		/// </summary>
		static PlayerCharacterDiscovery CharacterModelToDiscovery(CharacterModel character, Guid playerId)
		{
			return new PlayerCharacterDiscovery
			{
				CharacterId = character.Id,
				PlayerId = playerId,
				Level = character.Progression.Level,
			};
		}

		public void UpdatePlayerDiscovery(PegasusModel model)
		{
			// All the work runs in the callback given to SubscribeToModelLoading, which receives
			// the inventory model.
			SingletonMonoBehaviour<Pegasus.GameManager>.Instance.SubscribeToModelLoading(model.CharacterInventoryDynamic, inventoryModel =>
			{
				// Compute new discovery data and our new discovery list
				HashSet<PlayerCharacterDiscovery> newDiscoveryData = new HashSet<PlayerCharacterDiscovery>();

				foreach (CharacterModel character in inventoryModel.Inventory)
				{
					PlayerCharacterDiscovery characterDiscovery = CharacterModelToDiscovery(character, _pipeline.PublicId);

					PlayerCharacterDiscovery currentDiscovery = _playerCharacterDiscoveryData.FirstOrDefault(cd => cd.CharacterId == characterDiscovery.CharacterId);
					// A character is saved when it was absent from the last set or its record no
					// longer equals the old one; otherwise the old instance is kept in the new
					// set.
					if (currentDiscovery == null || !characterDiscovery.Equals(currentDiscovery))
					{
						SavePlayerCharacter(characterDiscovery);
						newDiscoveryData.Add(characterDiscovery);
					}
					else
					{
						newDiscoveryData.Add(currentDiscovery);
					}
				}

				// Check if characters were removed from your discovery
				IEnumerable<PlayerCharacterDiscovery> removedCharacters = _playerCharacterDiscoveryData.Except(newDiscoveryData);
				foreach (PlayerCharacterDiscovery character in removedCharacters)
				{
					RemovePlayerCharacter(character);
				}

				// Check if ids are different
				IEnumerable<string> previousIds = _playerCharacterDiscoveryData.Select(cd => cd.CharacterId);
				IEnumerable<string> newIds = newDiscoveryData.Select(cd => cd.CharacterId);
				// The character id list on the player record is rewritten and saved only when the
				// id sets differ, not when only levels change. Example: previous {a,b} and new
				// {a,c} triggers the update.
				if (newIds.Except(previousIds).Any() || previousIds.Except(newIds).Any())
				{
					// Update locally cached player information about characters, linking characters to the player
					UpdatePlayerInfo(info =>
					{
						info.PlayerCharacters = newDiscoveryData.Select(cd => cd.CharacterId).ToList();
					}, true);
				}

				// Update locally cached player information about guild ID
				if(_playerInfos.ContainsKey(_pipeline.PublicId) && model.Player.GuildId != _playerInfos[_pipeline.PublicId].GuildId)
				{
					UpdatePlayerInfo(info =>
					{
						info.GuildId = model.Player.GuildId;
					}, true);
				}

				// Update locally cached character discovery data
				_playerCharacterDiscoveryData = newDiscoveryData;
			});
		}
		#endregion
	}
}
