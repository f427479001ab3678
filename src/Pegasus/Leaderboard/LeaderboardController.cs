/*
 * Finds a shared leaderboard by name through a discovery query and loads it, or creates it when
 * the query finds none. The resulting model is received through OnSharedModel, which stores it
 * with its id and joins the local player when it has no entries. Loading needs a
 * UnityCommandPipeline in the scene to host the coroutine.
 */
using Brivatec.Sdk;
using System;
using System.Collections;
using QuareTor.Sdk.Core;
using Pegasus.Model;
using UnityEngine;
using QuareTor.Sdk;
using Pegasus.Model.Discovery;

namespace Pegasus.Leaderboard
{
    public class LeaderboardController
    {
        private CommandPipeline _pipeline;
        public SharedLeaderboardModel Leaderboard;

        public LeaderboardController(CommandPipeline pipeline)
        {
            _pipeline = pipeline;
            _pipeline.OnSharedModel += this.OnSharedModel;
        }

        public void LoadSharedLeaderboard(string name) 
        {
            Debug.Log("Loading leaderboard [" + name + "]");
            UnityEngine.Object.FindObjectOfType<UnityCommandPipeline>().StartCoroutine(CoLoadSharedLeaderboard(name));
        }

        private IEnumerator CoLoadSharedLeaderboard(string name) 
        {
            // The counter starts at 1 for the single discovery query; its callback decrements it,
            // and the loop yields each frame until it reaches zero.
            int queriesRunning = 1;
            _pipeline.Discover<LeaderboardDiscovery>(DiscoverySink.Shared, "GetByName", new string[] { name }, (bucketResults) =>
            {
                // No match creates a new leaderboard; otherwise only the first result's id is
                // loaded and any further results are ignored.
                if (bucketResults.Length <= 0)
                {
                    Debug.Log("Creating new leaderboard.");
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CreateSharedLeaderboardCommand(name));
                }
                else
                {
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new LoadSharedLeaderboardCommand(bucketResults[0].LeaderboardId));
                }
                queriesRunning--;
            });
            while (queriesRunning > 0) yield return null;
            // Marks the end of the discovery step; the leaderboard model itself is received
            // separately through OnSharedModel.
            Debug.Log("Leaderboard loaded.");
        }

        private void OnSharedModel(Guid id, SharedModel sharedModel)
        {
            if (sharedModel is SharedLeaderboardModel)
            {
                SharedLeaderboardModel model = sharedModel as SharedLeaderboardModel;
                // A leaderboard with no entries gets the local player joined; one with entries is
                // stored without joining.
                if (model.Entries.Count == 0)
                {
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new JoinLeaderboardCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player, id));
                }
                this.Leaderboard = model;
                // The id supplied with the model is copied onto it so code reading Leaderboard can
                // get it.
                this.Leaderboard.LeaderboardId = id;
            }
        }
    }
}
