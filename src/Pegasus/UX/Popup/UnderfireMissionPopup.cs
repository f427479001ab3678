/*
 * Shows one shared mission in one of four panels: not yet started, running with the main view,
 * running with a support mission selected, or finished. Init stores the mission and the close
 * callback, then waits for the character inventory and social missions models before the first
 * redraw. Each UpdateVisuals call hides every panel, destroys the prefabs spawned earlier and
 * rebuilds characters, rewards and slot markers for the current state. Button handlers check
 * whether the local player owns or has joined the mission, send pipeline commands, and then
 * redraw, open another popup or close. Update keeps the chosen countdown label ticking.
 */
using DG.Tweening;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Missions;
using Pegasus.UX.CharacterRoster;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using System;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
	public class UnderfireMissionPopup : PopupBase
	{
		[Header("New stuff")]
		[SerializeField]
		private GameObject _newMissionContent;
		
		[SerializeField]
		private GameObject _mainMissionContent;

		[SerializeField]
		private GameObject _finishedMissionContent;
		
		[SerializeField]
		private GameObject _supportMissionContent;

		[SerializeField]
		private GameObject _missionSelectionButtons;

		[SerializeField]
		private GameObject _closeButton;
		
		[Header("Prefabs")]
		[SerializeField]
		private GameObject _rewardItemPrefab;

		[Header("Characters")]
		[SerializeField]
		private GameObject _characterRosterPrefab;
		
		[SerializeField]
		private Transform _charactersHolder;

		[Header("New mission")]
		[SerializeField]
		private Transform _newMissionRewardsHolder;

		[SerializeField]
		private TextMeshProUGUI _durationText;
		
		[Header("On going mission")]
		[SerializeField]
		private GameObject _supportNotCalled;

		[SerializeField]
		private GameObject _supportCalled;

		[SerializeField]
		private TextMeshProUGUI _timeLeftText;

		[SerializeField]
		private TextMeshProUGUI _timeLeftTextSupportCalled;
		
		[Space(5)]
		[SerializeField]
		private TextMeshProUGUI _supportMission1Title;

		[SerializeField]
		private GameObject[] _supportMission1Slots;

		[SerializeField]
		private Image[] _supportMission1Filled;
		
		[Space(5)]
		[SerializeField]
		private TextMeshProUGUI _supportMission2Title;

		[SerializeField]
		private GameObject[] _supportMission2Slots;

		[SerializeField]
		private Image[] _supportMission2Filled;

		[SerializeField]
		private Transform _supportMission1Rewards;

		[SerializeField]
		private Transform _supportMission2Rewards;
		
		[Header("Finished mission")]
		[SerializeField]
		private Transform _finishedMissionRewardsHolder;
		
		[Header("Support mission")]
		[SerializeField]
		private TextMeshProUGUI _supportMissionCreatorName;

		[SerializeField]
		private TextMeshProUGUI _supportMissionTeamsSent;

		[SerializeField]
		private TextMeshProUGUI _supportMissionTitle;

		[SerializeField]
		private GameObject[] _supportMissionSlots;

		[SerializeField]
		private Image[] _supportMissionFilled;

		[SerializeField]
		private GameObject _supportMissionAvailable;

		[SerializeField]
		private GameObject _supportMissionNotAvailable;

		[SerializeField]
		private TextMeshProUGUI _timeLeftTextSupportMissionAvailable;

		[SerializeField]
		private TextMeshProUGUI _timeLeftTextSupportMissionNotAvailable;

		[SerializeField]
		private Transform _supportMissionRewardsHolder;
		
		private UnderfireMissionSharedModel _mission;
		
		private CharacterInventoryModel _characterInventory;

		private SocialMissionsModel _socialMission;
		
		private UnityAction _closedCallback;

		/// <summary>
		/// 0 shows the main mission view; 1 or 2 selects a support mission, which is read from
		/// SupportMissions at this value minus one.
		/// </summary>
		private int _currentSupportMission;

		/// <summary>
		/// Countdown label chosen by the latest redraw; Clear resets it to null, which stops Update
		/// from writing to it.
		/// </summary>
		private TextMeshProUGUI _currentTimeLeftText;
		
		/// <summary>
		/// Resets to the main view and wipes leftover content at once, because the first
		/// UpdateVisuals runs only after both models have loaded; the loaded models are kept for
		/// FleeClicked.
		/// </summary>
		public void Init(UnderfireMissionSharedModel mission, UnityAction popupClosedCallback)
		{
			_currentSupportMission = 0;
			_closedCallback = popupClosedCallback;
			_mission = mission;
			Clear();
			HideAll();

			GameManager.Instance.SubscribeToMultipleModelLoading(
				GameManager.Instance.PegasusModel.CharacterInventoryDynamic,
				GameManager.Instance.PegasusModel.SocialMissonsModelDynamic, (model1, model2) =>
				{
					_characterInventory = model1;
					_socialMission = model2;
					UpdateVisuals();
				});
		}

		/// <summary>
		/// Each branch of UpdateVisuals turns back on only the parts its state needs.
		/// </summary>
		public void HideAll()
		{
			_newMissionContent.SetActive(false);
			_mainMissionContent.SetActive(false);
			_finishedMissionContent.SetActive(false);
			_supportMissionContent.SetActive(false);
			_closeButton.SetActive(false);
			_missionSelectionButtons.SetActive(false);
		}

		/// <summary>
		/// forceCallForSupport draws the support-called layout before _mission.SupportCalled is
		/// seen to change, as CallForSupportClicked does right after sending its command. The
		/// branch is chosen in order: not started, then started with time left and not completed,
		/// else finished.
		/// </summary>
		public void UpdateVisuals(bool forceCallForSupport = false)
		{
			var playerId = GameManager.Instance.Pipeline.PublicId;
			var playerIsOwner = _mission.OwnerId == playerId;
			// Index of the local player's participant entry, or -1; only whether it is
			// non-negative is used.
			var playerParticipant = -1;

			if (_mission.Participants.Exists(item => item.PlayerId == playerId))
				playerParticipant = _mission.Participants.FindIndex(item => item.PlayerId == playerId);
			
			var playerJoined = playerParticipant >= 0;

			// Clearing before each redraw stops prefabs from the previous state from piling up in
			// the holders.
			HideAll();
			Clear();

			// No mission on going
			if (!_mission.IsStarted)
			{
				_closeButton.SetActive(false);
				_newMissionContent.SetActive(true);
				
				FillCreatorCharacters();
				
				foreach (var reward in _mission.Rewards.RewardItems)
				{
					var g = Instantiate(_rewardItemPrefab);
					var rewardItem = g.GetComponent<RewardItem>();
					rewardItem.Init(reward);
					g.transform.SetParent(_newMissionRewardsHolder, false);
				}

				// The new-mission list shows the main rewards followed by every reward of every
				// support mission.
				foreach (var supportMission in _mission.SupportMissions)
				{
					foreach (var reward in supportMission.Rewards.RewardItems)
					{
						var g = Instantiate(_rewardItemPrefab);
						var rewardItem = g.GetComponent<RewardItem>();
						rewardItem.Init(reward);
						g.transform.SetParent(_newMissionRewardsHolder, false);
					}
				}

				// The duration is multiplied by 10,000 into TimeSpan ticks, so it is read as
				// milliseconds: 5,400,000 becomes 1.5 hours and shows as 01h.
				_durationText.text = FormatTime(new TimeSpan(_mission.GetCurrentDuration() * 10000L));
			}
			else if (!_mission.IsCompleted && _mission.TimeRemaining(GameManager.Instance.Pipeline.Time) > 0)
			{
				// On going
				if (_mission.SupportCalled || forceCallForSupport)
				{
					// Switching between the main and support views is offered only once support is
					// called.
					_missionSelectionButtons.SetActive(true);
				}
				
				if (_currentSupportMission == 0)
				{
					// Playing on going mission
					_mainMissionContent.SetActive(true);
					// The close button also waits for support to be called.
					_closeButton.SetActive(_mission.SupportCalled || forceCallForSupport);
					FillCreatorCharacters();
					
					// Participants with SupportMission 1 or 2 count toward that support mission;
					// any other value counts toward neither.
					var mission1Teams = 0;
					var mission2Teams = 0;
					foreach (var participant in _mission.Participants)
					{
						if (participant.SupportMission == 1) mission1Teams++;
						if (participant.SupportMission == 2) mission2Teams++;
					}

					// The bound comes from _supportMission1Slots, but all four arrays are indexed
					// with it, and SupportMissions needs at least two entries. With Slots 3 and 2
					// teams, markers 0 to 2 show and markers 0 and 1 are filled.
					for (var i = 0; i < _supportMission1Slots.Length; i++)
					{
						_supportMission1Slots[i].SetActive(i < _mission.SupportMissions[0].Slots);
						_supportMission2Slots[i].SetActive(i < _mission.SupportMissions[1].Slots);
						_supportMission1Filled[i].enabled = i < mission1Teams;
						_supportMission2Filled[i].enabled = i < mission2Teams;
					}

					var supportCalled = _mission.SupportCalled || forceCallForSupport;
					// The label starts with the full duration; Update replaces it with the
					// remaining time from the next frame on.
					_currentTimeLeftText = supportCalled ? _timeLeftTextSupportCalled : _timeLeftText;
					_currentTimeLeftText.text = UXHelpers.FormatTime(_mission.GetCurrentDuration());
	
					_supportCalled.SetActive(supportCalled);
					_supportNotCalled.SetActive(!supportCalled);

					// Each support mission shows only its first reward item; index 0 goes to the
					// first holder, and any later index goes to the second.
					for (var i = 0; i < _mission.SupportMissions.Count; i++)
					{
						var g = Instantiate(_rewardItemPrefab);
						var rewardItem = g.GetComponent<RewardItem>();
						rewardItem.Init(_mission.SupportMissions[i].Rewards.RewardItems[0]);
						g.transform.SetParent(i == 0 ? _supportMission1Rewards : _supportMission2Rewards, false);
					}
				}
				else
				{
					// Playing on support mission
					_supportMissionContent.SetActive(true);
					_closeButton.SetActive(true);
					
					// Participants[0] is treated as the mission creator here and in
					// FillCreatorCharacters.
					_supportMissionCreatorName.text = _mission.Participants[0].PlayerName;
					
					var teamsSent = 0;
					// Builds the names of players sent to the selected support mission. For
					// example, two matches P and Q give "Teams sent by P, Q" and teamsSent 2; with
					// no matches the text stays "Teams sent by".
					var teamsSentString = "Teams sent by";

					// Count teams being sent so far
					foreach (var participant in _mission.Participants)
					{
						if (participant.SupportMission == _currentSupportMission)
						{
							if (teamsSent > 0) teamsSentString += ",";
							teamsSentString += " " + participant.PlayerName;
							teamsSent++;
						}
					}
					
					_supportMissionTeamsSent.text = teamsSentString;

					// As above, the bound comes from _supportMission1Slots, so
					// _supportMissionSlots and _supportMissionFilled must be at least that long.
					for (var i = 0; i < _supportMission1Slots.Length; i++)
					{
						_supportMissionSlots[i].SetActive(i < _mission.SupportMissions[_currentSupportMission - 1].Slots);
						_supportMissionFilled[i].enabled = i < teamsSent;
					}

					// The local player can send a team only if they neither own nor have joined
					// the mission and the selected support mission still has a free slot. This
					// choice sets both the panel and the countdown label.
					var slotsAvailable = !playerIsOwner && 
					                     teamsSent < _mission.SupportMissions[_currentSupportMission -1].Slots 
					                     && !playerJoined;

					_supportMissionAvailable.SetActive(slotsAvailable);
					_supportMissionNotAvailable.SetActive(!slotsAvailable);
					
					_currentTimeLeftText =
						slotsAvailable ? _timeLeftTextSupportMissionAvailable : _timeLeftTextSupportMissionNotAvailable;
					
					_currentTimeLeftText.text = UXHelpers.FormatTime(_mission.GetCurrentDuration());

					var g = Instantiate(_rewardItemPrefab);
					var rewardItem = g.GetComponent<RewardItem>();
					rewardItem.Init(_mission.SupportMissions[_currentSupportMission - 1].Rewards.RewardItems[0]);
					g.transform.SetParent(_supportMissionRewardsHolder, false);
				}
			}
			else
			{
				// Mission done, collect reward
				_finishedMissionContent.SetActive(true);
				FillCreatorCharacters();

				// Team counts per support mission: index 0 for SupportMission 1 and index 1 for
				// SupportMission 2.
				var missionSupported = new int[2];

				foreach (var participant in _mission.Participants)
				{
					if (participant.SupportMission == 1)
					{
						missionSupported[0]++;
					}

					if (participant.SupportMission == 2)
					{
						missionSupported[1]++;
						
					}
				}

				foreach (var reward in _mission.Rewards.RewardItems)
				{
					var g = Instantiate(_rewardItemPrefab);
					var rewardItem = g.GetComponent<RewardItem>();
					rewardItem.Init(reward);
					g.transform.SetParent(_finishedMissionRewardsHolder, false);
				}

				// Instantiate support mission reward if needed
				for (var i = 0; i < missionSupported.Length; i++)
				{
					var supportMission = _mission.SupportMissions[i];
					// A support mission's rewards are listed only when its team count has reached
					// its Slots; with Slots 2 and one team they are skipped.
					if (missionSupported[i] < supportMission.Slots) continue;
					
					foreach (var reward in supportMission.Rewards.RewardItems)
					{
						var g = Instantiate(_rewardItemPrefab);
						var rewardItem = g.GetComponent<RewardItem>();
						rewardItem.Init(reward);
						g.transform.SetParent(_finishedMissionRewardsHolder, false);
					}
				}
			}
		}
		
		/// <summary>
		/// Spawns one roster item per character of Participants[0], reading level and rarity at the
		/// same index, so CharacterLevels and CharacterRaritys must be at least as long as
		/// CharacterIds.
		/// </summary>
		private void FillCreatorCharacters()
		{
			for (var i = 0; i < _mission.Participants[0].CharacterIds.Count; i++)
			{
				var g = Instantiate(_characterRosterPrefab);
				CharacterRosterItem characterRosterItem = g.GetComponent<CharacterRosterItem>();
				characterRosterItem.InitAsFriend(_mission.Participants[0].CharacterIds[i], null, 0, _mission.Participants[0].CharacterLevels[i],
					_mission.Participants[0].CharacterRaritys[i], String.Empty);
				g.transform.SetParent(_charactersHolder, false);
			}
		}
		
		/// <summary>
		/// Sends the start command, then polls every frame until the same _mission object reports
		/// started before redrawing; if it never does, the coroutine keeps waiting.
		/// </summary>
		private IEnumerator StartMission()
		{
			GameManager.Instance.Pipeline.ExecuteCommand(new StartUnderfireMissionCommand()
			{
				ModelId = _mission.ModelId
			});

			while (_mission.IsStarted == false)
			{
				yield return null;
			}

			UpdateVisuals();
		}
		
		/// <summary>
		/// Only the owner can start, and only before the mission has started.
		/// </summary>
		public void StartMissionClicked()
		{
			var playerId = GameManager.Instance.Pipeline.PublicId;
			var playerIsOwner = _mission.OwnerId == playerId;

			if (playerIsOwner && !_mission.IsStarted)
			{
				StartCoroutine(StartMission());
			}
		}

		/// <summary>
		/// The redraw is forced into the support-called layout because _mission.SupportCalled may
		/// not reflect the command yet.
		/// </summary>
		public void CallForSupportClicked()
		{
			var playerId = GameManager.Instance.Pipeline.PublicId;
			var playerIsOwner = _mission.OwnerId == playerId;
			
			if (playerIsOwner && !_mission.SupportCalled)
			{
				GameManager.Instance.Pipeline.ExecuteCommand(new CallForHelpUnderfireMissionCommand(
					GameManager.Instance.PegasusModel.Player,
					_mission.ModelId));

				UpdateVisuals(true);
			}
		}

		/// <summary>
		/// Collecting needs the player to be a participant and the remaining time to be zero or
		/// less; otherwise only a warning is logged.
		/// </summary>
		public void CollectRewardsClicked()
		{
			var timeRemaining = _mission.TimeRemaining(GameManager.Instance.Pipeline.Time);
			var playerId = GameManager.Instance.Pipeline.PublicId;
			var playerParticipant = -1;
			
			if (_mission.Participants.Exists(item => item.PlayerId == playerId))
				playerParticipant = _mission.Participants.FindIndex(item => item.PlayerId == playerId);
			
			var playerJoined = playerParticipant >= 0;
			if (playerJoined && timeRemaining <= 0)
			{
				StartCoroutine(CollectRewards());
			}
			else
			{
				Debug.LogWarning($"Can't collect underfire mission: Joined: {playerJoined} Time left: {timeRemaining}");
			}
		}
		
		/// <summary>
		/// Open only to players who neither own nor have joined the mission, while time remains.
		/// This popup closes first, which clears it and runs its close callback. Team selection
		/// then opens only if the selected support mission has a free slot, and
		/// _currentSupportMission must be 1 or 2 here.
		/// </summary>
		public void SendTeamToSupportMissionClicked()
		{
			var timeRemaining = _mission.TimeRemaining(GameManager.Instance.Pipeline.Time);
			var playerId = GameManager.Instance.Pipeline.PublicId;
			var playerIsOwner = _mission.OwnerId == playerId;
			var playerParticipant = -1;
			
			if (_mission.Participants.Exists(item => item.PlayerId == playerId))
				playerParticipant = _mission.Participants.FindIndex(item => item.PlayerId == playerId);
			
			var playerJoined = playerParticipant >= 0;
			if (!playerIsOwner && !playerJoined && timeRemaining > 0)
			{
				// Open team selection but initialized for support
				CloseClicked();
				
				var teams = 0;
				for (var i = 0; i < _mission.Participants.Count; i++)
				{
					if (_mission.Participants[i].SupportMission == _currentSupportMission)
					{
						teams++;
					}
				}

				if (teams < _mission.SupportMissions[_currentSupportMission - 1].Slots)
				{
					PopupManager.Instance.Open<TeamSelectionPopup3D>(PopupManager.OpenFlags.Additive,
						(popup) =>
						{
							// Team selection takes the zero-based support mission index.
							popup.Init(_mission, _currentSupportMission - 1);
						});
				}
			}
		}

		/// <summary>
		/// Hides the close button while collecting and waits a frame at a time until the
		/// model-loading callback has assigned the models. It then sends the collect command and
		/// waits until the mission id leaves social.UnderfireMissions. The reward ids stored under
		/// that id are resolved through the Cashier and shown in a RewardPopup before this popup
		/// closes.
		/// </summary>
		private IEnumerator CollectRewards()
		{
			_closeButton.SetActive(false);
			
			CharacterInventoryModel inv = null;
			SocialMissionsModel social = null;
			GameManager.Instance.SubscribeToMultipleModelLoading(
				GameManager.Instance.PegasusModel.CharacterInventoryDynamic,
				GameManager.Instance.PegasusModel.SocialMissonsModelDynamic, (invModel, socialModel) =>
				{
					inv = invModel;
					social = socialModel;
				});
			
			while (inv == null && social == null)
			{
				yield return null;
			}

			GameManager.Instance.Pipeline.ExecuteCommand(new CollectUnderfireMissionCommand(
				_mission.ModelId,
				inv,
				social,
				GameManager.Instance.PegasusModel.Cashier));

			while (social.UnderfireMissions.Contains(_mission.ModelId))
				yield return null;

			var rewardsIn = social.UnderfireRewardEntries[_mission.ModelId];
			var rewards = new List<RewardEntry>();

			for (var i = 0; i < rewardsIn.Count; i++)
			{
				rewards.Add(GameManager.Instance.PegasusModel.Cashier.GetRewardEntryById(rewardsIn[i]));
			}
			
			ShowRewards(rewards);
			CloseClicked();
		}

		private void ShowRewards(List<RewardEntry> rewardEntry)
		{
			PopupManager.Instance.Open<RewardPopup>(PopupManager.OpenFlags.Additive, (obj) =>
			{
				obj.Init(rewardEntry);
			});
		}

		/// <summary>
		/// Cancelling is possible only for the owner before the start, and it uses the models
		/// stored when Init's loading callback ran.
		/// </summary>
		public void FleeClicked()
		{
			var playerId = GameManager.Instance.Pipeline.PublicId;
			var playerIsOwner = _mission.OwnerId == playerId;

			if (playerIsOwner && !_mission.IsStarted)
			{
				GameManager.Instance.Pipeline.ExecuteCommand(new CancelUnderfireMissionCommand(
					_characterInventory,
					_socialMission,
					_mission.ModelId));
				
				CloseClicked();
			}
		}
		/// <summary>
		/// 0 returns to the main view and 1 or 2 shows that support mission, as UpdateVisuals reads
		/// it.
		/// </summary>
		public void SupportMissionClicked(int missionIndex)
		{
			_currentSupportMission = missionIndex;
			UpdateVisuals();
		}

		/// <summary>
		/// Clears spawned content before closing through the popup manager, then runs the callback
		/// passed to Init, if any.
		/// </summary>
		public void CloseClicked()
		{
			Clear();
			PopupManager.Instance.Close<UnderfireMissionPopup>();
			if (_closedCallback != null)
				_closedCallback();
		}

		/// <summary>
		/// Destroy takes effect at the end of the frame, so old children linger until then while
		/// new ones are added beside them.
		/// </summary>
		public void Clear()
		{
			_currentTimeLeftText = null;
			foreach (Transform child in _charactersHolder)
			{
				Destroy(child.gameObject);
			}
			
			foreach (Transform child in _newMissionRewardsHolder)
			{
				Destroy(child.gameObject);
			}
			
			foreach (Transform child in _finishedMissionRewardsHolder)
			{
				Destroy(child.gameObject);
			}
			
			foreach (Transform child in _supportMission1Rewards)
			{
				Destroy(child.gameObject);
			}

			foreach (Transform child in _supportMission2Rewards)
			{
				Destroy(child.gameObject);
			}
			
			foreach (Transform child in _supportMissionRewardsHolder)
			{
				Destroy(child.gameObject);
			}
		}

		public void Update()
		{
			// Nothing is written before the start or when no label was chosen, as in the finished
			// and new-mission states.
			if (!_mission.IsStarted || _currentTimeLeftText == null) return;
			var timeLeft = _mission.TimeRemaining(
				GameManager.Instance.Pipeline.Time);

			_currentTimeLeftText.text = UXHelpers.FormatTime(timeLeft);
		}

		/// <summary>
		/// Shows a single unit padded to two digits: 90 minutes gives 01h, exactly 60 minutes is
		/// not over an hour and gives 60m, and 45 seconds gives 45s.
		/// </summary>
		private string FormatTime(TimeSpan timeLeft)
		{
			if (timeLeft.TotalHours > 1)
			{
				return ((int)timeLeft.TotalHours).ToString().PadLeft(2, '0') + "h";
			}
			if (timeLeft.TotalMinutes > 1)
			{
				return ((int)timeLeft.TotalMinutes).ToString().PadLeft(2, '0') + "m";
			}

			return timeLeft.Seconds.ToString().PadLeft(2, '0') + "s";
		}
	}
}
