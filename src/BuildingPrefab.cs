/*
 * Moves a building in a straight line from a start point at a fixed speed for a set lifetime,
 * optionally scaling its height along a curve, then hands itself to a callback or destroys itself.
 * Init relies on _transform, which Awake caches, and position is recomputed from elapsed time each
 * frame rather than accumulated, so a nonzero starting lifetime places the building partway along
 * its path.
 */
using System;
using UnityEngine;

public class BuildingPrefab : MonoBehaviour
{
    public string Name { get { return _name; } }
    public Transform Transform { get { return _transform; }}

    [SerializeField]
    private string _name;
    [SerializeField]
    private bool _rotate;
    [SerializeField]
    private Transform _buildingRotationTransform;

    //private variables

    private float _speed = 2f;
    private float _lifetime = 10f;
    private float _currentLifetime;

    private Vector3 _startPosition = new Vector3(0,0,0);
    private Action<BuildingPrefab> _callback;
    private Vector3 _direction;
    private AnimationCurve _heightCurve;

    private Transform _transform;

    public void Awake()
    {
        _transform = gameObject.transform;
        // With no separate rotation child assigned, the random yaw in Init turns the root
        // transform itself.
        if(_buildingRotationTransform == null)
        {
            _buildingRotationTransform = _transform;
        }
    }

    public void Init(Vector3 position, Vector3 direction, float speed, float lifetime, Action<BuildingPrefab> endCallback = null, AnimationCurve heightCurve = null, float currentLifetime = 0f)
    {
        _startPosition = position;
        _direction = direction;
        _speed = speed;
        _lifetime = lifetime;
        // Starting lifetime offsets the path; with speed 2 and currentLifetime 3 the building
        // appears 6 units along direction.
        _currentLifetime = currentLifetime;
        _callback = endCallback;
        _heightCurve = heightCurve;
        if(_rotate)
        {
            // Integer Random.Range excludes its maximum, so the yaw is one of 0, 90, 180 or 270
            // degrees.
            _buildingRotationTransform.localEulerAngles = new Vector3(0,90 * UnityEngine.Random.Range(0,4), 0);
        }
        SetCurrentPosition();
    }

    public void Update()
    {
        _currentLifetime += Time.deltaTime;
        if (_currentLifetime >= _lifetime)
        {
            // Once lifetime is reached the building stops moving; a callback takes it over,
            // otherwise the object is destroyed.
            if (_callback != null)
            {
                _callback(this);
            }
            else
            {
                Destroy(gameObject);
            }
            return;
        }

        SetCurrentPosition();
    }

    private void SetCurrentPosition()
    {
        _transform.position = _startPosition + _direction * _speed * _currentLifetime;
        if (_heightCurve != null)
        {
            // Height is sampled by normalized progress: lifetime 10 and elapsed 2.5 evaluate the
            // curve at 0.25, while X and Z scale are forced to 1.
            _transform.localScale = new Vector3(1, _heightCurve.Evaluate(_currentLifetime / _lifetime), 1);
        }
    }
}
