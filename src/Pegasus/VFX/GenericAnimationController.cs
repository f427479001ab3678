/*
 * When an Animator is present, gives it a random playback speed and advances it by an offset drawn
 * from a range.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Pegasus.VFX
{
    public class GenericAnimationController : MonoBehaviour
    {
        private Animator _anim;
        [SerializeField] private float _minSpeed = 0.2f;
        [SerializeField] private float _maxSpeed = 1.2f;
        [SerializeField] private float _minOffset = 0.6f;
        [SerializeField] private float _maxOffset = 0.6f;
        
        private void Start()
        {
            _anim = gameObject.GetComponent<Animator>();
            if (_anim != null)
            {
                // Maps Random.value from 0 to 1 into the range: with the defaults 0.2 and 1.2, a
                // value of 0.5 gives speed 0.7.
                _anim.speed = (_maxSpeed - _minSpeed) * Random.value + _minSpeed;
                // Both offset defaults are 0.6, so the advance is always 0.6 unless the range is
                // widened.
                _anim.Update((_maxOffset - _minOffset) * Random.value + _minOffset);
            }
        }
    }
}
