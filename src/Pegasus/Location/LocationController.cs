/*
 * Fills a location scene with characters and evidence, and lets the player click characters to
 * focus the camera and open a popup. With a GameManager present, Start registers six model
 * callbacks; each one decrements _modelsToLoad, and the location callback also starts player
 * discovery. WaitForModels polls until both are done. It then places FTUE mission givers,
 * generates characters for a first visit, or restores a saved layout. After that it spawns
 * evidence and closes the loading screen. Saved layouts are keyed by child index from
 * GetComponentsInChildren, so the order of CharacterNode children must stay stable.
 */
using Newtonsoft.Json;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.Logging;
using QuareTor.Sdk.UX.Popup;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.Model.Discovery;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.Model.Missions;
using static Pegasus.Navigation.UnitNavigation;
using Pegasus.UX;
using Pegasus.UX.Popup;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.Networking;
using Random = System.Random;

namespace Pegasus.Location
{
    /// <summary>
    /// Scene component reached through the static Instance field, which Start sets.
    /// </summary>
    public class LocationController : MonoBehaviour
    {
        #region Fields
        private ILog _log = LogManager.GetLogger<LocationController>();

        [Tooltip("Prefab for evidence collected effect")]
        public GameObject EvidenceCollectedPrefab;

        [Tooltip("Prefab for player name tag")]
        public GameObject CharacterNamePrefab;

        [Tooltip("Input canvas handling the camera dragging")]
        public Canvas inputCanvas;

        [Tooltip("Placeholder popup for testing inscene")]
        public GameObject Popup;

        /// <summary>
        /// Parent whose EvidenceSpot children are the candidate places for spawned evidence. When
        /// it is unassigned, SpawnEvidences returns without placing anything.
        /// </summary>
        [SerializeField]
        private Transform EvidenceSpots;

        /// <summary>
        /// Number of givers placed for each matching solo-clue mission set on a first visit, and
        /// the number of placeholder NPCs in single-scene mode. In single-scene mode it must not
        /// exceed the number of CharacterNode children, because nodes[i] is indexed directly.
        /// </summary>
        [SerializeField]
        private int _maxPopulation = 1;

        /// <summary>
        /// Lower bound that CheckCharacters compares with the number of occupied nodes.
        /// </summary>
        [SerializeField]
        private int _minPopulation = 1;

        /// <summary>
        /// Default easing and duration for the popup camera focus. A node's camera replaces both
        /// when its FocusOverride is set.
        /// </summary>
        [Header("Camera defaults")]
        [SerializeField]
        private AnimationCurve _cameraFocusDefaultEasing = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        [SerializeField]
        private float _cameraFocusDefaultDuration = 0.8f;

        /// <summary>
        /// Seconds left in the current camera focus. UpdateCameraFocus moves the camera only while
        /// this is positive, and counts it down to exactly zero.
        /// </summary>
        private float _cameraFocusTimer;
        /// <summary>
        /// Start pose of the current focus lerp. ShowPopup also uses this and
        /// _cameraFocusOldRotation as the target when it moves the camera back after the popup
        /// closes.
        /// </summary>
        private Vector3 _cameraFocusOldPosition;
        private Vector3 _cameraFocusPosition;
        private Quaternion _cameraFocusOldRotation;
        private Quaternion _cameraFocusRotation;
        private float _cameraFocusDuration;
        private AnimationCurve _cameraFocusEasing;
        /// <summary>
        /// Node whose popup is in progress. Assign it through SelectedNode so the IsClicked flags
        /// stay in step. ShowPopup clears it when it finishes.
        /// </summary>
        private CharacterNode _selectedNode;
        /// <summary>
        /// Last node a popup was opened for. Unlike _selectedNode it is never cleared, so
        /// CharacterStartsMission can still reach it after the popup has closed.
        /// </summary>
        private CharacterNode _wasSelectedNode;
        /// <summary>
        /// Time.time at which the dimmer fade begins. Zero means no fade is scheduled, and Update
        /// ignores the dimmer.
        /// </summary>
        private float fadeInStart;
        private bool _popupOpen;
        /// <summary>
        /// True when the scene has no GameManager. In that case model loading is skipped and
        /// placeholder characters are used.
        /// </summary>
        private bool _singleSceneMode;
        /// <summary>
        /// Set by PrepareLocation when player discovery has finished, or at once in offline mode.
        /// WaitForModels waits on it as well as on _modelsToLoad.
        /// </summary>
        private bool _locationDiscoveryReady;

        /// <summary>
        /// Full-screen black image made by CreateDimmer. Update destroys it once its alpha reaches
        /// zero.
        /// </summary>
        private GameObject dimmer;

        public static LocationController Instance;

        private bool _characterInfosLoaded;
        /// <summary>
        /// The one pending action that OnCharacterWalkOutCompleted runs. Registering a new action
        /// replaces an earlier one that has not run yet.
        /// </summary>
        private UnityAction _onCharacterWalkOutCompletedCallback;

        /// <summary>
        /// Real players found for this location. They are used in order through _infoIndex, and
        /// generated NPCs fill in once the list runs out.
        /// </summary>
        private List<PlayerDataInfoDiscovery> _playerInfos = new List<PlayerDataInfoDiscovery>();

        private TimedMissionModel _timedMissionModel;
        private DailyDungeonModel _dailyDungeonModel;
        private LocationModel _locationModel;
        private EvidenceModel _evidenceModel;
        private SoloClueModel _soloClueModel;
        private CaseContainerModel _caseContainerModel;
        private FTUEBattlesModel _ftueBattlesModel;

        /// <summary>
        /// Next unused entry in _playerInfos. The first-visit fill and the replacement after a
        /// walk-out both read it; RestoreLocationFromModel only advances it.
        /// </summary>
        private int _infoIndex = 0;
        /// <summary>
        /// Countdown in seconds to the next occupancy count in CheckCharacters. It resets to 5
        /// after each count.
        /// </summary>
        private float _lastCharacterCheck = 5.0f;
        /// <summary>
        /// Countdown to the next walk-out pass. The first pass comes after 15 seconds, and later
        /// passes every 20 to 29 seconds.
        /// </summary>
        private float _lastWalkoutCheck = 15.0f;
        /// <summary>
        /// Model callbacks still pending. SubscribeToModelLoadings sets it to 6 and each loaded
        /// callback subtracts one. Update's solo-clue logic and WaitForModels both wait for it to
        /// reach zero.
        /// </summary>
        private int _modelsToLoad = 0;
        #endregion Fields

