/*
 * Keeps spawning pooled buildings at main and secondary spawn points, each prefab chosen by
 * weighted random from the current building set. Awake fills defaults, builds the weight lists and
 * prespawns waves at staggered offsets so the path starts already filled; Update then spawns a
 * wave every 1/_spawnRate seconds. Each building moves itself and at the end of its lifetime calls
 * ReturnToPool, which deactivates it and files it by Name for GetFromPool to reuse. The weight
 * lists mirror the set's order, so ChangeBuildingSet rebuilds them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.Locations
{
    public class BuildingSpawner : MonoBehaviour
    {
        [SerializeField]
        private float _spawnRate = 2f;
        [SerializeField]
        private float _speed = 10f;
        [SerializeField]
        private float _lifetime = 10f;

        [SerializeField]
        private List<Transform> _mainSpawnPoints = new List<Transform>();
        [SerializeField]
        private List<Transform> _secondarySpawnPoints = new List<Transform>();

        [SerializeField]
        private TransitionBuildingData _buildingSet;

        [SerializeField]
        private Transform _poolTransform;

        [SerializeField]
        private AnimationCurve _heightCurve = AnimationCurve.Linear(0,0,1,1);
        [SerializeField]
        private float _heightRandomization;

        private float _spawnTime;
        private float _timer;

        /// <summary>
        /// Pools are keyed by prefab Name, so instances sharing a Name share one list.
        /// </summary>
        private Dictionary<string, List<BuildingPrefab>> _buildingPools = new Dictionary<string, List<BuildingPrefab>>();

        private List<int> _mainOdds;
        private List<int> _secondaryOdds;


        public void Awake()
        {
            // Without configured spawn points, the spawner's own transform is the single main
            // spawn point.
            if (_mainSpawnPoints.Count == 0)
            {
                _mainSpawnPoints.Add(gameObject.transform);
            }

            if (_poolTransform == null)
            {
                _poolTransform = gameObject.transform;
            }

            SetOdds();

            Prespawn();
        }

        public void Prespawn()
        {
            // With spawn rate 2 and lifetime 10, offsets run 0, 0.5 up to 9.5, giving 20 waves,
            // each placed as if it had already travelled for its offset.
            for(var offset = 0f; offset < _lifetime; offset += 1 / _spawnRate)
            {
                SpawnBuildings(offset);
            }
        }

        public void Update()
        {
            // Recomputed when it differs, so a changed _spawnRate takes effect on the next frame.
            if (_spawnTime != 1 / _spawnRate)
            {
                _spawnTime = 1 / _spawnRate;
            }

            _timer += Time.deltaTime;
            if (_timer >= _spawnTime)
            {
                SpawnBuildings();
                // Resetting to 0 instead of subtracting _spawnTime drops whatever part of a frame
                // overshot the interval.
                _timer = 0;
            }
        }

        private void SetOdds()
        {
            if (_mainOdds == null)
            {
                _mainOdds = new List<int>();
            }
            else
            {
                _mainOdds.Clear();
            }
            // Weight i belongs to entry i, so the index GetRandomFromOdds returns selects from the
            // same list.
            for (int i = 0; i < _buildingSet.Buildings.Count; i++)
            {
                _mainOdds.Add(_buildingSet.Buildings[i].Weight);
            }

            if (_secondaryOdds == null)
            {
                _secondaryOdds = new List<int>();
            }
            else
            {
                _secondaryOdds.Clear();
            }
            for (int i = 0; i < _buildingSet.BackgroundBuildings.Count; i++)
            {
                _secondaryOdds.Add(_buildingSet.BackgroundBuildings[i].Weight);
            }
        }

        public void ChangeBuildingSet(TransitionBuildingData buildingSet)
        {
            _buildingSet = buildingSet;
            SetOdds();
        }

        private BuildingPrefab GetFromPool(BuildingPrefab building)
        {
            // Reuses and reactivates the first pooled instance with that Name; otherwise a new
            // copy of the prefab is instantiated.
            if (_buildingPools.ContainsKey(building.Name) && _buildingPools[building.Name].Count > 0)
            {
                BuildingPrefab prefab = _buildingPools[building.Name][0];
                prefab.gameObject.SetActive(true);
                _buildingPools[building.Name].RemoveAt(0);
                return prefab;
            }

            return Instantiate(building);
        }

        private void ReturnToPool(BuildingPrefab building)
        {
            building.gameObject.SetActive(false);
            // Parking under the pool transform detaches the building from its spawn point while
            // inactive.
            building.gameObject.transform.SetParent(_poolTransform);
            if (!_buildingPools.ContainsKey(building.Name))
            {
                _buildingPools.Add(building.Name, new List<BuildingPrefab>());
            }
            _buildingPools[building.Name].Add(building);
        }

        public void SpawnBuildings(float offset = 0f)
        {
            for (int i = 0; i < _mainSpawnPoints.Count; i++)
            {
                // The picked set entry carries the prefab to spawn in its Value.
                var spawnRate = _buildingSet.Buildings[GetRandomFromOdds(_mainOdds)];
                var building = GetFromPool(spawnRate.Value);
                if (building != null)
                {
                    PlaceBuilding(building, _mainSpawnPoints[i], offset);
                }
            }

            for (int i = 0; i < _secondarySpawnPoints.Count; i++)
            {
                var spawnRate = _buildingSet.BackgroundBuildings[GetRandomFromOdds(_secondaryOdds)];
                var building = GetFromPool(spawnRate.Value);
                if (building != null)
                {
                    PlaceBuilding(building, _secondarySpawnPoints[i], offset);
                }
            }
        }

        public void PlaceBuilding(BuildingPrefab building, Transform spawnpoint, float offset)
        {
            var position = spawnpoint.position;
            // Vertical jitter is applied only for a nonzero setting and spans plus or minus that
            // amount.
            if (!Mathf.Approximately(_heightRandomization, 0))
            {
                position.y += UnityEngine.Random.Range(_heightRandomization * -1, _heightRandomization);
            }
            // ReturnToPool as the end callback makes these buildings go back to the pool instead
            // of being destroyed; offset becomes their starting lifetime.
            building.Init(position, spawnpoint.forward, _speed, _lifetime, ReturnToPool, _heightCurve, offset);
            // Parenting happens after Init has set the world position, and the default SetParent
            // keeps that position.
            building.Transform.SetParent(spawnpoint);
        }

        /// <summary>
        /// Picks an index with chance proportional to its weight: weights 1 and 3 total 4, and a
        /// draw of 2.0 passes 1 then reaches 4, returning index 1. A null, empty or single-entry
        /// list returns 0.
        /// </summary>
        private int GetRandomFromOdds(List<int> odds = null)
        {
            if (odds != null && odds.Count > 1)
            {
                var totalChance = 0;
                for (int i = 0; i < odds.Count; i++)
                {
                    totalChance += odds[i];
                }

                var randomValue = UnityEngine.Random.value * totalChance;
                var currentValue = 0;

                for (int i = 0; i < odds.Count; i++)
                {
                    currentValue += odds[i];
                    if (currentValue >= randomValue)
                    {
                        return i;
                    }
                }
            }

            return 0;
        }
    }
}
