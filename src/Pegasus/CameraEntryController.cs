using UnityEngine;

namespace Pegasus
{
	/// <summary>
	/// Flies the main camera from where it is to this object's position, rotation and field of
	/// view when enabled, then switches itself off. Used to enter a scene area such as the
	/// evidence gathering spot in combat.
	/// </summary>
	public class CameraEntryController : MonoBehaviour
	{
		[SerializeField]
		private float _duration = 1.5f;
		[SerializeField]
		private float _fieldOfView = 45f;
		[SerializeField]
		private AnimationCurve _easing = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		private Vector3 _startPosition;
		private Quaternion _startRotation;
		private float _startFieldOfView;
		private float _timer;

		private void OnEnable()
		{
			MainCamera camera = MainCamera.Instance;
			if (camera == null)
			{
				enabled = false;
				return;
			}

			_startPosition = camera.Position;
			_startRotation = camera.Rotation;
			_startFieldOfView = camera.FieldOfView;
			_timer = 0f;
		}

		private void Update()
		{
			MainCamera camera = MainCamera.Instance;
			if (camera == null)
			{
				enabled = false;
				return;
			}

			_timer += Time.deltaTime;
			float t = _duration > 0f ? Mathf.Clamp01(_timer / _duration) : 1f;
			float eased = _easing.Evaluate(t);

			camera.LookAt(Vector3.Lerp(_startPosition, transform.position, eased),
				Quaternion.Slerp(_startRotation, transform.rotation, eased),
				Mathf.Lerp(_startFieldOfView, _fieldOfView, eased),
				0f,
				camera.LocalPosition);

			if (t >= 1f)
			{
				enabled = false;
			}
		}
	}
}