        #region Properties
        public CharacterNode WasSelectedNode
        {
            get { return _wasSelectedNode; }
        }

        /// <summary>
        /// The setter clears IsClicked on the previous node and sets it on the new one. Assigning
        /// the node that is already selected changes nothing.
        /// </summary>
        public CharacterNode SelectedNode
        {
            get { return _selectedNode; }
            set
            {
                if (_selectedNode != value)
                {
                    if (_selectedNode != null)
                    {
                        _selectedNode.IsClicked = false;
                    }
                    _selectedNode = value;
                    if (_selectedNode != null)
                    {
                        _selectedNode.IsClicked = true;
                    }
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Registers the singleton, turns on the main camera, and chooses full or single-scene mode
        /// by whether a GameManager exists in the scene.
        /// </summary>
        void Start()
        {
            Instance = this;

            MainCamera.Instance.Camera.enabled = true;
            // Seeding Unity's random generator from the clock makes the node shuffles differ from
            // run to run.
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);

            if (GameObject.FindObjectOfType<GameManager>() != null)
            {
                _singleSceneMode = false;
            }
            else
            {
                _singleSceneMode = true;
            }

            if (!_singleSceneMode)
            {               
                // Shows a loading message. WaitForModels closes the loading screen once the
                // location is filled.
                SingletonMonoBehaviour<GameManager>.Instance.SetLoadingState("Preparing location");
            }
            else
            {
                //start some fade-in in 0.1 sec, so we could trigger the fade-out smoothly, right after
                fadeInStart = Time.time + 0.1f;
            }

            if (!_singleSceneMode)
            {
                // Reset before subscribing, so WaitForModels keeps waiting until PrepareLocation
                // sets it again.
                _locationDiscoveryReady = false;
                SubscribeToModelLoadings();
                StartCoroutine(WaitForModels());
            }

            //else: artist test only - set up something useful:
            else
            {
                // Single-scene test setup. The child nodes are shuffled and the first
                // _maxPopulation of them get placeholder NPCs, so placement changes from run to
                // run.
                CharacterNode[] nodes = GetComponentsInChildren<CharacterNode>();
                Shuffle(nodes);
                for (int i = 0; i < _maxPopulation; i++)
                {
                    CharacterNode node = nodes[i];

                    CharacterNode.PlayerInfoProfile pip = new CharacterNode.PlayerInfoProfile();
                    // Fixed placeholder id. When the id is a string, the D4 format specifier below
                    // is ignored and the id passes through unchanged.
                    string selectedCharacters = "0000";
                    pip.isNPC = true;
                    pip.PlayerDiscovery = new PlayerDataInfoDiscovery()
                    {
                        PlayerName = "ABC",
                        PlayerLevel = 1,
                        LeaderCharacterId = selectedCharacters
                    };

                    node.FillWithCharacter(string.Format("{0:D4}", pip.PlayerDiscovery.LeaderCharacterId), CharacterNamePrefab, pip, false, 0.0f, false);
                    // Clicks go to OnCharacterClicked, which opens a popup only for nodes that
                    // have a special role.
                    node.onClicked += OnCharacterClicked;
                }
            }
        }

        /// <summary>
        /// Builds an opaque black UI image as a sibling of Popup so the scene starts hidden. Popup
        /// must be assigned, and its parent must be a RectTransform for the casts below.
        /// </summary>
        private void CreateDimmer()
        {
            dimmer = new GameObject();
            dimmer.name = "Dimmer";
            var dimmerImage = dimmer.AddComponent<UnityEngine.UI.Image>();
            dimmerImage.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);

            dimmer.transform.SetParent(Popup.transform.parent);
            dimmer.transform.localPosition = Vector3.zero;
            dimmer.transform.localScale = Vector3.one;

            var rt = dimmer.transform.parent as RectTransform;
            var rtt = dimmer.transform as RectTransform;

            // Copies the parent's current width and height. With the centred anchors of a new
            // RectTransform, a zero anchored position makes it cover the parent.
            rtt.sizeDelta = new Vector2(rt.rect.width, rt.rect.height);
            rtt.anchoredPosition = Vector2.zero;
        }

        // Update is called once per frame
        void Update()
        {
            // The fade runs only while a dimmer exists and a fade start time has been set.
            if ((dimmer != null) && (fadeInStart > 0.0f))
            {
                // Alpha falls linearly from 1 to 0 over one second after fadeInStart; for example,
                // 0.4 s in gives 0.6. Before fadeInStart the clamp holds alpha at 1, which keeps
                // the scene hidden during loading.
                float a = Mathf.Clamp01(1.0f - (Time.time - fadeInStart));
                dimmer.GetComponent<UnityEngine.UI.Image>().color = new Color(0.0f, 0.0f, 0.0f, a);
                // Clamp01 returns exactly 0 for any negative input, so this test is reached.
                // Destroying the dimmer ends the fade, because the null check above then fails.
                if (a == 0.0f)
                {
                    Destroy(dimmer);
                }
            }

            // Runs every frame in both modes, so a focus started by FocusCamera always advances.
            UpdateCameraFocus();

            // Runs only when all six models have arrived and outside single-scene mode, because
            // the calls below read _soloClueModel, _locationModel and _caseContainerModel.
            if (_modelsToLoad == 0 && !_singleSceneMode && SingletonMonoBehaviour<GameManager>.Instance.PegasusModel != null)
            {
                SoloClueMissionSet ms = _soloClueModel.GetMissionSetByLocationId(_locationModel.CurrentLocationId, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier);
                // A missing mission set, or one with negative remaining time, triggers a solo-clue
                // check. The set is then fetched again and its next mission is passed to every
                // node. If the command yields no set, ms stays null, no node changes, and the
                // check runs again next frame.
                if (ms == null || ms.GetTimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time) < 0)
                {
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CheckSoloCluesCommand(_soloClueModel, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player, _caseContainerModel, null));
                    ms = _soloClueModel.GetMissionSetByLocationId(_locationModel.CurrentLocationId, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier);

                    CharacterNode[] nodes = this.GetComponentsInChildren<CharacterNode>();
                    foreach (CharacterNode node in nodes)
                    {
                        if (node != null && ms != null && ms.NextMission != null)
                        {
                            node.SetAsSoloClueGiver(ms.NextMission);
                        }
                    }
                }

                
                // Advances the timed occupancy and walk-out countdowns.
                CheckCharacters();
            }
        }

