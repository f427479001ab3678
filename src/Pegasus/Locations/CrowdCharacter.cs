/*
 * Gives a crowd character's Animator and the transform that props attach to, falling back to the
 * Animator on the same object and to the object's own transform when either is not assigned in the
 * inspector.
 */
namespace Pegasus.Locations
{
    using UnityEngine;

    public class CrowdCharacter : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private Transform _itemPosition;

        public Animator Animator { get { return _animator; } }
        public Transform PropTransform { get
            {
                if(_itemPosition != null)
                {
                    return _itemPosition;
                }

                return gameObject.transform;
            } 
        }

        void Awake()
        {
            if(_animator == null)
            {
                _animator = gameObject.GetComponent<Animator>();
            }
        }

    }
}
