using System.Collections.Generic;
using Pegasus.Navigation;
using UnityEngine;
using UnityEngine.Events;

namespace Pegasus
{
	/// <summary>
	/// Scrolls the camera along a CameraSpline by horizontal drags and keeps moving after a quick
	/// swipe; only one instance is kept.
	/// </summary>
	[RequireComponent(typeof(CameraSpline))]
	public class CameraController : MonoBehaviour
	{
		#region Public fields

		public int DragVelocitySampleCount = 8;
		public float DragSwipeThreshold = 5f;
		public float DragSlowdownDuration = 0.5f;
		public AnimationCurve DragSlowdownCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
		public float DragScaleFactor = 9f;

		#endregion

		#region Private variables

		private CameraSpline _spline;

		private bool _dragging = false;
		private float _dragPrevDistance = 0f;

		private Vector2 _dragPrevPosition = Vector2.zero;

		private float _dragScrollVelocity = 0f;
		private float _dragEndTimer = 0f;

		private float _totalDistance = 0f;

		private float _dragSampleDistance = 0f;
		private int _dragVelocitySampleIndex = 0;
		private List<float> _dragVelocitySamples = new List<float>();
		private float _dragVelocity = 0f;
		private float _dragSampleLastUpdate = 0f;

		#endregion

		#region Public properties

		public static CameraController Instance { get; private set; }

		public CameraSpline Spline
		{
			get { return _spline; }
		}

		public float ScrollDistance { get; private set; }

		public bool UpdateEnabled { get; set; }

		#endregion



		#region Unity Events

		/// <summary>
		/// Awake to sets up the instance
		/// </summary>
		private void Awake()
		{
			// A second controller destroys itself so Instance points at the first one.
			if (Instance)
			{
				Destroy(gameObject);
				return;
			}

			Instance = this;

			//Ensure a non - zero sample-size is chosen for velocity calculations
			DragVelocitySampleCount = Mathf.Max(1, DragVelocitySampleCount);
			_dragVelocitySamples.Clear();

			_spline = GetComponent<CameraSpline>();

			_dragSampleDistance = 0f;
			_dragVelocitySampleIndex = 0;
			_dragVelocity = 0f;
		}

		/// <summary>
		/// Updates the camera based on the current spline parameters
		/// </summary>
		private void UpdateCamera()
		{
			if (UpdateEnabled)
			{
				MainCamera.Instance.LookAt(_spline.GetPosition(ScrollDistance),
					_spline.GetRotation(ScrollDistance),
					_spline.GetFieldOfView(ScrollDistance),
					_spline.GetDepthOfFieldFocalLength(ScrollDistance),
					MainCamera.Instance.LocalPosition);
			}
		}

		/// <summary>
		/// Where our coroutine lies to get the initial scroll distance for our camera
		/// </summary>
		/// <returns></returns>
		private System.Collections.IEnumerator DelayedInit()
		{
			// Waits one frame so the spline and InputHandler are set up before they are used.
			yield return null;

			float startPos = _spline.FindDistanceByName("Start");
			if (float.IsNaN(startPos))
			{
				// With no point named Start, the camera begins halfway along the spline.
				startPos = _spline.TotalDistance * 0.5f;
			}

			ScrollDistance = startPos;
			UpdateCamera();

			//We hook up all the delegate functions here
			InputHandler inputHandler = InputHandler.Instance;
			inputHandler.OnDragStart.AddListener(OnDragStart);
			inputHandler.OnDragEnd.AddListener(OnDragEnd);
			inputHandler.OnDragMove.AddListener(OnDragMove);

			// Update does nothing until this is set, because it returns early while the total
			// distance is zero.
			_totalDistance = _spline.TotalDistance;

			ScrollDistance = startPos;
			UpdateCamera();
		}

		/// <summary>
		/// When this camera component is enabled (most likely only at the start of the app or after an override)
		/// </summary>
		private void OnEnable()
		{
			if (Instance == null)
			{
				Instance = this;
			}

			UpdateEnabled = true;
			// The listeners are added again in DelayedInit on every enable, matching their removal
			// in OnDisable.
			StartCoroutine(DelayedInit());
			_dragging = false;
			_dragScrollVelocity = 0f;

			_dragVelocitySamples.Clear();
			_dragVelocitySampleIndex = 0;
		}

		/// <summary>
		/// When the component is disabled, we remove the instance and all hooked delegate functions
		/// </summary>
		private void OnDisable()
		{
			if (Instance == this)
			{
				Instance = null;
			}

			InputHandler inputHandler = InputHandler.Instance;
			if (inputHandler != null)
			{
				inputHandler.OnDragStart.RemoveListener(OnDragStart);
				inputHandler.OnDragEnd.RemoveListener(OnDragEnd);
				inputHandler.OnDragMove.RemoveListener(OnDragMove);
			}
		}