        /// <summary>
        /// Clears _playerInfos and, when online, asks the player controller for players at this
        /// location, passing 10. It then sets _locationDiscoveryReady. In offline mode no request
        /// is made and the flag is set at once.
        /// </summary>
        IEnumerator PrepareLocation(string locationId)
        {
            _playerInfos.Clear();

            if (!BuildConfiguration.Active.OfflineMode)
            {
                // Count of pending requests. The callback decrements it, and the loop below yields
                // one frame at a time until it reaches zero. If the callback never runs, neither
                // this coroutine nor WaitForModels finishes.
                int queriesRunning = 1;
                float discoveryStartTime = Time.time;

                _log.Warn(() => "Preparing online location");

                SingletonMonoBehaviour<GameManager>.Instance.PlayerInfoController.GetPlayersForLocation(locationId, 10, delegate (List<PlayerDataInfoDiscovery> bucketResults)
                {
                    _log.Warn(() => "Got discovery results");

                    // Reports the discovery time as an analytics event. The closure captures
                    // discoveryStartTime when the request is made.
                    UnityEngine.Analytics.Analytics.CustomEvent("Location_Discovery", new Dictionary<string, object>
                    {
                        {
                            "Duration",
                            Time.time - discoveryStartTime
                        }
                    });

                    if (bucketResults.Count > 0)
                    {
                        foreach (PlayerDataInfoDiscovery p in bucketResults)
                        {
                            _playerInfos.Add(p);
                            _log.Debug(() => $"Player: {p.PlayerName} ({p.PlayerLevel}) on location {p.LastLocationId} [{p.PlayerId}] Leader = {p.LeaderCharacterId} Entered = {p.LastLocationEnterTime}");
                        }
                    }
                    else
                    {
                        Debug.LogWarning("No players for location: " + locationId);
                    }

                    queriesRunning--;
                });

                while (queriesRunning > 0)
                {
                    yield return null;
                }
            }

            _locationDiscoveryReady = true;
        }

        /// <summary>
        /// Callback for GetPlayerInfos in PrepareLocationCharacters. The results are not used; only
        /// the flag changes.
        /// </summary>
        void CharacterInfosLoaded(PlayerDataInfoDiscovery[] results)
        {
            _characterInfosLoaded = true;
        }

        /// <summary>
        /// Requests infos for every non-NPC character saved in the location model and yields until
        /// CharacterInfosLoaded runs. It then marks discovery as ready and forces a garbage
        /// collection.
        /// </summary>
        IEnumerator PrepareLocationCharacters()
        {
            _characterInfosLoaded = false;

            List<Guid> playerIds = new List<Guid>();
            foreach (KeyValuePair<int, LocationModel.PlayerInfo> pair in _locationModel.Characters)
            {
                if (pair.Value.isNPC == false)
                {
                    playerIds.Add(pair.Value.PlayerId);
                }
            }

            SingletonMonoBehaviour<GameManager>.Instance.PlayerInfoController.GetPlayerInfos(playerIds.ToArray(), CharacterInfosLoaded);

            while (_characterInfosLoaded == false)
            {
                yield return null;
            }

            _locationDiscoveryReady = true;

            GC.Collect();
        }

