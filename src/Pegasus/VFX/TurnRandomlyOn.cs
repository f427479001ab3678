/*
 * Decides once at start, at random, whether a target object is active.
 */
using UnityEngine;

namespace Pegasus.VFX
{
    public class TurnRandomlyOn : MonoBehaviour
    {
        [SerializeField]
        private GameObject _gameObject = default;

        [SerializeField]
        private float _chanceToTurnOn = 0.5f;

        private void Start()
        {
            // Random.value spans 0 to 1 inclusive, so a chance of 1 always activates the object.
            if (Random.value <= _chanceToTurnOn)
            {
                _gameObject.SetActive (true);
            }
            else
            {
                _gameObject.SetActive(false);
            }
        }
    }

}