		/// <summary>
		/// Touch input events - Start, end, and movement
		/// </summary>
		private void OnDragStart(InputHandler input)
		{
			_dragging = true;
			_dragEndTimer = 0f;
			_dragPrevDistance = ScrollDistance;
			_dragSampleLastUpdate = Time.unscaledTime;
			_dragPrevPosition = input.DragPosition;
		}
		private void OnDragEnd(InputHandler input)
		{
			//Lots of checks to see if we need the smooth scroll end the drag very smoothly
			UpdateDragMove(input.DragPosition);
			UpdateDragSample();
			_dragging = false;
			// Momentum is dropped for slow swipes and for swipes that push further past either end
			// of the spline.
			if (Mathf.Abs(_dragVelocity) < DragSwipeThreshold ||
				(ScrollDistance <= 0f && _dragVelocity <= 0f) ||
				(ScrollDistance >= _totalDistance && _dragVelocity >= 0f))
			{
				_dragScrollVelocity = 0f;
				_dragEndTimer = 0f;
			}
			else
			{
				_dragScrollVelocity = _dragVelocity;
				_dragEndTimer = DragSlowdownDuration;
			}

			// Each drag starts with an empty velocity buffer.
			_dragVelocitySamples.Clear();
			_dragVelocitySampleIndex = 0;
		}
		private void OnDragMove(InputHandler input)
		{
			UpdateDragMove(input.DragPosition);
		}

		private void UpdateDragMove(Vector2 dragPosition)
		{
			if (_dragging)
			{
				Camera cam = MainCamera.Instance.Camera;

				//Finding the world-space width visible at the touch distance
				var worldDrag = 2f * Mathf.Max(cam.nearClipPlane, _spline.GetTouchDistance(ScrollDistance)) *
								Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * cam.aspect;

				//Storing distance value before calculation
				var prevDist = ScrollDistance;

				//Calculating new scroll distance
				ScrollDistance = Mathf.Clamp(
					_dragPrevDistance - worldDrag * (dragPosition.x - _dragPrevPosition.x) / Screen.width *
					DragScaleFactor, 0f, _totalDistance);

				//Setting the distance travelled between frames
				var distDelta = ScrollDistance - prevDist;
				// Adds this move to the distance gathered since the last sample, keeping the sign
				// of the latest move.
				_dragSampleDistance = distDelta + Mathf.Sign(distDelta) * Mathf.Abs(_dragSampleDistance);

				_dragPrevDistance = ScrollDistance;
				_dragPrevPosition = dragPosition;
			}
		}

		private void UpdateDragSample()
		{
			if (_dragging)
			{
				// Elapsed time is at least one fixed step, so a sample never divides by a
				// near-zero time.
				var elapsedTime = Mathf.Max(Time.fixedDeltaTime, Time.unscaledTime - _dragSampleLastUpdate);

				if (elapsedTime <= 0f)
				{
					return;
				}

				var frequency = 1f / elapsedTime;

				//Reverting the velocity to the sum of all the velocity samples
				_dragVelocity *= _dragVelocitySamples.Count;

				//Replacing the oldest sample once the buffer is full, otherwise adding a new one
				if (_dragVelocitySamples.Count >= DragVelocitySampleCount)
				{
					// Once the buffer is full, the oldest entry is replaced in ring order.
					_dragVelocity -= _dragVelocitySamples[_dragVelocitySampleIndex];
					_dragVelocitySamples[_dragVelocitySampleIndex] = _dragSampleDistance * frequency;
				}
				else
				{
					_dragVelocitySamples.Add(_dragSampleDistance * frequency);
				}

				_dragVelocity += _dragVelocitySamples[_dragVelocitySampleIndex++];

				// Wraps the write index; e.g. with 8 samples, index 8 becomes 0.
				_dragVelocitySampleIndex %= DragVelocitySampleCount;

				//Getting our average velocity here
				_dragVelocity /= _dragVelocitySamples.Count;

				_dragSampleDistance = 0.0f;
				_dragSampleLastUpdate = Time.unscaledTime;
			}
		}

		private void FixedUpdate()
		{
			// Velocity is sampled on the fixed step rather than on every input event.
			UpdateDragSample();
		}

		private void Update()
		{
			if (_totalDistance == 0f)
			{
				return;
			}

			if (_dragEndTimer > 0f)
			{
				//A lot of formula here, but it's mostly for simplification and naming purposes

				float lhs = Mathf.Clamp01(1f - _dragEndTimer / DragSlowdownDuration);
				float anim = DragSlowdownCurve.Evaluate(lhs);

				float velocity = anim * _dragScrollVelocity;
				float delta = velocity * Time.deltaTime;

				ScrollDistance = Mathf.Clamp(ScrollDistance + delta, 0f, _totalDistance);

				// Reaching either end stops the momentum at once.
				if (ScrollDistance > 0f && ScrollDistance < _totalDistance)
				{
					_dragEndTimer -= Time.deltaTime;
				}
				else
				{
					_dragEndTimer = 0f;
				}
			}

			if (_dragging || _dragEndTimer > 0f)
			{
				UpdateCamera();
			}
		}
		#endregion
	} //public class CameraController : MonoBehaviour
} //namespace Pegasus