        /// <summary>
        /// Saves every occupied node in a new dictionary keyed by the node's child index, then
        /// stores it with SetLocationCommand. RestoreLocationFromModel maps these keys back to
        /// nodes by the same index.
        /// </summary>
        private void StoreStateToModel()
        {
            CharacterNode[] nodes = GetComponentsInChildren<CharacterNode>();

            //recreating _locationModel.Characters array
            Dictionary<int, LocationModel.PlayerInfo> newCharactersList = new Dictionary<int, LocationModel.PlayerInfo>();
            for (int i = 0; i < nodes.Length; i++)
            {
                if (nodes[i].Occupied)
                {
                    LocationModel.PlayerInfo infoModel = new LocationModel.PlayerInfo();

                    infoModel.MissionStarted = nodes[i].MissionStarted;

                    // Real players are stored by PlayerId so their infos can be fetched again on
                    // restore. NPCs store only their leader character id.
                    infoModel.isNPC = nodes[i].PlayerProfile.isNPC;
                    if (!infoModel.isNPC)
                    {
                        infoModel.PlayerId = nodes[i].PlayerProfile.PlayerDiscovery.PlayerId;
                    }
                    else
                    {
                        infoModel.NPCCharacterId = nodes[i].PlayerProfile.PlayerDiscovery.LeaderCharacterId;
                    }

                    // A node is stored as SoloMission, with the clue's RefId, only while it holds
                    // a solo clue. Every other node is stored as Undefined, so other roles, such
                    // as an FTUE mission, are not saved.
                    infoModel.Role = LocationModel.LocationRole.Undefined;
                    if (nodes[i].SoloClue != null)
                    {
                        infoModel.Role = LocationModel.LocationRole.SoloMission;
                        infoModel.MissionRefId = nodes[i].SoloClue.RefId;
                    }

                    newCharactersList.Add(i, infoModel);

                    Debug.Log($"Storing location info, node={i}");
                }
            }

            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new SetLocationCommand(_locationModel, _locationModel.CurrentLocationId, newCharactersList)); // Store location contents
        }

        /// <summary>
        /// Passes the mission to every node that has an entry in the location model, finding each
        /// node by its stored index. Every stored key must be within the current node count.
        /// </summary>
        public void UpdateLocationCharactersWithUpdatedMission(SoloClueMission mission)
        {
            CharacterNode[] nodes = GetComponentsInChildren<CharacterNode>();
            foreach (KeyValuePair<int, LocationModel.PlayerInfo> pair in _locationModel.Characters)
            {
                int index = pair.Key;
                CharacterNode node = nodes[index];
                node.SetAsSoloClueGiver(mission); //in case anyone is having the mission, add the red exclamation mark
            }
        }

        /// <summary>
        /// Activates every character node and shows or hides its first TextMeshPro label. The label
        /// is hidden when the GameManager reports that regular rules are overridden for
        /// "Location"/"UI".
        /// </summary>
        public void ToggleCharacterIdentificationWidgets()
        {
            CharacterNode[] nodes = GetComponentsInChildren<CharacterNode>();
            
            if (nodes != null)
            {
                foreach (CharacterNode node in nodes)
                {
                    if (node.transform.gameObject != null)
                    {
                        node.transform.gameObject.SetActive(true);

                        TextMeshProUGUI characterName = node.transform.gameObject.GetComponentInChildren<TextMeshProUGUI>();
                        if (characterName != null && characterName.transform.parent.gameObject != null)
                        {
                            characterName.gameObject.SetActive(!SingletonMonoBehaviour<GameManager>.Instance.ShouldOverrideRegularRules("Location", "UI"));
                        }
                    }             
                }
            }
        }

        /// <summary>
        /// Rebuilds the saved layout. It fetches infos for the stored real players, then fills each
        /// stored node index inside the callback. A stored solo-mission node either receives the
        /// set's next mission or, if its mission was started, walks out and is replaced when the
        /// walk-out completes.
        /// </summary>
        private void RestoreLocationFromModel()
        {
            CharacterNode[] cns = GetComponentsInChildren<CharacterNode>();

            List<Guid> playerIds = new List<Guid>();
            foreach (KeyValuePair<int, LocationModel.PlayerInfo> pair in _locationModel.Characters)
            {
                if (pair.Value.isNPC == false)
                {
                    playerIds.Add(pair.Value.PlayerId);
                }
            }

            // Seeded from pipeline time, so NPC levels and rarities come out the same for the same
            // time value.
            Random rand = new Random((int) SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
            SingletonMonoBehaviour<GameManager>.Instance.PlayerInfoController.GetPlayerInfos(playerIds.ToArray(), delegate (PlayerDataInfoDiscovery[] playerInfos)
            {
                foreach (KeyValuePair<int, LocationModel.PlayerInfo> pair in _locationModel.Characters)
                {
                    int index = pair.Key;
                    LocationModel.PlayerInfo info = pair.Value;
                    CharacterNode cn = cns[index];

                    CharacterNode.PlayerInfoProfile pip = new CharacterNode.PlayerInfoProfile();

                    // FirstOrDefault returns null when no fetched info has a matching PlayerId,
                    // which sends the entry to the NPC fallback below.
                    pip.PlayerDiscovery = playerInfos.FirstOrDefault(a => a.PlayerId == info.PlayerId);
                    pip.isNPC = info.isNPC;

                    // just to ensure a safety net, we check if player is discovered
                    if (pip.isNPC || pip.PlayerDiscovery == null)
                    {
                        // Next(n) returns 0 to n-1, so the generated level is 1 to 10 and the
                        // rarity 1 to 5.
                        pip.isNPC = true;
                        pip.PlayerDiscovery = new PlayerDataInfoDiscovery()
                        {
                            PlayerName = Localization.Instance.GetCharacterName(Pegasus.Utils.CharacterHelpers.GetCharacterVisualId(info.NPCCharacterId)),
                            PlayerLevel = 1,
                            LeaderCharacterId = info.NPCCharacterId,
                            LeaderCharacterLevel = rand.Next(10) + 1,
                            LeaderCharacterRarity = rand.Next(5) + 1
                        };
                    }

                    cn.FillWithCharacter(pip.PlayerDiscovery.LeaderCharacterId, CharacterNamePrefab, pip, false, 0.0f, true);

                    // Advances the shared index even though restored characters do not read
                    // _playerInfos. A later replacement therefore takes a player further along the
                    // list.
                    _infoIndex++;

                    if (info.Role == LocationModel.LocationRole.SoloMission)
                    {
                        // The set is found by the current location, not by the stored
                        // MissionRefId. A set must exist for the location, because NextMission is
                        // read from it directly.
                        SoloClueMissionSet set = _soloClueModel.MissionSets.Find(item => item.MapLocationId == _locationModel.CurrentLocationId);

                        SoloClueMission mission = set.NextMission;

                        //it's a new character, if the mission wasn't started
                        if (info.MissionStarted == false)
                        {
                            if (mission != null)
                            {
                                cn.SetAsSoloClueGiver(mission);
                            }
                        }
                        //it's a new character, if the mission was already completed
                        else
                        {
                            // A started mission means this giver is done. The node is freed and
                            // walked out (3 is passed to WalkOut), and a replacement is queued for
                            // when the walk-out completes.
                            cn.Occupied = false;
                            cn.WalkOut(3);

                            // Only one walk-out callback is held at a time. If several stored
                            // nodes walk out here, only the replacement registered last runs.
                            OnCharacterWalkOutCompletedCallback(() =>
                            {
                                SoloClueMissionSet set2 = _soloClueModel.MissionSets.Find(item => item.MapLocationId == _locationModel.CurrentLocationId);

                                SoloClueMission mission2 = set2.NextMission;

                                //there should be a new set, otherwise do nothing
                                if (mission2 != null)
                                {
                                    CharacterNode.PlayerInfoProfile pip2 = new CharacterNode.PlayerInfoProfile();
                                    string selectedCharacters = GetRandomCharacterId();

                                    // Prefers the next discovered real player. Otherwise it makes
                                    // an NPC with level 1 to 50 and rarity 1 to 5.
                                    if (_infoIndex < _playerInfos.Count)
                                    {
                                        pip2.isNPC = false;
                                        PlayerDataInfoDiscovery playerInfo = _playerInfos[_infoIndex];
                                        pip2.PlayerDiscovery = playerInfo;
                                        _infoIndex++;
                                    }
                                    else
                                    {
                                        pip2.isNPC = true;
                                        pip2.PlayerDiscovery = new PlayerDataInfoDiscovery()
                                        {
                                            PlayerName = Localization.Instance.GetCharacterName(selectedCharacters),
                                            PlayerLevel = 1,
                                            LeaderCharacterId = selectedCharacters,
                                            LeaderCharacterLevel = rand.Next(50) + 1,
                                            LeaderCharacterRarity = rand.Next(5) + 1
                                        };
                                    }

                                    cn.FillWithCharacter(pip2.PlayerDiscovery.LeaderCharacterId, CharacterNamePrefab, pip2, true, 0.0f, true);
                                    cn.SetAsSoloClueGiver(mission2);
                                }
                            });

                        }
                    }

                    // Subscribes each restored node once, including a node that is walking out.
                    cn.onClicked += OnCharacterClicked;
                }
            });

        }

        /// <summary>
        /// Replaces any walk-out callback that has not run yet.
        /// </summary>
        private void OnCharacterWalkOutCompletedCallback(UnityAction callback)
        {
            _onCharacterWalkOutCompletedCallback = callback;
        }

        /// <summary>
        /// Runs the pending callback, then clears it. Because clearing comes after the call, a
        /// callback registered from inside the running one is dropped.
        /// </summary>
        public void OnCharacterWalkOutCompleted()
        {
            if(_onCharacterWalkOutCompletedCallback != null)
            {
                _onCharacterWalkOutCompletedCallback();
            }
            _onCharacterWalkOutCompletedCallback = null;
        }

        /// <summary>
        /// The counter is set before subscribing, so callbacks that fire straight away still count
        /// down from 6. It must equal the number of subscriptions below.
        /// </summary>
        private void SubscribeToModelLoadings()
        {
            _modelsToLoad = 6;

            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.DailyDungeonDynamic, DailyDungeonsLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CaseContainerDynamic, CaseContainerModelLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.LocationModelDynamic, LocationModelLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.EvidenceModelDynamic, EvidenceModelLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.SoloClueModelDynamic, SoloClueModelLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.FTUEBattlesModelDynamic, FTUEBattlesModelLoaded);
        }

        /// <summary>
        /// Picks a uniformly random id among non-clone entries of the CharactersList content.
        /// Range(0, Count) never returns Count, and the filtered list must not be empty.
        /// </summary>
        private string GetRandomCharacterId()
        {
            List<Characters> chars = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").FindAll(item => item.Clone == false);
            string visualId = chars[UnityEngine.Random.Range(0, chars.Count)].Id;
            return visualId;
        }
        /// <summary>
        /// Polls each frame until every model is loaded and discovery is ready, then fills the
        /// location once.
        /// </summary>
        private IEnumerator WaitForModels()
        {
            while (_modelsToLoad > 0 || _locationDiscoveryReady == false)
            {
                yield return null;
            }

            //init with the current dynamic data
            string locationId = _locationModel.CurrentLocationId;

            CharacterNode[] cns = GetComponentsInChildren<CharacterNode>();

            // Shuffled permutation of node indexes. Only the second fill loop reads it; the
            // mission-set loop walks cns in child order.
            int[] cnsIndexes = new int[cns.Length];
            for (int i = 0; i < cns.Length; i++)
            {
                cnsIndexes[i] = i;
            }
            Shuffle(cnsIndexes);

            int cnsIndex = 0;

            //if we are in FTUE mode, we generate NPC characters localized closely to each other (MAX_COUNT_MISSION_PER_LOCATION)
            if(FTUEManager.Instance.ShouldPlayFTUE && FTUEManager.Instance.HasRemainingFTUEBattles())
            {
                FillLocationWithFTUEMissionGivers(cns);
            }

            //if not in FTUE mode, we go with the "normal" logic
            else
            {
                // Seeded from pipeline time, so NPC levels and rarities repeat for the same time
                // value.
                Random rand = new Random((int) SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);

                // An empty saved layout means a first visit: characters are generated and then
                // saved. Otherwise the saved layout is restored.
                if (_locationModel.Characters.Count == 0)
                {
                    //fill the location (@ones with the main location)
                    for (int i = 0; i < _soloClueModel.MissionSets.Count; i++)
                    {
                        SoloClueMissionSet set = _soloClueModel.MissionSets[i];
                        if (set.MapLocationId == locationId)
                        {
                            for (int j = 0; j < _maxPopulation; j++)
                            {
                                CharacterNode cn = cns[cnsIndex++];

                                CharacterNode.PlayerInfoProfile pip = new CharacterNode.PlayerInfoProfile();
                                string selectedCharacters = GetRandomCharacterId();

                                if (_infoIndex < _playerInfos.Count)
                                {
                                    pip.isNPC = false;
                                    PlayerDataInfoDiscovery playerInfo = _playerInfos[_infoIndex];
                                    pip.PlayerDiscovery = playerInfo;
                                    _infoIndex += 1;
                                }
                                else
                                {
                                    pip.isNPC = true;
                                    pip.PlayerDiscovery = new PlayerDataInfoDiscovery()
                                    {
                                        PlayerName = Localization.Instance.GetCharacterName(selectedCharacters),
                                        PlayerLevel = 1,
                                        LeaderCharacterId = selectedCharacters,
                                        LeaderCharacterLevel = rand.Next(10) + 1,
                                        LeaderCharacterRarity = rand.Next(5) + 1
                                    };
                                }

                                cn.FillWithCharacter(string.Format("{0:D4}", pip.PlayerDiscovery.LeaderCharacterId), CharacterNamePrefab, pip, false, 0.0f, true);
                                cn.SetAsSoloClueGiver(set.NextMission);

                                cn.onClicked += OnCharacterClicked;
                            }
                        }
                    }

                    //if possible, add one from external sources
                    for (int i = 0; i < _maxPopulation - cnsIndex - 1; i++)
                    {
                        CharacterNode cn = cns[cnsIndexes[cnsIndex + i]];

                        CharacterNode.PlayerInfoProfile pip = new CharacterNode.PlayerInfoProfile();
                        string selectedCharacters = GetRandomCharacterId();

                        if (_infoIndex < _playerInfos.Count)
                        {
                            pip.isNPC = false;
                            PlayerDataInfoDiscovery playerInfo = _playerInfos[_infoIndex];
                            pip.PlayerDiscovery = playerInfo;
                            _infoIndex += 1;
                        }
                        else
                        {
                            pip.isNPC = true;
                            pip.PlayerDiscovery = new PlayerDataInfoDiscovery()
                            {
                                PlayerName = Localization.Instance.GetCharacterName(selectedCharacters),
                                PlayerLevel = 1,
                                LeaderCharacterId = selectedCharacters,
                                LeaderCharacterLevel = rand.Next(10) + 1,
                                LeaderCharacterRarity = rand.Next(5) + 1
                            };
                        }

                        cn.FillWithCharacter(string.Format("{0:D4}", pip.PlayerDiscovery.LeaderCharacterId), CharacterNamePrefab, pip, false, 0.0f, true);
                        cn.onClicked += OnCharacterClicked;
                    }

                    //store the initial state for the current location
                    StoreStateToModel();
                }

                //restore location from model
                else
                {
                    RestoreLocationFromModel();
                }
            }


            // Find spots and create evidences
            SpawnEvidences();

            // Closes the loading screen and sets fadeInStart, which starts the one-second dimmer
            // fade in Update.
            SingletonMonoBehaviour<PopupManager>.Instance.Close<LoadingScreen>();
            fadeInStart = Time.time;

            if(SceneCameraSettings.Instance != null)
            {
                SceneCameraSettings.Instance.UpdateSceneCameraSettings();
            }
        }

        /// <summary>
        /// Places one NPC giver per remaining FTUE battle, up to the cap MaxFTUEMissionsInLocation
        /// from the first ConfigList row. Each giver goes to the node index given by a battle's
        /// nodeLocation. Throws when the FTUE model has no battles.
        /// </summary>
        private void FillLocationWithFTUEMissionGivers(CharacterNode[] cns)
        {
            List<string> locationUsed = new List<string>();

            if (_ftueBattlesModel == null || _ftueBattlesModel.FTUEBattles == null || _ftueBattlesModel.FTUEBattles.Count == 0) {
                throw new Exception("FTUEBattle misconfiguration! Make sure the GED is filled out, and rows are being exported.");
            }

            List<FTUEBattles> remainingFTUEBattles = new List<FTUEBattles>(_ftueBattlesModel.GetRemainingFTUEBattles());
            // nodeLocation values are used as indexes into cns and must be within its length.
            int[] ftueNodeLocations = new int[remainingFTUEBattles.Count];
            for (int i = 0; i < ftueNodeLocations.Length; ++i) {
                ftueNodeLocations[i] = remainingFTUEBattles[i].nodeLocation;
            }

            int cnsIndex = 0;

            int maxFTUELocation = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].MaxFTUEMissionsInLocation;

            // The loop bound is the smaller of the remaining battle count and the cap. For
            // example, 5 remaining battles with a cap of 3 place 3 givers.
            for (int i = 0; i < (remainingFTUEBattles.Count <= maxFTUELocation ? remainingFTUEBattles.Count : maxFTUELocation); i++)
            {
                // Duplicate battle ids are skipped. cnsIndex advances only when a giver is placed,
                // so node positions are taken from ftueNodeLocations in placement order, not by
                // battle index.
                if (locationUsed.Contains(remainingFTUEBattles[i].Id)) continue;

                locationUsed.Add(remainingFTUEBattles[i].Id);

                CharacterNode cn = cns[ftueNodeLocations[cnsIndex++]];

                string missionGiverId = remainingFTUEBattles[i].MissionGiverID;

                CharacterNode.PlayerInfoProfile pip = new CharacterNode.PlayerInfoProfile();
                pip.isNPC = true;

                pip.PlayerDiscovery = new PlayerDataInfoDiscovery()
                {
                    PlayerName = Localization.Instance.GetCharacterName(Pegasus.Utils.CharacterHelpers.GetCharacterVisualId(missionGiverId)),
                    PlayerLevel = 1,
                    LeaderCharacterId = missionGiverId
                };

                cn.FillWithCharacter(string.Format("{0:D4}", pip.PlayerDiscovery.LeaderCharacterId), CharacterNamePrefab, pip, false, 0.0f, true);
                // Passes i, the battle's position in the remaining-battles list.
                cn.SetAsFTUEMissionGiver(_ftueBattlesModel, i);

                cn.onClicked += OnCharacterClicked;
            }
        }

        /// <summary>
        /// Puts each evidence item for the current location on its own random EvidenceSpot, until
        /// the evidence or the spots run out.
        /// </summary>
        private void SpawnEvidences() {
            if (EvidenceSpots == null)
                return;

            List<EvidenceSpot> spots = new List<EvidenceSpot>(EvidenceSpots.GetComponentsInChildren<EvidenceSpot>());

            EvidenceItemModel[] evidences = evidences = _evidenceModel.Evidences.Where(x => x.MapLocationId == _locationModel.CurrentLocationId).ToArray();

            // Caps the attempts at 1000. A spot for which GetRandomItem returns null is not
            // removed and can be drawn again, so without the cap a location with only such spots
            // would loop forever.
            int safety = 1000;
            int evidenceIndex = 0;
            while (safety-- > 0 && evidenceIndex < evidences.Length && spots.Count > 0)
            {
                EvidenceSpot spot = spots[UnityEngine.Random.Range(0, spots.Count)];
                
                EvidenceItem item = AssetHolder<EvidenceHolder>.Instance.GetRandomItem(spot.Spot);

                if (item == null)
                    continue;

                // Removing the used spot keeps one evidence item per spot. The evidence index
                // advances only when an item is placed.
                spots.Remove(spot);
                EvidenceItem evidence = UnityEngine.Object.Instantiate(item, spot.transform);
                evidence.Initialize(this, _evidenceModel, evidences[evidenceIndex++], _locationModel, EvidenceCollectedPrefab);
                evidence.transform.localPosition = Vector3.zero;
                evidence.transform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Starts discovery as soon as the location model arrives, so it runs while the other
        /// models are still loading.
        /// </summary>
        private void LocationModelLoaded(LocationModel model)
        {
            _modelsToLoad--;
            _locationModel = model;

            StartCoroutine(PrepareLocation(_locationModel.CurrentLocationId));
        }

        private void DailyDungeonsLoaded(DailyDungeonModel model)
        {
            _modelsToLoad--;
            _dailyDungeonModel = model;

            //check if the daily dungeons should progress
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CheckDailyDungeonsCommand(_dailyDungeonModel, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player));
        }

        private void CaseContainerModelLoaded(CaseContainerModel model)
        {
            _modelsToLoad--;
            _caseContainerModel = model;

            var caseProgressionModel = model.GetCurrentCase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
            // The opaque dimmer is created unless the current case has just had a mission
            // completed; in that case the scene shows without a fade.
            if (caseProgressionModel == null || caseProgressionModel.Status != CaseProgressionModel.CaseStatus.MissionJustCompleted)
            {
                CreateDimmer();
            }
        }

        private void EvidenceModelLoaded(EvidenceModel model)
        {
            _modelsToLoad--;
            _evidenceModel = model;
        }

        private void SoloClueModelLoaded(SoloClueModel model)
        {
            _modelsToLoad--;
            _soloClueModel = model;
        }

        private void FTUEBattlesModelLoaded(FTUEBattlesModel model)
        {
            _modelsToLoad--;
            _ftueBattlesModel = model;
        }

        /// <summary>
        /// In-place Fisher-Yates shuffle using Unity's random generator; it returns the same array.
        /// For length 3, index 2 is swapped with a random index from 0 to 2, then index 1 with one
        /// from 0 to 1.
        /// </summary>
        public T[] Shuffle<T>(T[] array)
        {
            for (int i = array.Length; i > 1; i--)
            {
                int j = UnityEngine.Random.Range(0, i); // min inclusive, max exclusive
                T tmp = array[j];
                array[j] = array[i - 1];
                array[i - 1] = tmp;
            }
            return array;
        }

        /// <summary>
        /// Reseeds from the clock, then returns a random occupied node without a special role, or
        /// null when there is none.
        /// </summary>
        private CharacterNode GetFreeCharacter()
        {
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
            CharacterNode[] nodes = GetComponentsInChildren<CharacterNode>();
            Shuffle(nodes);

            foreach (CharacterNode node in nodes)
            {
                if (node.Occupied && !node.HasSpecialRole())
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Two countdowns driven by Time.deltaTime from Update. About every 5 seconds it counts
        /// occupied nodes. About every 20 to 29 seconds it scans shuffled nodes for the first one
        /// that CanLeaveLocation allows.
        /// </summary>
        private void CheckCharacters()
        {
            if (_lastCharacterCheck < 0)
            {
                int count = 0;

                UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
                CharacterNode[] nodes = GetComponentsInChildren<CharacterNode>();
                Shuffle(nodes);

                    foreach (CharacterNode node in nodes)
                    {
                        if (node.Occupied)
                        {
                            count++;
                        }
                    }

                if (count < _minPopulation)
                {
                }

                _lastCharacterCheck = 5.0f;
            }
            else
            {
                _lastCharacterCheck -= Time.deltaTime;
            }

            if (_lastWalkoutCheck < 0)
            {
                UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
                CharacterNode[] nodes = GetComponentsInChildren<CharacterNode>();
                Shuffle(nodes);

                //getting random node where random character can leave, no special role
                foreach (CharacterNode node in nodes)
                {
                    if (node.CanLeaveLocation())
                    {
                        break;
                    }
                }

                // Range(int, int) never returns its maximum, so the next pass comes 20 to 29
                // seconds later.
                _lastWalkoutCheck = 20.0f + UnityEngine.Random.Range(0, 10);
            }
            else
            {
                _lastWalkoutCheck -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Opens a popup only when nothing is selected, no popup is open, and the node has a
        /// special role. The selection blocks further clicks until ShowPopup clears it.
        /// </summary>
        void OnCharacterClicked(CharacterNode node)
        {
            if (SelectedNode == null && !_popupOpen && node.HasSpecialRole())
            {
                SelectedNode = node;
                _wasSelectedNode = this.SelectedNode;
                StartCoroutine(ShowPopup(node));
            }
        }

        /// <summary>
        /// Finds the occupied node with a solo clue or FTUE mission whose navigation node is
        /// closest to the camera, counting only nodes with a camera spline, and opens its popup.
        /// Returns false when no node qualifies. Unlike a click, it does not set SelectedNode.
        /// </summary>
        public bool FocusOnClosestCharacterWithSoloMission()
        {
            // Starting value for the search: a node 99999 units or more away is never chosen.
            float closestDistance = 99999;
            CharacterNode closestCharacterNode = null;
            CharacterNode[] cns = GetComponentsInChildren<CharacterNode>();
            for (int i = 0; i < cns.Length; i++)
            {
                if (cns[i].Occupied)
                {
                    if (cns[i].SoloClue != null || cns[i].FTUEMission != null)
                    {
                        Node node = cns[i].NavigationNode;
                        if (node.Camera != null && node.Camera.Spline != null)
                        {
                            float distance = Vector3.Distance(MainCamera.Instance.Position, node.Position);
                            if (distance < closestDistance)
                            {
                                closestDistance = distance;
                                closestCharacterNode = cns[i];
                            }
                        }
                    }
                }
            }

            if (closestCharacterNode != null)
            {
                _wasSelectedNode = closestCharacterNode;
                StartCoroutine(ShowPopup(closestCharacterNode));
            }

            return closestCharacterNode != null;
        }

        /// <summary>
        /// Turns off camera dragging, eases the camera to the node's spline camera, and opens the
        /// matching popup, waiting until it closes. It then eases the camera back and turns input
        /// on again. Does nothing when Popup is unassigned.
        /// </summary>
        IEnumerator ShowPopup(CharacterNode node)
        {
            if (Popup != null)
            {
                _popupOpen = true;
                inputCanvas.enabled = false;


                //focus to the node's camera
                float duration = this._cameraFocusDefaultDuration;
                AnimationCurve easing = _cameraFocusDefaultEasing;

                Pegasus.Navigation.UnitNavigation.Node _node = node.NavigationNode;
                if (_node.Camera != null && _node.Camera.Spline != null)
                {
                    // The camera pose is sampled on the spline at the distance of the point named
                    // by the node's camera.
                    float distance = _node.Camera.Spline.FindDistanceByName(_node.Camera.Name);
                    if (_node.Camera.FocusOverride)
                    {
                        duration = _node.Camera.FocusDuration;
                        easing = _node.Camera.FocusEasing;
                    }

                    // FocusCamera records the current pose as the old pose, which the move back
                    // uses. If the camera is already there, nothing is recorded and the move back
                    // uses the old pose from an earlier focus.
                    FocusCamera(_node.Camera.Spline.GetPosition(distance), _node.Camera.Spline.GetRotation(distance), duration, easing);
                }
                // Waits only half the focus duration, so the popup opens while the camera is still
                // moving. With the default 0.8 s, that is 0.4 s.
                yield return new WaitForSeconds(duration * 0.5f);


                //show content (either UI, or reset to the original midcube, or focus to the next midcube/camera)
                bool showPlaceholderPopup = true;
                // In the full game, the popup follows the node's role in this order: solo clue,
                // daily mission, FTUE mission, then a plain player popup. Every branch clears
                // showPlaceholderPopup, so the placeholder appears only in single-scene mode.
                if (!_singleSceneMode)
                {
                    if (node.SoloClue != null)
                    {
                        showPlaceholderPopup = false;

                        LocationCharacterPopup popup = null;
                        SingletonMonoBehaviour<PopupManager>.Instance.Open<LocationCharacterPopup>(PopupManager.OpenFlags.Additive, (obj) => { obj.Init(node.SoloClue, node.PlayerProfile.PlayerDiscovery); popup = obj; });

                        // popup is assigned inside the Open callback. Waiting for it first ensures
                        // IsOpen is asked about the real instance.
                        while (popup == null)
                        {
                            yield return null;
                        }

                        while (SingletonMonoBehaviour<PopupManager>.Instance.IsOpen(popup))
                        {
                            yield return null;
                        }
                    }
                    else if (node.DailyMission != null)
                    {
                        showPlaceholderPopup = false;

                        LocationCharacterPopup popup = null;
                        SingletonMonoBehaviour<PopupManager>.Instance.Open<LocationCharacterPopup>(PopupManager.OpenFlags.Additive, (obj) => { obj.Init(_dailyDungeonModel, node.PlayerProfile.PlayerDiscovery);                             popup = obj; });

                        while (popup == null)
                        {
                            yield return null;
                        }

                        while (SingletonMonoBehaviour<PopupManager>.Instance.IsOpen(popup))
                        {
                            yield return null;
                        }
                    }
                    else if(node.FTUEMission != null)
                    {
                        showPlaceholderPopup = false;

                        LocationCharacterPopup popup = null;
                        SingletonMonoBehaviour<PopupManager>.Instance.Open<LocationCharacterPopup>(PopupManager.OpenFlags.Additive, (obj) => { obj.Init(_ftueBattlesModel, node.FTUEMission.Id, node.PlayerProfile.PlayerDiscovery); popup = obj; });

                        while (popup == null)
                        {
                            yield return null;
                        }

                        while (SingletonMonoBehaviour<PopupManager>.Instance.IsOpen(popup))
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        showPlaceholderPopup = false;

                        LocationCharacterPopup popup = null;
                        SingletonMonoBehaviour<PopupManager>.Instance.Open<LocationCharacterPopup>(PopupManager.OpenFlags.Additive, (obj) => { obj.Init(node.PlayerProfile.PlayerDiscovery); popup = obj; });

                        while (popup == null)
                        {
                            yield return null;
                        }

                        while (SingletonMonoBehaviour<PopupManager>.Instance.IsOpen(popup))
                        {
                            yield return null;
                        }
                    }
                }

                if (showPlaceholderPopup)
                {
                    // Placeholder path: waits until something deactivates the Popup object.
                    this.Popup.SetActive(true);
                    while (this.Popup.activeSelf)
                    {
                        yield return null;
                    }
                }


                //focus back to the original position
                FocusCamera(_cameraFocusOldPosition, _cameraFocusOldRotation, duration, easing);
                // Waits half the move-back duration before restoring input, so input returns while
                // the camera is still easing.
                yield return new WaitForSeconds(duration * 0.5f);

                _popupOpen = false;
                inputCanvas.enabled = true;
                // Clearing the selection resets the node's IsClicked flag and accepts the next
                // click.
                this.SelectedNode = null;
            }
        }

        /// <summary>
        /// Marks the last popup node's mission as started and saves the layout, so the next restore
        /// treats that giver as finished. A popup must have been shown first, or _wasSelectedNode
        /// is null.
        /// </summary>
        public void CharacterStartsMission()
        {
            this._wasSelectedNode.MissionStarted = true;
            StoreStateToModel();
        }

        /// <summary>
        /// Frees the selected node, starts its walk-out and unsubscribes its clicks. It must be
        /// called while ShowPopup still holds the selection, before SelectedNode is reset to null.
        /// </summary>
        public void CharacterExit()
        {
            this.SelectedNode.Occupied = false;
            this.SelectedNode.WalkOut(0);

            SelectedNode.onClicked -= OnCharacterClicked;
        }

        #region Camera Focus
        /// <summary>
        /// A zero or negative duration moves the camera at once. Otherwise it stores the start
        /// pose, target, curve and timer for UpdateCameraFocus. Calling it during a focus restarts
        /// the move from the camera's current pose.
        /// </summary>
        public void FocusCamera(Vector3 position, Quaternion rotation, float focusDuration, AnimationCurve focusEasing)
        {
            MainCamera camera = MainCamera.Instance;

            //if already focused, do nothing
            if (camera.Position == position && camera.Rotation == rotation)
            {
                return;
            }

            //setup focus for update
            if (focusDuration > 0)
            {
                this._cameraFocusOldPosition = camera.Position;
                this._cameraFocusOldRotation = camera.Rotation;
                this._cameraFocusPosition = position;
                this._cameraFocusRotation = rotation;

                this._cameraFocusTimer = focusDuration;
                this._cameraFocusDuration = focusDuration;
                this._cameraFocusEasing = focusEasing;
            }
            //or focus immediately
            else
            {
                camera.Position = position;
                camera.Rotation = rotation;
            }
        }

        /// <summary>
        /// Called from Update each frame. It eases the camera between the stored poses while the
        /// focus timer runs.
        /// </summary>
        protected void UpdateCameraFocus()
        {
            if (_cameraFocusTimer > 0)
            {
                MainCamera camera = MainCamera.Instance;

                _cameraFocusTimer = Mathf.Max(0, _cameraFocusTimer - Time.deltaTime);
                // Progress goes from 0 to 1 before easing. For example, a 0.8 s duration with 0.2
                // s left gives 0.75. Max stops the timer at exactly zero, so the last frame uses
                // the curve's value at 1.
                float t = _cameraFocusEasing.Evaluate(1f - (_cameraFocusTimer / _cameraFocusDuration));
                camera.Position = Vector3.Lerp(_cameraFocusOldPosition, _cameraFocusPosition, t);
                camera.Rotation = Quaternion.Lerp(_cameraFocusOldRotation, _cameraFocusRotation, t);
            }
        }
        #endregion




    }
}
