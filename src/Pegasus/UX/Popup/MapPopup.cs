/*
 * Shows a 3D map popup whose markers are spawned from game models as they finish loading. OnOpen
 * clears old location and case target markers, subscribes to several model loads and starts
 * WaitForModels. Each load callback stores its model and may spawn the locations or the case
 * target, or run a check command. WaitForModels waits for the required models, refreshes location
 * icons and rebuilds the timed and underfire markers. Each location, mission and case target
 * marker is added to _mapItems, which drives overlap checks for random placement, selection (hide
 * the others, zoom, open an info popup) and deselection. The _updatingTimedMissions flag lets only
 * one marker rebuild coroutine run at a time, and Update keeps solo clue and timed mission markers
 * current once the models are in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Brivatec.Sdk;
using QuareTor.Sdk.Utils;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Map;
using Pegasus.Model;
using Pegasus.Model.Missions;
using Pegasus.Model.Character;
using Pegasus.Model.Discovery;
using Pegasus.ClientAnalytics;
using Pegasus.Utils;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// Display Map, with different location
    /// </summary>
    public class MapPopup : PopupBase
    {
        public GameObject ChatTickerPosition;
        /// <summary>Prefab to spawn Map Locations</summary>
        [SerializeField] GameObject _mapLocationPrefab;
        /// <summary>Prefab to spawn Areas of Interest</summary>
        [SerializeField] GameObject _areaOfInterestPrefab;
        /// <summary>Prefab to spawn Escalations</summary>
        [SerializeField] GameObject _escalationPrefab;
        /// <summary>Prefab to spawn Underfires</summary>
        [SerializeField] GameObject _underfirePrefab;
        /// <summary>Prefab to spawn CaseTargets</summary>
        [SerializeField] GameObject _caseTargetPrefab;
        /// <summary>Indicates that when map is open, camera will focus on the current location</summary>
        [SerializeField] bool _focusToCurrentLocationOnOpen = false;
        /// <summary>Position of latest selected map item</summary>
        [SerializeField] Vector3 _lastSelectedPosition;
        /// <summary>Holder for all map markers</summary>
        [SerializeField] Transform _mapLocationsHolder;
        /// <summary>3dcamera for billboarding the map subitems</summary>
        [SerializeField] Camera _camera3d;
        /// <summary>List of all spawned map items</summary>
        List<MapItem> _mapItems = new List<MapItem>();
        /// <summary>List of all spawned map locations</summary>
        List<MapLocation> _mapLocations = new List<MapLocation>();
        /// <summary>List of all spawned areas of interest (timed missions)</summary>
        List<AreaOfInterest> _areasOfInterest = new List<AreaOfInterest>();
        /// <summary>List of all spawned case targets</summary>
        List<MapCaseTarget> _mapCaseTargets = new List<MapCaseTarget>();
        /// <summary>List of all spawned underfire missions</summary>
        List<MapUnderfireMission> _mapUnderfireMissions = new List<MapUnderfireMission>();
        /// <summary>Model of Timed Missions</summary>
        TimedMissionModel _timedMissionModel;
        /// <summary>Model of Character Inventory</summary>
        CharacterInventoryModel _characterInventory;
        /// <summary>Model of Daily dungeons</summary>
        DailyDungeonModel _dailyDungeonModel;
        /// <summary>Model of Case container</summary>
        CaseContainerModel _caseContainerModel;
        /// <summary>Model of locations</summary>
        LocationModel _locationModel;
        /// <summary>Model of evidence</summary>
        EvidenceModel _evidenceModel;
        /// <summary>Model of Solo missions</summary>
        SoloClueModel _soloClueModel;
        /// <summary>Model of social missions</summary>
        SocialMissionsModel _socialMissionsModel;
        /// <summary>Character inventory model</summary>
        CharacterInventoryModel _charInventory;
        /// <summary>
        /// Clearance radius in map units that a location keeps around itself when another marker is
        /// placed; IsCoordinatesFree adds it to the new marker's own margin.
        /// </summary>
        const float _safeMarginForLocation = 2.5f;
        /// <summary>
        /// Clearance radius used for timed missions, underfire missions and the case target. Next
        /// to a location the two margins add up to 3.75, so a timed mission must land at least 3.75
        /// units from every location.
        /// </summary>
        const float _safeMarginForTimedMission = 1.25f;
        /// <summary>
        /// Audio event played on every selection in MapItemSelected; the travel event below is
        /// played by TravelToLocation.
        /// </summary>
        const string _audioEventNameLocationSelected = "Common/UI/UI_SelectAction";
        const string _audioEventNameTravel = "Common/UI/UI_MapTravelButton";

        /// <summary>
        /// When true, LocationModelLoaded does not pan the camera to the player's current location.
        /// OnEnable sets it from the inspector flag, and FocusOnSoloMission forces it on so that
        /// its own pan is not overridden.
        /// </summary>
        bool _focusOnLocation = false;
        /// <summary>
        /// Id of the location the camera is panning to for a solo clue; OnSoloMissionPanComplete
        /// selects the matching location and then clears it.
        /// </summary>
        string _panningToLocationId;
        bool _focusOnCaseTarget = false;
        /// <summary>
        /// Holds the spot chosen by the GetCoordinatesForLocation callback until the coroutine
        /// resumes and places the marker; _caseTargetSpawnPosition plays the same role for the case
        /// target.
        /// </summary>
        Vector2 _timedMissonSpawnPosition = new Vector2();
        Vector2 _caseTargetSpawnPosition = new Vector2();
        MapCamera _mapCamera;
        /// <summary>
        /// Set to true only at the end of WaitForModels; Update will not start timed mission
        /// rebuilds before that.
        /// </summary>
        bool _initialized;
        /// <summary>
        /// Scene settings in effect when the popup opened, put back by OnClose.
        /// </summary>
        SceneSettings _previousSceneSettings;

        /// <summary>
        /// Keeps CoUpdateTimedMissions to one run at a time: each caller checks it and sets it to
        /// true before starting the coroutine, and the coroutine sets it back to false at its end.
        /// </summary>
        bool _updatingTimedMissions;
        /// <summary>
        /// Last underfire shared model received after StartObservingSharedMission; coShowEscalation
        /// waits for it.
        /// </summary>
        UnderfireMissionSharedModel _latestUnderfireMission;

        public override void OnOpen()
        {
            // Captured before base.OnOpen runs, so the settings restored on close are the ones in
            // effect before this popup's opening steps.
            _previousSceneSettings = PopupHelper.SceneSetting;

            base.OnOpen();

            // subscribe to events
            GameManager.Instance.SocialMissionsController.OnUnderfireSearchCompleted += UpdateSocialMissions;

            // Cleared on every open, so Update skips timed mission refreshes until WaitForModels
            // has finished the first full rebuild.
            _initialized = false;
            MainCamera.Instance.Disable();

            _mapCamera = GetComponent<MapCamera>();
            // SpawnMap only destroys location and case target markers left from an earlier
            // opening; the markers themselves are spawned later by the model load callbacks.
            SpawnMap();

            // subscribe to models, they will update latter
            GameManager.Instance.SubscribeToModelLoading<TimedMissionModel>(GameManager.Instance.PegasusModel.TimedMissionsDynamic, TimedMissionLoaded);
            // The character inventory is subscribed twice, once into _characterInventory here and
            // once into _charInventory below; AllModelsLoaded requires both to be set.
            GameManager.Instance.SubscribeToModelLoading<CharacterInventoryModel>(GameManager.Instance.PegasusModel.CharacterInventoryDynamic, CharacterInventoryLoaded);
            GameManager.Instance.SubscribeToModelLoading<DailyDungeonModel>(GameManager.Instance.PegasusModel.DailyDungeonDynamic, DailyDungeonsLoaded);
            GameManager.Instance.SubscribeToModelLoading<CaseContainerModel>(GameManager.Instance.PegasusModel.CaseContainerDynamic, CaseContainerModelLoaded);
            GameManager.Instance.SubscribeToModelLoading<LocationModel>(GameManager.Instance.PegasusModel.LocationModelDynamic, LocationModelLoaded);
            GameManager.Instance.SubscribeToModelLoading<EvidenceModel>(GameManager.Instance.PegasusModel.EvidenceModelDynamic, EvidenceModelLoaded);
            GameManager.Instance.SubscribeToModelLoading<SoloClueModel>(GameManager.Instance.PegasusModel.SoloClueModelDynamic, SoloClueModelLoaded);
            GameManager.Instance.SubscribeToModelLoading<CharacterInventoryModel>(GameManager.Instance.PegasusModel.CharacterInventoryDynamic, CharacterInventoryModelLoaded);
            GameManager.Instance.SubscribeToModelLoading<SocialMissionsModel>(GameManager.Instance.PegasusModel.SocialMissonsModelDynamic, SocialMissionsModelLoaded);

            // Started after every subscription is in place; it polls AllModelsLoaded until the
            // callbacks above have stored the required models.
            StartCoroutine(WaitForModels());
        }

        /// <summary>
        /// Gets the holder of all map markers.
        /// </summary>
        /// <returns>The map locations holder.</returns>
        public Transform GetMapLocationsHolder()
        {
            return _mapLocationsHolder;
        }

        /// <summary>
        /// Updates social missions (underfire, multicaddy, racks)
        /// </summary>
        void UpdateSocialMissions()
        {
            // Runs when the social missions controller finishes an underfire search. It rebuilds
            // timed and underfire markers together, and does nothing if a rebuild is already
            // running.
            UpdateTimedMissions();
        }

        public override void OnClose()
        {
            base.OnClose();
            PopupHelper.SceneSetting = _previousSceneSettings;

            // Shows every marker again and releases any camera selection, in case the popup closes
            // while an item is selected.
            TargetDeselected(); // just in case
        }

        void OnEnable()
        {
            // The inspector flag is inverted into _focusOnLocation: with the flag set,
            // _focusOnLocation is false, so LocationModelLoaded pans to the player's current
            // location.
            if (_focusToCurrentLocationOnOpen)
            {
                _focusOnLocation = false;
            }
            else
            {
                _focusOnLocation = true;
            }
        }

        IEnumerator WaitForModels()
        {
            // Blocks until the six models checked by AllModelsLoaded are set. The daily dungeon,
            // evidence and social missions models are not waited for, and the code that uses them
            // checks for null.
            yield return new WaitUntil(AllModelsLoaded);
            // The solo clue check needs _locationModel, which the wait above guarantees;
            // UpdateLocations then refreshes each location's clue and daily dungeon icons.
            GameManager.Instance.Pipeline.ExecuteCommand(new CheckSoloCluesCommand(_soloClueModel, GameManager.Instance.PegasusModel.Cashier, GameManager.Instance.PegasusModel.Player, _caseContainerModel, _locationModel.CurrentLocationId));
            UpdateLocations();
            // wait for updateing timed missions to be finished, then update them again for sure.
            while (_updatingTimedMissions)
            {
                yield return null;
            }
            // A rebuild started by UpdateSocialMissions may still be running. Once it ends, the
            // flag is claimed here and the markers are rebuilt again, so they reflect every loaded
            // model.
            _updatingTimedMissions = true;
            yield return StartCoroutine(CoUpdateTimedMissions());

            // Opens the street HUD additively with the MapOpen context, then marks the map as
            // initialized.
            ToggleStreetHUD("MapOpen", true);
            _initialized = true;
        }

        void ToggleStreetHUD(string context = "", bool forceOpen = false)
        {
            // With forceOpen the HUD is opened additively. Otherwise only an existing HUD instance
            // gets the context and the condition-based widget toggle.
            if (forceOpen)
            {
                PopupManager.Instance.Open<StreetHUD>(PopupManager.OpenFlags.Additive, (streetHUD) =>
                {
                    streetHUD.ToggleWidgetsForSpecificCases(true, context);
                });
            }
            else
            {
                PopupManager.Instance.Get<StreetHUD>((popup) =>
                {
                    popup.ToggleWidgetsForSpecificCases(true, context);
                    popup.ToggleWidgetsBasedOnSpecificConditions();
                });
            }
        }

        /// <summary>
        /// Updates the timed missions.
        /// </summary>
        void UpdateTimedMissions()
        {
            // Ignored while a rebuild runs, so repeated calls from Update, the underfire search
            // event or the info popup never start overlapping coroutines.
            if (!_updatingTimedMissions)
            {
                _updatingTimedMissions = true;
                StartCoroutine(CoUpdateTimedMissions());
            }
        }

        /// <summary>
        /// Update timed and underfire missions
        /// </summary>
        IEnumerator CoUpdateTimedMissions()
        {
            // step 0 clear
            ClearTimedMissions();
            // step 1: update timed missions
            GameManager.Instance.Pipeline.ExecuteCommand(new CheckTimedMissionsCommand(_timedMissionModel,
                _characterInventory, GameManager.Instance.PegasusModel.Player.Level, GameManager.Instance.PegasusModel.Cashier));

            // One area-of-interest marker is spawned per entry in CurrentMissions, which is read
            // after CheckTimedMissionsCommand has run on the model.
            for (int i = 0; i < _timedMissionModel.CurrentMissions.Count; ++i)
            {
                GameObject locationGameObject = Instantiate(_areaOfInterestPrefab);
                // The billboard component and the world-space canvas get the map's 3D camera when
                // the prefab has them; the same wiring is repeated for every marker type.
                var rotator = locationGameObject.GetComponentInChildren<RotateToFaceCamera>();
                if (rotator != null)
                {
                    rotator.cameraToFace = _camera3d;
                }

                var canvas = locationGameObject.GetComponentInChildren<Canvas>();
                if (canvas != null)
                {
                    canvas.worldCamera = _camera3d;
                }

                AreaOfInterest aoi = locationGameObject.GetComponentInChildren<AreaOfInterest>();
                // The marker stays inactive at the holder origin until its final position is set
                // below.
                locationGameObject.SetActive(false);
                aoi.RootObject = locationGameObject;
                aoi.SafeMargin = _safeMarginForTimedMission;
                _areasOfInterest.Add(aoi);
                _mapItems.Add(aoi);

                // SetParent keeps the world transform, so the local position and scale are reset
                // right after to put the marker at the holder's origin at unit scale.
                locationGameObject.transform.SetParent(_mapLocationsHolder, true);
                locationGameObject.transform.localPosition = Vector3.zero;
                locationGameObject.transform.localScale = Vector3.one;

                // Waits one frame before placing and another after each Init, which spreads the
                // spawning of many missions over several frames.
                yield return null;

                // we need to generate random pos
                if (_timedMissionModel.CurrentMissions[i].MapCoordinateX == 0 && _timedMissionModel.CurrentMissions[i].MapCoordinateY == 0)
                {
                    // A stored coordinate of (0, 0) means no position yet. A free spot is searched
                    // for, one candidate per frame, and the callback writes it to
                    // _timedMissonSpawnPosition.
                    yield return GetCoordinatesForLocation(aoi.SafeMargin, (value) =>
                        {
                            _timedMissonSpawnPosition = value;
                        });

                    // The chosen spot is saved in hundredths, truncated toward zero: (3.456,
                    // -2.349) is stored as (345, -234), so the mission comes back at (3.45, -2.34)
                    // on the next opening.
                    GameManager.Instance.Pipeline.ExecuteCommand(new SetTimedMissionLocationCommand(
                        _timedMissionModel,
                        _timedMissionModel.CurrentMissions[i].RefId,
                        (int)(_timedMissonSpawnPosition.x * 100),
                        (int)(_timedMissonSpawnPosition.y * 100)
                    ));
                }
                else
                {
                    // Stored hundredths are converted back to map units; for example (-512, 340)
                    // becomes (-5.12, 3.40).
                    _timedMissonSpawnPosition = new Vector2(_timedMissionModel.CurrentMissions[i].MapCoordinateX / 100f, _timedMissionModel.CurrentMissions[i].MapCoordinateY / 100f);
                }

                // Map X goes to local X and map Y to local Z, which lays the markers on the
                // holder's horizontal plane.
                locationGameObject.transform.localPosition = new Vector3(_timedMissonSpawnPosition.x, 0, _timedMissonSpawnPosition.y);
                locationGameObject.SetActive(true);

                // Missions are still shown when the timed mission feature is locked at the
                // player's level. Init receives the inverted flag, so those missions are marked
                // locked instead of being hidden.
                var timedMissionsUnlocked = PlayerLevelFeatures.HasUnlockedFeature(GameManager.Instance.Pipeline.ContentManager, LevelupFeature.TimedMissions, GameManager.Instance.PegasusModel.Player.Level);


                aoi.Init(_timedMissionModel.CurrentMissions[i], () =>
                    {
                        MapItemSelected(aoi);
                    }, !timedMissionsUnlocked);

                yield return null;
            }

            // step 2: underfire missions
            var underfireMissionsUnlocked = PlayerLevelFeatures.HasUnlockedFeature(GameManager.Instance.Pipeline.ContentManager, LevelupFeature.EscalationsUnderFire, GameManager.Instance.PegasusModel.Player.Level);
            // Underfire markers are built only when that feature is unlocked at the player's level
            // and the social missions model has loaded; otherwise this rebuild leaves only timed
            // missions on the map.
            if (underfireMissionsUnlocked && _socialMissionsModel != null)
            {
                for (int i = 0; i < _socialMissionsModel.UnderfireMissions.Count; ++i)
                {
                    // Ids the controller has no model for are skipped without a log.
                    if (GameManager.Instance.SocialMissionsController.HasUnderfireMission(_socialMissionsModel.UnderfireMissions[i]))
                    {
                        UnderfireMissionSharedModel underFireMission = GameManager.Instance.SocialMissionsController.GetUnderfireMission(_socialMissionsModel.UnderfireMissions[i]);
                        // check if mission is in the list of managed underire missions
                        var watcher = underFireMission.Watchers.Find((item) => { return item.PlayerId == GameManager.Instance.Pipeline.PublicId; });
                        // The player counts as a participant when listed as a watcher, or when the
                        // mission's owner id matches the player's public id.
                        var creator = underFireMission.OwnerId == GameManager.Instance.Pipeline.PublicId;
                        // A mission is drawn if the player has joined it or it still has time
                        // left, and the player is its owner or a watcher; any other found mission
                        // is only logged below.
                        if (underFireMission != null
                            && (underFireMission.IsJoined(GameManager.Instance.Pipeline.PublicId) || underFireMission.TimeRemaining(GameManager.Instance.Pipeline.Time) > 0)
                            && (watcher != null || creator))
                        {
                            GameObject locationGameObject = Instantiate(_underfirePrefab);
                            var rotator = locationGameObject.GetComponentInChildren<RotateToFaceCamera>();
                            if (rotator != null)
                            {
                                rotator.cameraToFace = _camera3d;
                            }

                            var canvas = locationGameObject.GetComponentInChildren<Canvas>();
                            if (canvas != null)
                            {
                                canvas.worldCamera = _camera3d;
                            }

                            MapUnderfireMission mission = locationGameObject.GetComponentInChildren<MapUnderfireMission>();
                            locationGameObject.SetActive(false);
                            mission.RootObject = locationGameObject;
                            mission.SafeMargin = _safeMarginForTimedMission;
                            _mapUnderfireMissions.Add(mission);
                            _mapItems.Add(mission);

                            locationGameObject.transform.SetParent(_mapLocationsHolder, true);
                            locationGameObject.transform.localPosition = Vector3.zero;
                            locationGameObject.transform.localScale = Vector3.one;

                            // Mission coordinates are in hundredths of map units. The owner always
                            // uses them as they are, and they are divided by 100 when the marker
                            // is placed.
                            Vector3 _underFireMissionPosition = new Vector3(underFireMission.PositionX, 0, underFireMission.PositionY);

                            // A non-owner can only have passed the check above as a watcher, so
                            // watcher is not null here; each watcher keeps a position of their
                            // own.
                            if (!creator)
                            {
                                if (watcher.PositionSetted)
                                {
                                    _underFireMissionPosition.x = watcher.PositionX;
                                    _underFireMissionPosition.z = watcher.PositionY;
                                }
                                else // if position is not set - we need to configure it
                                {
                                    // IsCoordinatesFree returns true when the spot overlaps. If
                                    // the owner's spot is clear on this player's map, it is saved
                                    // unchanged as the watcher's position.
                                    if (!IsCoordinatesFree(mission.SafeMargin, new Vector3(underFireMission.PositionX / 100f, 0, underFireMission.PositionY / 100f)))
                                    {
                                        GameManager.Instance.Pipeline.ExecuteCommand(new SetUnderfireMissionPositionCommand(_socialMissionsModel, underFireMission.ModelId, underFireMission.PositionX, underFireMission.PositionY));
                                    }
                                    else
                                    {
                                        // Otherwise a clear spot is searched for. It arrives in
                                        // map units, so it is scaled by 100 and truncated before
                                        // being saved, which matches the hundredths used for
                                        // stored positions.
                                        yield return GetCoordinatesForLocation(mission.SafeMargin, (value) =>
                                            {
                                                _underFireMissionPosition = new Vector3(value.x, 0, value.y);
                                            });
                                        _underFireMissionPosition *= 100;
                                        GameManager.Instance.Pipeline.ExecuteCommand(new SetUnderfireMissionPositionCommand(_socialMissionsModel, underFireMission.ModelId, (int)_underFireMissionPosition.x, (int)_underFireMissionPosition.z));
                                    }
                                }
                            }

                            // Covers all three sources (owner coordinates, the watcher's saved
                            // position, or the converted new spot), all of them in hundredths.
                            locationGameObject.transform.localPosition = new Vector3(_underFireMissionPosition.x / 100, 0, _underFireMissionPosition.z / 100);
                            locationGameObject.SetActive(true);

                            // The marker keeps the shared model, which coShowEscalation later
                            // compares by reference to find the new mission's marker.
                            mission.Init(underFireMission, () =>
                                {
                                    MapItemSelected(mission);
                                });
                        }
                        else
                        {
                            // Reached for missions that are expired and not joined, or that the
                            // player neither owns nor watches.
                            Debug.Log("Can't find model: " + _socialMissionsModel.UnderfireMissions[i]);
                        }
                    }
                }
            }

            // Cleared only after every marker is placed, so Update and the other callers can start
            // the next rebuild.
            _updatingTimedMissions = false;
        }

        /// <summary>
        /// Remove all tmed missions
        /// </summary>
        void ClearTimedMissions()
        {
            // Runs backwards so that RemoveAt does not shift the items still to be checked;
            // locations and the case target stay in _mapItems.
            for (int i = _mapItems.Count - 1; i >= 0; --i)
            {
                if (_mapItems[i] is AreaOfInterest)
                {
                    _mapItems.RemoveAt(i);
                }
                else if (_mapItems[i] is MapUnderfireMission)
                {
                    _mapItems.RemoveAt(i);
                }
            }

            for (int i = 0; i < _areasOfInterest.Count; ++i)
            {
                // Destroy removes the whole prefab instance through RootObject, not just the child
                // that holds the component.
                Destroy(_areasOfInterest[i].RootObject);
            }
            _areasOfInterest.Clear();

            for (int i = 0; i < _mapUnderfireMissions.Count; ++i)
            {
                Destroy(_mapUnderfireMissions[i].RootObject);
            }
            _mapUnderfireMissions.Clear();
        }

        /// <summary>
        /// Called when map item is clicked
        /// Selects map item and shows info
        /// </summary>
        /// <param name="item">Item.</param>
        void MapItemSelected(MapItem item, bool skipTransition = false)
        {
            // disable other items, zoom to new
            for (int i = 0; i < _mapItems.Count; ++i)
            {
                // Every item except the selected one is hidden. The selected one stays as it is
                // and, unless skipTransition is set, the camera zooms to its world X and Z.
                if (_mapItems[i] != item)
                {
                    _mapItems[i].RootObject.SetActive(false);
                    continue;
                }
                // zoom in to location
                if (!skipTransition)
                {
                    _mapCamera.SelectTarget(_mapItems[i].RootObject.transform.position.x, _mapItems[i].RootObject.transform.position.z);
                }
                // World position of the selection, which coShowEscalation uses to place the
                // escalation effect.
                _lastSelectedPosition = _mapItems[i].RootObject.transform.position;
            }

            AudioEventManager.Instance.PlayEvent(_audioEventNameLocationSelected, null);

            // Each item type opens its own additive popup, and each popup gets TargetDeselected so
            // that closing it shows all markers again.
            if (item is MapLocation)
            {
                string locationId = (item as MapLocation).Id;
                // A location that hosts a daily dungeon mission, or is a daily dungeon itself,
                // opens the daily dungeon list instead of the info popup.
                if (DailyInLocation(locationId) || (item as MapLocation).LocationDefinition.LocationType == MapLocationType.DailyDungeon)
                {
                    PopupManager.Instance.Open<DailyDungeonListPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                        {
                            popup.Init(TargetDeselected);
                        });
                }
                else
                {
                    PopupManager.Instance.Open<MapInfoPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                        {
                            // The travel callback recomputes the solo clue, case and daily flags
                            // when the button is pressed, not when the popup opened.
                            popup.InitLocation(locationId, (item as MapLocation).LocationDefinition.LocationType, SoloClueInLocation(locationId), EvidenceInLocation(locationId), DailyInLocation(locationId), CaseInLocation(locationId), () =>
                                {
                                    TravelToLocation(locationId, SoloClueInLocation(locationId), CaseInLocation(locationId), DailyInLocation(locationId));
                                },
                                TargetDeselected);
                        });
                }
            }
            else if (item is AreaOfInterest)
            {
                long refId = (item as AreaOfInterest).RefId;

                PopupManager.Instance.Open<MapInfoPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                            {
                                // The second callback rebuilds the timed mission markers and
                                // closes the info popup; the info popup runs it and also receives
                                // this map.
                                popup.InitAreaOfInterest(refId, _timedMissionModel.GetMissionProgressByRefId(refId), _characterInventory, _timedMissionModel, OnCloseButtonClicked,
                                () =>
                                {
                                    UpdateTimedMissions();
                                    PopupManager.Instance.Close<MapInfoPopup>();
                                }, TargetDeselected, this);

                            });
            }
            else if (item is MapCaseTarget)
            {
                PopupManager.Instance.Open<MapInfoPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                            {
                                // The case target popup reads the whole case container and gets no
                                // callback other than deselection.
                                popup.InitCaseTarget(_caseContainerModel, TargetDeselected);
                            });
            }
            else if (item is MapUnderfireMission)
            {
                PopupManager.Instance.Open<UnderfireMissionPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                    {
                        // The underfire popup gets the shared model that the marker's Init stored.
                        popup.Init((item as MapUnderfireMission).MissionModel, TargetDeselected);
                    });
            }
        }

        /// <summary>
        /// Resets map state
        /// </summary>
        void TargetDeselected()
        {
            // Releases the camera selection and shows every marker again, undoing MapItemSelected.
            _mapCamera.DeSelectTarget();
            for (int i = 0; i < _mapItems.Count; ++i)
            {
                _mapItems[i].RootObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides all map items.
        /// </summary>
        public void HideTargets()
        {
            foreach (MapItem mapItem in _mapItems)
            {
                // Hides markers without touching the camera; coShowEscalation calls it before
                // spawning the escalation effect.
                mapItem.RootObject.SetActive(false);
            }
        }

        /// <summary>
        /// Focuses the on solo mission.
        /// </summary>
        public void FocusOnSoloMission()
        {
            // Setting the flag stops LocationModelLoaded from panning to the player's current
            // location if that model arrives later, so the solo clue pan is kept.
            _focusOnLocation = true;
            StartCoroutine(FocusOnSoloMissionWhenModelLoaded());
        }

        IEnumerator FocusOnSoloMissionWhenModelLoaded()
        {
            // Waits only for the three models that the solo clue check and the location lookup
            // need, not for everything AllModelsLoaded requires.
            while (_caseContainerModel == null || _soloClueModel == null || _locationModel == null)
            {
                yield return null;
            }
            GameManager.Instance.Pipeline.ExecuteCommand(new CheckSoloCluesCommand(_soloClueModel, GameManager.Instance.PegasusModel.Cashier, GameManager.Instance.PegasusModel.Player, _caseContainerModel, _locationModel.CurrentLocationId));
            UpdateLocations();

            // Pans to the first location, in spawn order, that has a solo clue mission; if none
            // has one, nothing is focused or selected.
            for (int i = 0; i < _mapLocations.Count; ++i)
            {
                if (_mapLocations[i].HasSoloClueMission)
                {
                    _panningToLocationId = _mapLocations[i].Id;
                    _mapCamera.FocusToPosition(_mapLocations[i].RootObject.transform.localPosition, OnSoloMissionPanComplete);
                    break;
                }
            }
        }

        void OnSoloMissionPanComplete()
        {
            for (int i = 0; i < _mapLocations.Count; ++i)
            {
                // The location is looked up again by id once the pan finishes, and the id is then
                // cleared so that a later pan starts fresh.
                if (_panningToLocationId == _mapLocations[i].Id)
                {
                    MapItemSelected(_mapLocations[i]);
                    break;
                }
            }
            _panningToLocationId = null;
        }

        /// <summary>
        /// Determines whether any evidence is in location
        /// </summary>
        /// <returns>True if yes, otherwise returns false.</returns>
        /// <param name="locationId">Location identifier.</param>
        bool EvidenceInLocation(string locationId)
        {
            // Returns false until the evidence model has loaded, and otherwise true when any
            // evidence entry has this map location id. The solo clue and daily dungeon helpers
            // below follow the same pattern.
            if (_evidenceModel == null)
            {
                return false;
            }
            for (int i = 0; i < _evidenceModel.Evidences.Count; ++i)
            {
                if (_evidenceModel.Evidences[i].MapLocationId == locationId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether any solo clue mission is in location or not
        /// </summary>
        /// <returns>True if yes, otherwise returns false.</returns>
        /// <param name="locationId">Location identifier.</param>
        bool SoloClueInLocation(string locationId)
        {
            if (_soloClueModel == null)
            {
                return false;
            }
            for (int i = 0; i < _soloClueModel.MissionSets.Count; ++i)
            {
                if (_soloClueModel.MissionSets[i].MapLocationId == locationId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether any case is in location
        /// </summary>
        /// <returns>true if yes, otherwise returns false.</returns>
        /// <param name="locationId">Location identifier.</param>
        bool CaseInLocation(string locationId)
        {
            // True only when a current case exists and its current mission is at this location.
            var currentCaseFile = _caseContainerModel.GetCurrentCase(GameManager.Instance.Pipeline.ContentManager);
            return currentCaseFile != null && currentCaseFile.CurrentMissionMapLocationId == locationId;
        }

        /// <summary>
        /// Determines whether any daily dungeon is in location
        /// </summary>
        /// <returns>true if yes, otherwise returns false.</returns>
        /// <param name="locationId">Location identifier.</param>
        bool DailyInLocation(string locationId)
        {
            if (_dailyDungeonModel == null)
            {
                return false;
            }
            for (int i = 0; i < _dailyDungeonModel.Missions.Count; ++i)
            {
                if (_dailyDungeonModel.Missions[i].MapLocationId == locationId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Travels to location.
        /// </summary>
        /// <param name="locationId">Location identifier.</param>
        void TravelToLocation(string locationId, bool soloAvailable, bool caseAvailable, bool dailyAvailable)
        {
            // Order matters. The player's last location is written, a location command runs only
            // when the target differs from the current one, discovery is updated, and the map
            // closes before the scene transition starts.
            AudioEventManager.Instance.PlayEvent(_audioEventNameTravel, null);
            // update character location
            GameManager.Instance.PlayerInfoController.UpdatePlayerInfo((info) => { info.LastLocationId = locationId; }, true);
            if (locationId != _locationModel.CurrentLocationId)
            {
                GameManager.Instance.Pipeline.ExecuteCommand(new SetLocationCommand(_locationModel, locationId, new Dictionary<int, LocationModel.PlayerInfo>()));
            }

            GameManager.Instance.PlayerInfoController.UpdatePlayerDiscovery(GameManager.Instance.PegasusModel);
            // OnCloseButtonClicked reopens the street HUD and enables the main camera; the next
            // lines close and disable them again, because the transition follows right away.
            OnCloseButtonClicked();

            PopupManager.Instance.Close<StreetHUD>();
            MainCamera.Instance.Disable();
            FpsStatistics.Instance.StopRecording();
            GameManager.Instance.TransitionManager.TravelToLocation(locationId);
        }

        /// <summary>
        /// Determines if coordinates overlap another map item or location
        /// </summary>
        /// <returns>true if the position overlaps, otherwise returns false.</returns>
        /// <param name="pos">Position.</param>
        /// <param name="locations">Locations.</param>
        bool IsCoordinatesFree(float safeMargin, Vector3 pos, MapLocationsList locations = null)
        {
            // A true result means pos overlaps. Without a list, the location content is loaded
            // here; GetCoordinatesForLocation loads it once and passes it in for every candidate.
            if (locations == null)
            {
                locations = GameManager.Instance.Pipeline.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList");
            }
            bool overlaps = false;
            for (int i = 0; i < _mapItems.Count; ++i)
            {
                // Two markers overlap when their centres are closer than the sum of both margins.
                // Example: a candidate with margin 1.25 at (1, 0, 1) against a marker with margin
                // 1.25 at (3, 0, 2) is 2.24 away, which is under 2.5, so they overlap.
                overlaps = (pos - _mapItems[i].RootObject.transform.localPosition).magnitude < _mapItems[i].SafeMargin + safeMargin;
                if (overlaps)
                {
                    break;
                }
            }
            // Locations from content are checked too, each with the fixed 2.5 location margin;
            // this loop is skipped once an overlap has been found above.
            for (int i = 0; !overlaps && i < locations.Count; ++i)
            {
                overlaps = (pos - new Vector3(locations[i].PosX, 0, locations[i].PosY)).magnitude < _safeMarginForLocation + safeMargin;
                if (overlaps)
                {
                    break;
                }
            }
            return overlaps;
        }

        /// <summary>
        /// Coroutine that gets free coordinates for a new map item
        /// </summary>
        /// <description>
        /// Generates random position, then checks if is is overlaps some other item
        /// </description>
        /// <returns>The coordinates for location.</returns>
        IEnumerator GetCoordinatesForLocation(float safeMargin, Action<Vector2> callback)
        {
            MapLocationsList locations = GameManager.Instance.Pipeline.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList");

            bool overlaps = false;
            // treshold coordinates
            float minX = -11f;
            float maxX = 12f;
            float minY = -7f;
            float maxY = 7f;
            Vector3 pos;
            // Candidates are drawn with X between -11 and 12 and Y between -7 and 7, one per
            // frame, until one has no overlap; the loop ends only through the callback branch.
            while (true)
            {
                pos = new Vector3(UnityEngine.Random.Range(minX, maxX), 0, UnityEngine.Random.Range(minY, maxY));
                overlaps = IsCoordinatesFree(safeMargin, pos, locations);
                if (!overlaps)
                {
                    // The result is handed back as a Vector2 that holds the X and Z of the local
                    // position.
                    callback(new Vector2(pos.x, pos.z));
                    break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Determines if all models loaded or not
        /// </summary>
        /// <returns><c>true</c>, if models loaded, <c>false</c> otherwise.</returns>
        bool AllModelsLoaded()
        {
            // Only these six references are required; daily dungeons, evidence and social missions
            // may still be null when this returns true.
            return _timedMissionModel != null && _characterInventory != null
            && _locationModel != null && _caseContainerModel != null
            && _soloClueModel != null && _charInventory != null;
        }

        /// <summary>
        /// Called when character inventory model is loaded
        /// </summary>
        /// <param name="model">Model.</param>
        void CharacterInventoryModelLoaded(CharacterInventoryModel model)
        {
            _charInventory = model;
        }

        /// <summary>
        /// Called when location model is loaded
        /// </summary>
        /// <param name="model">Model.</param>
        void LocationModelLoaded(LocationModel model)
        {
            _locationModel = model;
            // Location markers are spawned only from here, so the camera focus and the player
            // marker below can be applied to them at once.
            SpawnLocations();
            for (int i = 0; i < _mapLocations.Count; ++i)
            {
                if (_mapLocations[i].Id == model.CurrentLocationId)
                {
                    // The camera pans to the player's location only when _focusOnLocation is
                    // false.
                    if (!_focusOnLocation)
                    {
                        _mapCamera.FocusToPosition(_mapLocations[i].RootObject.transform.localPosition, null);
                    }
                    _mapLocations[i].SetAsPlayerLocation();
                    break;
                }
            }
        }

        /// <summary>
        /// Social missions models is loaded (this is used only for Underfire)
        /// </summary>
        /// <param name="model">Model.</param>
        void SocialMissionsModelLoaded(SocialMissionsModel model)
        {
            _socialMissionsModel = model;
            // search underfire missions
            GameManager.Instance.SocialMissionsController.SearchUnderfireMissions();
        }

        /// <summary>
        /// Called when time missions model is loaded
        /// </summary>
        /// <param name="model">Model.</param>
        void TimedMissionLoaded(TimedMissionModel model)
        {
            _timedMissionModel = model;
        }

        /// <summary>
        /// Called when character inventory model is loaded
        /// </summary>
        /// <param name="model">Model.</param>
        void CharacterInventoryLoaded(CharacterInventoryModel model)
        {
            _characterInventory = model;
        }

        /// <summary>
        /// Called when daily dungeons models is loaded
        /// </summary>
        /// <param name="model">Model.</param>
        void DailyDungeonsLoaded(DailyDungeonModel model)
        {
            _dailyDungeonModel = model;
            // The daily dungeon check runs as soon as the model is stored.
            GameManager.Instance.Pipeline.ExecuteCommand(new CheckDailyDungeonsCommand(_dailyDungeonModel, GameManager.Instance.PegasusModel.Player));
        }

        /// <summary>
        /// Called when case container model is loaded
        /// </summary>
        /// <param name="model">Model.</param>
        void CaseContainerModelLoaded(CaseContainerModel model)
        {
            _caseContainerModel = model;
            // The case target marker depends only on this model, so it is spawned on load.
            SpawnCaseTarget();
        }

        /// <summary>
        /// Called when evidence model is loaded
        /// </summary>
        /// <param name="model">Model.</param>
        void EvidenceModelLoaded(EvidenceModel model)
        {
            _evidenceModel = model;
            // The evidence placement check receives _caseContainerModel as it is stored at this
            // moment.
            GameManager.Instance.Pipeline.ExecuteCommand(new CheckEvidencePlacementsCommand(_evidenceModel, GameManager.Instance.PegasusModel.Cashier, _caseContainerModel));
        }

        /// <summary>
        /// Called when solce clue model is loaded
        /// </summary>
        /// <param name="model">Model.</param>
        void SoloClueModelLoaded(SoloClueModel model)
        {
            _soloClueModel = model;
        }

        /// <summary>
        /// Spawns the map
        /// </summary>
        public void SpawnMap()
        {
            ClearMap();
        }

        /// <summary>
        /// Spawns the locations
        /// </summary>
        void SpawnLocations()
        {
            MapLocationsList mapLocations = GameManager.Instance.Pipeline.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList");
            for (int i = 0; i < mapLocations.Count; ++i)
            {
                // Only entries of type Location or DailyDungeon get a marker; other types in the
                // list are skipped.
                if (mapLocations[i].LocationType == MapLocationType.Location || mapLocations[i].LocationType == MapLocationType.DailyDungeon)
                {
                    GameObject locationGameObject = Instantiate(_mapLocationPrefab);
                    var rotator = locationGameObject.GetComponentInChildren<RotateToFaceCamera>();
                    if (rotator != null)
                    {
                        rotator.cameraToFace = _camera3d;
                    }

                    var canvas = locationGameObject.GetComponentInChildren<Canvas>();
                    if (canvas != null)
                    {
                        canvas.worldCamera = _camera3d;
                    }

                    MapLocation location = locationGameObject.GetComponentInChildren<MapLocation>();
                    location.RootObject = locationGameObject;
                    location.SafeMargin = _safeMarginForLocation;
                    _mapItems.Add(location);
                    _mapLocations.Add(location);

                    if (mapLocations[i].LocationType == MapLocationType.Location)
                    {
                        // A location locked at start opens once its unlock case file has progress
                        // with difficulty above zero, or at least UnlockCaseMissionCount completed
                        // missions. Example: with a count of 3, two completed missions keep it
                        // locked and three unlock it.
                        var locationIsLocked = mapLocations[i].LockedAtStart;
                        if (locationIsLocked)
                        {
                            var caseFileProgress = _caseContainerModel.GetCurrentCaseById(GameManager.Instance.Pipeline.ContentManager, mapLocations[i].UnlockCaseFile);
                            if (caseFileProgress != null)
                            {
                                if (caseFileProgress.Difficulty > 0 || caseFileProgress.CompletedMissions.Count >= mapLocations[i].UnlockCaseMissionCount)
                                {
                                    locationIsLocked = false;
                                }
                            }
                        }

                        // The player-location flag stays false while the location model is not
                        // set.
                        location.Init(mapLocations[i], () =>
                        {
                            MapItemSelected(location);
                        }, _locationModel != null ? _locationModel.CurrentLocationId == location.Id : false, locationIsLocked, MapLocationType.Location);
                    }
                    else
                    {
                        // Daily dungeon markers are locked until the first daily dungeon feature
                        // is unlocked at the player's level.
                        var dailyDungeonsUnlocked = PlayerLevelFeatures.HasUnlockedFeature(GameManager.Instance.Pipeline.ContentManager, LevelupFeature.DailyDungeon1, GameManager.Instance.PegasusModel.Player.Level);
                        location.Init(mapLocations[i], () =>
                        {
                            MapItemSelected(location);
                        }, _locationModel != null ? _locationModel.CurrentLocationId == location.Id : false, !dailyDungeonsUnlocked, MapLocationType.DailyDungeon);
                    }

                    locationGameObject.transform.SetParent(_mapLocationsHolder, true);
                    locationGameObject.transform.localPosition = Vector3.zero;
                    locationGameObject.transform.localScale = Vector3.one * 1;

                    // Content positions are already in map units, unlike the hundredth values
                    // stored for missions and the case target.
                    locationGameObject.transform.localPosition = new Vector3(mapLocations[i].PosX, 0, mapLocations[i].PosY);
                }
            }
        }

        /// <summary>
        /// Updates location (solo missions and daily dungeons)
        /// </summary>
        void UpdateLocations()
        {
            for (int i = 0; i < _mapLocations.Count; ++i)
            {
                // Each location's clue and notification markers are cleared first, then rebuilt
                // from whichever daily dungeon and solo clue models have loaded, matched by map
                // location id.
                _mapLocations[i].ClearSoloClueMission();
                _mapLocations[i].ClearNotification();
                if (_dailyDungeonModel != null)
                {
                    for (int j = 0; j < _dailyDungeonModel.Missions.Count; ++j)
                    {
                        if (_dailyDungeonModel.Missions[j].MapLocationId == _mapLocations[i].Id)
                        {
                            _mapLocations[i].AddDailyDungeon(_dailyDungeonModel.Missions[j]);
                        }
                    }
                }
                if (_soloClueModel != null)
                {
                    for (int j = 0; j < _soloClueModel.MissionSets.Count; ++j)
                    {
                        if (_soloClueModel.MissionSets[j].MapLocationId == _mapLocations[i].Id)
                        {
                            _mapLocations[i].AddClue(_soloClueModel.MissionSets[j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the map.
        /// </summary>
        void ClearMap()
        {
            ClearMapLocation();
            ClearMapCaseTarget();
        }

        /// <summary>
        /// Clears the map locations.
        /// </summary>
        void ClearMapLocation()
        {
            // Runs backwards so that removals do not skip entries; only location items leave
            // _mapItems.
            for (int i = _mapItems.Count - 1; i >= 0; --i)
            {
                if (_mapItems[i] is MapLocation)
                {
                    _mapItems.RemoveAt(i);
                }
            }

            for (int i = 0; i < _mapLocations.Count; ++i)
            {
                Destroy(_mapLocations[i].RootObject);
            }
            _mapLocations.Clear();
        }

        /// <summary>
        /// Spawns the target of current case
        /// </summary>
        void SpawnCaseTarget()
        {
            // A case target is spawned only for an open case whose intel has reached the next
            // requirement. Example: intel 40 against a requirement of 50 spawns nothing.
            var caseProgress = _caseContainerModel.GetCurrentCase(GameManager.Instance.Pipeline.ContentManager);
            if (caseProgress == null)
            {
                return;
            }
            var requiredIntel = caseProgress.GetNextIntelRequirement(GameManager.Instance.Pipeline.ContentManager);
            if (!caseProgress.CaseClosed && caseProgress.Intel >= requiredIntel)
            {
                StartCoroutine(CoSpawnCaseTarget());
            }
        }

        IEnumerator CoSpawnCaseTarget()
        {
            GameObject locationGameObject = Instantiate(_caseTargetPrefab);
            var rotator = locationGameObject.GetComponentInChildren<RotateToFaceCamera>();
            if (rotator != null)
            {
                rotator.cameraToFace = _camera3d;
            }

            var canvas = locationGameObject.GetComponentInChildren<Canvas>();
            if (canvas != null)
            {
                canvas.worldCamera = _camera3d;
            }

            MapCaseTarget mapCaseTarget = locationGameObject.GetComponentInChildren<MapCaseTarget>();
            locationGameObject.SetActive(false);
            mapCaseTarget.RootObject = locationGameObject;
            // The case target uses the same clearance as timed missions.
            mapCaseTarget.SafeMargin = _safeMarginForTimedMission;
            _mapCaseTargets.Add(mapCaseTarget);
            _mapItems.Add(mapCaseTarget);

            locationGameObject.transform.SetParent(_mapLocationsHolder, true);
            locationGameObject.transform.localPosition = Vector3.zero;
            locationGameObject.transform.localScale = Vector3.one;

            // Waits a frame with the marker inactive at the origin, then reads the current case
            // again before placing it.
            yield return null;

            CaseProgressionModel caseProgression = _caseContainerModel.GetCurrentCase(GameManager.Instance.Pipeline.ContentManager);

            // we need to generate random pos
            if (caseProgression.MapTargetCoordinateX == 0 && caseProgression.MapTargetCoordinateY == 0)
            {
                // As with timed missions, (0, 0) means no stored position: a clear spot is found,
                // saved in truncated hundredths, and used directly.
                yield return GetCoordinatesForLocation(mapCaseTarget.SafeMargin, (value) =>
                {
                    _caseTargetSpawnPosition = value;
                });
                GameManager.Instance.Pipeline.ExecuteCommand(new SetCaseTargetPositionCommand(
                    _caseContainerModel,
                    (int)(_caseTargetSpawnPosition.x * 100),
                    (int)(_caseTargetSpawnPosition.y * 100)
                ));
            }
            else
            {
                // Stored hundredths are converted to map units.
                _caseTargetSpawnPosition = new Vector2(caseProgression.MapTargetCoordinateX / 100f, caseProgression.MapTargetCoordinateY / 100f);
            }

            locationGameObject.transform.localPosition = new Vector3(_caseTargetSpawnPosition.x, 0, _caseTargetSpawnPosition.y);
            locationGameObject.SetActive(true);

            mapCaseTarget.Init(caseProgression, () =>
            {
                MapItemSelected(mapCaseTarget);
            });

            yield return null;
        }

        /// <summary>
        /// Clears the map case target.
        /// </summary>
        void ClearMapCaseTarget()
        {
            for (int i = _mapItems.Count - 1; i >= 0; --i)
            {
                if (_mapItems[i] is MapCaseTarget)
                {
                    _mapItems.RemoveAt(i);
                }
            }

            for (int i = 0; i < _mapCaseTargets.Count; ++i)
            {
                Destroy(_mapCaseTargets[i].RootObject);
            }
            _mapCaseTargets.Clear();
        }

        /// <summary>
        /// Called when close button is clicked
        /// Just closes the popup
        /// </summary>
        public void OnCloseButtonClicked()
        {
            // unlink from sub events
            GameManager.Instance.SocialMissionsController.OnUnderfireSearchCompleted -= UpdateSocialMissions;

            // Unsubscribing undoes the subscription made in OnOpen. The main camera then comes
            // back, and the street HUD is reopened so that the chat ticker gets the HUD's ticker
            // position.
            MainCamera.Instance.Enable();
            PopupManager.Instance.Open<StreetHUD>(PopupManager.OpenFlags.Additive, (popup) =>
                            {
                                GameManager.Instance.SetChatTicker(popup.ChatTickerPosition);
                            });
            // Closes this map and any open info popup, then updates the HUD's widgets with the
            // MapClose context.
            PopupManager.Instance.Close<MapPopup>();
            PopupManager.Instance.Close<MapInfoPopup>();
            ToggleStreetHUD("MapClose", false);
        }

        public void Update()
        {
            // Nothing below runs until the six required models are set.
            if (!AllModelsLoaded())
            {
                return;
            }
            // A single expired solo mission set is enough to refresh every location once in this
            // frame.
            for (int i = 0; i < _soloClueModel.MissionSets.Count; ++i)
            {
                if (_soloClueModel.MissionSets[i].GetTimeRemaining(GameManager.Instance.Pipeline.Time) <= 0)
                {
                    UpdateLocations();
                    break;
                }
            }
            // When new solo missions may spawn, the check command runs and the location icons are
            // refreshed in the same frame.
            if (_soloClueModel.CanSpawnNewMissions(GameManager.Instance.Pipeline.Time, GameManager.Instance.PegasusModel.Cashier))
            {
                GameManager.Instance.Pipeline.ExecuteCommand(new CheckSoloCluesCommand(_soloClueModel, GameManager.Instance.PegasusModel.Cashier, GameManager.Instance.PegasusModel.Player, _caseContainerModel, _locationModel.CurrentLocationId));
                UpdateLocations();
            }
            // Timed mission rebuilds start here only after initialization and never while another
            // is running.
            if (_initialized && _timedMissionModel.CanSpawnNewMissions(GameManager.Instance.Pipeline.Time) && !_updatingTimedMissions)
            {
                UpdateTimedMissions();
            }
            if (_mapCamera != null)
            {
                for (int i = 0; i < _mapLocations.Count; ++i)
                {
                    // Every frame, scales each location's component transform, not RootObject, by
                    // the camera's icon scale; timed, underfire and case markers are not scaled
                    // here.
                    _mapLocations[i].transform.localScale = Vector3.one * _mapCamera.GetIconScale();
                }
            }
        }

        /// <summary>
        /// Starts the observing shared mission.
        /// </summary>
        public void StartObservingSharedMission()
        {
            // Clears the last model so that coShowEscalation waits for a new one, then listens for
            // shared models.
            _latestUnderfireMission = null;
            GameManager.Instance.Pipeline.OnSharedModel += OnSharedModel;
        }

        /// <summary>
        /// Raises the shared model event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="model">Model.</param>
        public void OnSharedModel(Guid id, Brivatec.Sdk.SharedModel model)
        {
            // Only the first underfire shared model is kept, because the handler unsubscribes on
            // it; other shared model types leave the subscription in place.
            if (model is UnderfireMissionSharedModel)
            {
                _latestUnderfireMission = (UnderfireMissionSharedModel)model;
                GameManager.Instance.Pipeline.OnSharedModel -= OnSharedModel;
            }
        }

        /// <summary>
        /// Shows the escalation.
        /// </summary>
        public void ShowEscalation()
        {
            StartCoroutine(coShowEscalation());
        }

        IEnumerator coShowEscalation()
        {
            // All markers are hidden, and the escalation effect is placed at the last selected
            // position while the new mission is set up.
            HideTargets();
            var escalationItem = Instantiate(_escalationPrefab, _mapLocationsHolder);
            escalationItem.transform.SetParent(_mapLocationsHolder, false);
            escalationItem.transform.position = _lastSelectedPosition;

            // Shows the effect for at least one second, then waits for three things in turn: a
            // shared model from OnSharedModel, the controller knowing its id, and the social
            // missions model listing it. StartObservingSharedMission must have run for the first
            // wait to end.
            yield return new WaitForSeconds(1);

            while (_latestUnderfireMission == null)
            {
                yield return null;
            }

            while (!GameManager.Instance.SocialMissionsController.HasUnderfireMission(_latestUnderfireMission.ModelId))
            {
                yield return null;
            }

            while (!_socialMissionsModel.UnderfireMissions.Contains(_latestUnderfireMission.ModelId))
            {
                yield return null;
            }
            // Once the mission is known, the effect is removed and a full marker rebuild runs,
            // after any rebuild already in progress.
            Destroy(escalationItem);
            while (_updatingTimedMissions)
            {
                yield return null;
            }
            _updatingTimedMissions = true;
            yield return StartCoroutine(CoUpdateTimedMissions());

            // The new marker is matched by reference to the shared model and selected without a
            // camera transition, which opens its underfire popup.
            foreach (var mapItem in _mapItems)
            {
                if (mapItem is MapUnderfireMission && (mapItem as MapUnderfireMission).MissionModel == _latestUnderfireMission)
                {
                    MapItemSelected(mapItem, true);
                    yield break;
                }
            }
            // Reached when no rebuilt marker holds that model, for example when the mission failed
            // the visibility check in CoUpdateTimedMissions.
            Debug.LogWarning("Couldn't find mapitem for mission");
        }
    }
}
