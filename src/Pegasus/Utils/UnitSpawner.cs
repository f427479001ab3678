/*
 * Spawns UnitCount units from random prefabs at random navigation nodes tagged "Spawn" and sends
 * each toward the "Default" tag. Reaching a destination triggers Attack, which plays an attack,
 * waits AttackDelay and sends the unit off again, so units keep cycling between travel and
 * attacks. Units are parented under the spawner, which lets ClearUnits and GetActualUnitCount work
 * through its children.
 */
using System.Collections;
using UnityEngine;
using Pegasus.Core;
using Pegasus.Navigation;
using Random = UnityEngine.Random;
using System;

namespace Pegasus.Utils
{
    public class UnitSpawner : MonoBehaviour
    {
        public GameObject[] Prefabs;
        public int UnitCount = 12;
        public float UnitMinMovementSpeed = 0.2f;
        public float UnitMaxMovementSpeed = 0.4f;
        public float SpawnReuseDelay = 0.0001f;
        public float AttackDelay = 2f;
        public int StartDelayRandomMin = 100;
        public int StartDelayRandomRange = 100;

        private WaitForSeconds _attackMovementDelayWait;
        
        private class Unit
        {
            public GameObject Character;

            public Unit()
            {

            }

            public Unit(GameObject character)
            {
                Character = character;
            }
        }
        
        protected IEnumerator SpawnUnits()
        {
            // Built once per spawn run and shared by every Attack, so a change to AttackDelay
            // applies only from the next StartSpawnUnits.
            _attackMovementDelayWait = new WaitForSeconds(AttackDelay);
            
            if (Prefabs.Length <= 0)
            {
                Debug.LogWarning("No prefabs to spawn.");
                yield break;
            }

            UnitNavigation nav = UnitNavigation.Instance;
            
            for (int spawnCount = 0; spawnCount < UnitCount; ++spawnCount)
            {
                int spawnTag = UnitNavigationTagNames.Instance.TagToMask("Spawn");
                int spawnNode = nav.FindRandomNodeWithTag(spawnTag, -1);
                // When no spawn node is found, this unit is skipped rather than retried, so fewer
                // than UnitCount units may appear.
                if (spawnNode != -1)
                {
                    // The delay runs in milliseconds from StartDelayRandomMin up to
                    // StartDelayRandomMin + StartDelayRandomRange - 1. With 100 and 100 that is
                    // 0.1 to 0.199 seconds.
                    yield return new WaitForSeconds((new System.Random().Next(StartDelayRandomRange) + StartDelayRandomMin) / 1000f);

                    Vector3 position = nav.GetRandomPositionInsideNode(spawnNode);
                    // The int overload of Range excludes the upper bound, so the index stays
                    // within Prefabs.
                    int prefabIndex = UnityEngine.Random.Range(0, Prefabs.Length);

                    GameObject go = Instantiate(Prefabs[prefabIndex], position, Quaternion.identity);
                    CharacterAnimation animation = go.GetComponent<CharacterAnimation>();
                    UnitNavigator navigator = go.AddComponent<UnitNavigator>();
                    navigator.DestinationReached.AddListener((_nav, _node) =>
                    {
                        StartCoroutine(Attack(animation, _nav));
                    });
                    navigator.TravelToTag((int)UnitNavigationTags.NameToNavigationTag("Default").Value);
                    animation.IsMoving = true;

                    go.transform.parent = transform;
                }
                else
                {
                    Debug.LogWarning("Unable to find spawn node.");
                }
            }
        }

        private IEnumerator Attack(CharacterAnimation animation, UnitNavigator _nav)
        {
            // Unity's object check is false once the spawner has been destroyed; the second check
            // also covers a destroyed navigator.
            if (gameObject)
            {
                animation.IsMoving = false;
                animation.PerformAttack(1);
                yield return _attackMovementDelayWait;
            }

            if (gameObject && _nav)
            {
                _nav.TravelToTag((int)UnitNavigationTags.NameToNavigationTag("Default").Value);
                animation.IsMoving = true;
            }
        }

        public void ClearUnits()
        {
            // Iterates backward over the children. Destroy takes effect at the end of the frame,
            // so GetActualUnitCount still counts these children until then.
            for (int i = transform.childCount - 1; i >=0 ; i--)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }

        public void StartSpawnUnits()
        {
            StartCoroutine(SpawnUnits());
        }

        public int GetActualUnitCount()
        {
            // Counts every child of the spawner, not only spawned units.
            return transform.childCount;
        }
    }
}
