/*
 * Tracks shared underfire mission models that arrive through the command pipeline and keeps the
 * ones worth showing in a dictionary keyed by model id. OnSharedModel receives each loaded model
 * and has the player's SocialMissionsModel watch it. It then prunes the model if it has expired
 * and the player has not joined, and stores it otherwise. CoSearchUnderfireMissions discovers
 * missions in a shared bucket, picks one and requests it with LoadSharedLeaderboardCommand;
 * LoadCurrentUnderfireMissions does the same for watched ids. OnUnderfireSearchCompleted is raised
 * after each handled model, each executed shared command and each finished search, so listeners
 * re-read state through HasUnderfireMission and GetUnderfireMission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Brivatec.Sdk;
using QuareTor.Sdk;
using QuareTor.Sdk.Core;
using Pegasus.Model;
using Pegasus.Model.Discovery;
using Pegasus.Model.Missions;
using Pegasus.UX.Popup;

namespace Pegasus.Social
{
    public class SocialMissionsController
    {
        private CommandPipeline _pipeline;
        /// <summary>
        /// Filled only in OnSharedModel, so an id is present only once its model has arrived and
        /// was not pruned.
        /// </summary>
        private Dictionary<Guid, UnderfireMissionSharedModel> _underfireMissions;

        /// <summary>
        /// Starts as an empty delegate so it can be raised with no listeners; the null checks still
        /// guard against it being set to null.
        /// </summary>
        public Action OnUnderfireSearchCompleted = () => { };

        public SocialMissionsController(CommandPipeline pipeline)
        {
            _underfireMissions = new Dictionary<Guid, UnderfireMissionSharedModel>();

            _pipeline = pipeline;
            _pipeline.OnSharedModel += OnSharedModel;
        }

        private void OnSharedModel(Guid id, SharedModel sharedModel)
        {
            if (sharedModel is UnderfireMissionSharedModel)
            {
                Debug.Log("Underfire mission model loaded");

                UnderfireMissionSharedModel mission = sharedModel as UnderfireMissionSharedModel;
                // Ties later shared commands on this mission to OnSharedCommandExecuted, which
                // only raises OnUnderfireSearchCompleted.
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.RegisterOnSharedCommandExecuted(sharedModel, OnSharedCommandExecuted);

                // Set before the callback below runs, because that callback passes mission.ModelId
                // to the prune command.
                mission.ModelId = id;
                // The rest waits until the player's SocialMissionsModel is loaded, since both
                // commands below act on it.
                SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.SocialMissonsModelDynamic, delegate (SocialMissionsModel model)
                {
                    if (!model.UnderfireMissions.Contains(id))
                    {
                        SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new StartWatchingUnderfireMissionCommand(model, id));
                    }

                    // A mission with no time left is pruned unless the player has joined it; a
                    // joined player keeps it even after it expires.
                    if (mission.TimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time) <= 0
                        && !mission.IsJoined(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.PublicId))
                    {
                        SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new PruneUnderfireMissionsCommand(model, mission.ModelId));
                    }
                    else
                    {
                        // The same id may arrive twice, so the latest model replaces any held one.
                        _underfireMissions[id] = mission;
                    }

                    Debug.Log(string.Format("Owner={0} Players={1}/{2} TimeLeft={3}", mission.OwnerId, mission.Participants.Count, mission.MaxParticipants, (mission.Duration - (SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time - mission.StartTime))));

                    if (OnUnderfireSearchCompleted != null)
                    {
                        OnUnderfireSearchCompleted();
                    }
                });
            }
        }

        public void OnSharedCommandExecuted(Guid senderId, ISharedCommand sharedCommand)
        {
            if (OnUnderfireSearchCompleted != null)
            {
                OnUnderfireSearchCompleted();
            }
        }

        public void LoadCurrentUnderfireMissions(SocialMissionsModel model)
        {
            foreach (var currentMission in model.UnderfireMissions)
            {
                Debug.Log("Load " + currentMission);
                // Ids already held are skipped; this method adds nothing to _underfireMissions
                // itself, which is filled only in OnSharedModel.
                if (!_underfireMissions.ContainsKey(currentMission))
                {
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new LoadSharedLeaderboardCommand(currentMission));
                }
            }
        }

        public bool HasUnderfireMission(Guid missionId)
        {
            return _underfireMissions.ContainsKey(missionId);
        }

        public UnderfireMissionSharedModel GetUnderfireMission(Guid missionId)
        {
            if (_underfireMissions.ContainsKey(missionId))
            {
                return _underfireMissions[missionId];
            }

            return null;
        }

        public void SearchUnderfireMissions()
        {
            // This class is not a MonoBehaviour, so the coroutine is hosted on a
            // UnityCommandPipeline found in the scene.
            UnityEngine.Object.FindObjectOfType<UnityCommandPipeline>().StartCoroutine(CoSearchUnderfireMissions());
        }

        private IEnumerator CoSearchUnderfireMissions()
        {
            // Counts outstanding discovery callbacks; the loop below yields one frame at a time
            // until the callback has brought it to zero.
            int queriesRunning = 1;

            Guid newest = Guid.Empty;
            // Starting at -1 lets any mission with zero or more time left win, while one already
            // past its end never does.
            long timeRemaining = -1;

            // discover all underfire missions
            _pipeline.Discover(DiscoverySink.Shared, "GetAll", new string[] { "String_Ged_Bucket" }, delegate (UnderfireMissionDiscovery[] bucketResults)
            {
                if (bucketResults.Length <= 0)
                {
                    Debug.Log("No Underfire mission available.");
                }
                else
                {
                    for (int i = 0; i < bucketResults.Length; i++)
                    {
                        UnderfireMissionDiscovery discovery = bucketResults[i];
                        // Time left is Duration minus the time elapsed since StartTime; for
                        // example, Duration 3600, StartTime 1000 and pipeline time 2000 give 2600.
                        long missionTimeRemaining = discovery.Duration - (SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time - discovery.StartTime);

                        // can't sort the list unfortunately, find the matching most recent mission
                        if (missionTimeRemaining > timeRemaining && discovery.SupportCalled && discovery.Participants < discovery.ParticipantsMax && discovery.Watchers < discovery.WatchersMax)
                        {
                            // Keeps the candidate with the most time left among missions that
                            // called for support and still have free participant and watcher
                            // slots; because the test is strict, the first of equal candidates
                            // wins.
                            timeRemaining = missionTimeRemaining;
                            newest = discovery.ModelId;
                        }

                        Debug.Log(string.Format("Underfire mission: {0} Slots: {1}/{2} Timeleft: {3} ModelId: {4}", discovery.CreatorPlayerId, discovery.Participants, discovery.ParticipantsMax, missionTimeRemaining, discovery.ModelId));
                    }
                }

                queriesRunning--;
            });

            while (queriesRunning > 0)
                yield return null;

            // Nothing is requested when no mission qualified or the chosen one is already held,
            // but OnUnderfireSearchCompleted is still raised.
            if (newest != Guid.Empty && !_underfireMissions.ContainsKey(newest))
            {
                // load newest mission
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new LoadSharedLeaderboardCommand(newest));
            }

            Debug.Log("Underfire missions loaded.");
            if (OnUnderfireSearchCompleted != null)
            {
                OnUnderfireSearchCompleted();
            }
        }
    }
}
