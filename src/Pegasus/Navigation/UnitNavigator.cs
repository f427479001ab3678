using UnityEngine;

namespace Pegasus.Navigation
{
	using UnityEngine.Events;

	/// <summary>
	/// Clicking a child object in the Unity editor selects this object instead.
	/// </summary>
	[SelectionBase]
	public class UnitNavigator : MonoBehaviour
	{
		[System.Serializable]
		public class NodeEvent : UnityEvent<UnitNavigator, UnitNavigation.Node> {}
		/// <summary>
		/// Update only advances along the path while this is true; a failed path lookup sets it
		/// false and the unit stops.
		/// </summary>
		private bool _pathOffsetIsValid;
		private float _pathOffset;
		private Quaternion _targetRotation;
		private bool _ignoreTargetRotation;
		public float RotationSpeed = 360;
		public NodeEvent OnMovementSpeedChanged = new NodeEvent();
		public NodeEvent DestinationReached = new NodeEvent();
		public NodeEvent OnEnterNode = new NodeEvent();
		public NodeEvent OnLeaveNode = new NodeEvent();
		public NodeEvent OnStartMoving = new NodeEvent();
		public NodeEvent OnEndMoving = new NodeEvent();
		private float _movementSpeed = 2.0f;
		[UnitNavigationTags]
		public int AllowedTags = int.MaxValue;
		private UnitNavigation.Path.Offset _offset = new UnitNavigation.Path.Offset();
		private UnitNavigation.Path _currentPath = new UnitNavigation.Path();
		/// <summary>
		/// -1 means no node. Assign through CurrentNode so occupancy and enter/leave events stay in
		/// step.
		/// </summary>
		private int _currentNode = -1;
		public float MovementSpeed
		{
			get { return _movementSpeed; }
			set
			{
				if (value != _movementSpeed)
				{
					_movementSpeed = value;
					OnMovementSpeedChanged.Invoke(this, _currentNode != -1 ? UnitNavigation.Instance.Nodes[_currentNode] : null);
				}
			}
		}
		public bool IgnoreTargetRotation
		{
			get { return _ignoreTargetRotation; }
			set
			{
				if (_ignoreTargetRotation != value)
				{
					_ignoreTargetRotation = value;
				}
			}
		}
		public Vector3 Position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}
		public Quaternion Rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}
		public UnitNavigation.Path CurrentPath
		{
			get { return _currentPath; }
		}
		public float PathOffset
		{
			get
			{
				return _pathOffset;
			}
		}
		public bool HasValidPath
		{
			get
			{
				return _pathOffsetIsValid;
			}
		}
		public float Progress
		{
			get
			{
				// Fraction of the path covered, clamped to 0..1. For example, offset 3 on a path
				// of length 6 gives 0.5.
				return Mathf.Clamp01(_pathOffset/CurrentPath.Length);
			}
		}
		public int CurrentNode
		{
			get { return _currentNode; }
			// An assignment that changes the index leaves the old node and then enters the new one.
			// Update assigns it every frame of movement, but events fire only on an actual change.
			set
			{
				if (value == _currentNode)
					return;
				var nav = UnitNavigation.Instance;
				if (_currentNode != -1)
				{
					nav.Nodes[_currentNode].RemoveOccupant(this);
					OnLeaveNode.Invoke(this, nav.Nodes[_currentNode]);
				}
				_currentNode = value;
				if (_currentNode != -1)
				{
					nav.Nodes[_currentNode].AddOccupant(this);
					OnEnterNode.Invoke(this, nav.Nodes[_currentNode]);
				}
			}
		}
		public void MoveToNode(int nodeIndex)
		{
			var nav = UnitNavigation.Instance;
			// The assignment runs first, so occupancy and OnEnterNode happen before the position
			// is picked inside that node.
			Position = nav.GetRandomPositionInsideNode(CurrentNode = nodeIndex);
		}
		public void TravelFromTo(int sourceIndex, int targetIndex, bool ignoreTargetRotation = false)
		{
			var nav = UnitNavigation.Instance;
			
			_ignoreTargetRotation = ignoreTargetRotation;
			OnStartMoving.Invoke(this, CurrentNode != -1 ? nav.Nodes[CurrentNode] : null);
			
			// No path search here, so the previous path and offset are left as they were, but
			// the path is no longer followed.
			if (sourceIndex == targetIndex)
			{
				// We are already at the target node.
				_pathOffsetIsValid = false;
				CurrentNode = targetIndex;
				OnEndMoving.Invoke(this, CurrentNode != -1 ? nav.Nodes[CurrentNode] : null);
				DestinationReached.Invoke(this, targetIndex != -1 ? nav.Nodes[targetIndex] : null);
				return;
			}
			
			nav.FindPath(ref _currentPath, transform.position, sourceIndex, targetIndex);

			// Offset 0 is the path start; the unit snaps to it before moving.
			if (CurrentPath != null && CurrentPath.GetOffsetAt(0, ref _offset))
			{
				transform.position = _offset.Position;
				if (!_ignoreTargetRotation)
				{
					transform.rotation = _offset.Rotation;
				}
				// Makes the current rotation the target, so Update does not turn toward an older
				// target before setting off.
				_targetRotation = transform.rotation;
				_pathOffset = 0;
				
				CurrentNode = _offset.Node;
				_pathOffsetIsValid = true;
			}
			else
			{
				_pathOffsetIsValid = false;
			}
		}

		public void TravelTo(int targetIndex, bool ignoreTargetRotation = false)
		{
			var nav = UnitNavigation.Instance;
			
			// Find the source node if unknown.
			//
			if (CurrentNode == -1)
			{
				// Stays -1 if no allowed node is close, and TravelFromTo is then called with -1 as
				// the source.
				CurrentNode = nav.FindClosestNode(transform.position, AllowedTags);
			}
			
			TravelFromTo(CurrentNode, targetIndex, ignoreTargetRotation);
		}

		public void TravelToOverridePosition(int targetIndex, Vector3 position)
		{
			// Travel to the update position.
			TravelTo(targetIndex);
			// Replace the end of the path with the specified position rather than the navigation node one.
			// This is so we stay at our current position but head towards the node, intersecting it.
			_currentPath.ReplaceOrExtendAtEnd(position, targetIndex);
		}

		/// <summary>
		/// Equal distance and length change nothing. With length 10 and distance 4, the path is
		/// clipped at 6.
		/// </summary>
		public void Backtrack(float distance)
		{
			// Are we backtracking or forwardtracking?
			if (distance < _currentPath.Length)
			{
				// We are backtracking.
				
				// Clip the end of the path, leaving us with just the distance.
				_currentPath.ClipAtDistance(_currentPath.Length - distance);
			}
			else if (distance > _currentPath.Length)
			{
				// We are forwardtracking.

				// Get a backward offset point on the path.
				if (_currentPath.GetOffsetAt(_currentPath.Length - distance, ref _travelBacktrackOffset))
				{
					// Clip the end of the path.
					_currentPath.ClipAtEnd(_travelBacktrackOffset.Node, _travelBacktrackOffset.Position);
				
					// Extend the remaining path in the direction facing away from the node towards the target node.
					if (distance > _currentPath.Length)
						_currentPath.ReplaceOrExtendAtEnd(_travelBacktrackOffset.Position + (_travelBacktrackOffset.Rotation * Vector3.forward) * (distance - _currentPath.Length), _offset.Node);
				}
			}
		}

		public void ClipAtDistance(float distance)
		{
			_currentPath.ClipAtDistance(distance);
		}
		
		public void TravelToOverridePositionBacktrack(int targetIndex, Vector3 position, float backtrackDistance)
		{
			// Travel to the update position.
			TravelToOverridePosition(targetIndex, position);
			// Backtrack along the path so we can replace the end with our current position.
			// We can then head towards the target node, intersecting it.
			var backtrackPosition = _currentPath.Length - backtrackDistance;
			if (_currentPath.GetOffsetAt(backtrackPosition, ref _travelBacktrackOffset))
			{
				// Clip the end of the path.
				_currentPath.ClipAtEnd(targetIndex, _travelBacktrackOffset.Position);
				
				// Extend the remaining path in the direction facing away from the node towards the target node.
				if (backtrackPosition > _currentPath.Length)
					_currentPath.ReplaceOrExtendAtEnd(_travelBacktrackOffset.Position + (_travelBacktrackOffset.Rotation * Vector3.forward) * (backtrackPosition - _currentPath.Length), targetIndex);
			}
		}

		public void TravelToOverridePositionClip(int targetIndex, Vector3 position, float clipDistance)
		{
			// Travel to the update position.
			TravelToOverridePosition(targetIndex, position);
			// Backtrack along the path so we can replace the end with our current position.
			// We can then head towards the target node, intersecting it.
			var backtrackPosition = _currentPath.Length - clipDistance;
			if (_currentPath.GetOffsetAt(backtrackPosition, ref _travelBacktrackOffset))
			{
				// Clip the end of the path.
				_currentPath.ClipAtEnd(targetIndex, _travelBacktrackOffset.Position);
			}
		}
		
		public void TravelToBacktrackPosition(int targetIndex, float distance)
		{
			// Travel to the update position.
			TravelTo(targetIndex);
			// Backtrack along the path so we can replace the end with our current position.
			// We can then head towards the target node, intersecting it.
			if (_currentPath.GetOffsetAt(Mathf.Max(0, _currentPath.Length - distance), ref _travelBacktrackOffset))
			{
				// Clip the end of the path.
				_currentPath.ClipAtEnd(_travelBacktrackOffset.Node, _travelBacktrackOffset.Position);
			}
		}
		
		public void TravelToTag(int targetTag)
		{
			var nav = UnitNavigation.Instance;
			
			var currentNode = nav.FindClosestNode(transform.position, AllowedTags);
			// Both lookups run before the checks, so this receives -1 when no source node was
			// found.
			var targetNode = nav.FindRandomNodeWithTag(targetTag, currentNode);
			
			if (currentNode == -1)
			{
				Debug.LogWarning("Failed to find source node.");
				return;
			}
			
			if (targetNode == -1)
			{
				Debug.LogWarning("Failed to find target node, source = " + currentNode);
				return;
			}
			
			TravelFromTo(currentNode, targetNode);
		}

		public void SetMovementSpeedForTravelTime(float duration)
		{
			if (_currentPath.Length <= 0)
			{
				Debug.LogWarning("Ignoring set movement speed for zero length path.");
				return;
			}
			
			// For example, a path of 12 and a duration of 4 gives a speed of 3 per second.
			MovementSpeed = _currentPath.Length / duration;
		}

		public void RotateTo(Quaternion rotation, bool ignoreRotation = false)
		{
			_ignoreTargetRotation = ignoreRotation;
			_targetRotation = rotation;
		}
		
		/// <summary>
		/// Static scratch offset shared by every navigator; it is only meaningful right after a
		/// GetOffsetAt call fills it.
		/// </summary>
		private static UnitNavigation.Path.Offset _travelBacktrackOffset = new UnitNavigation.Path.Offset();
		
		public void Update()
		{
			// Rotate towards the rotation target if last travel's path ended.
			// Apply rotation before position because rotation is tied to the next position in the path.
			if (!_ignoreTargetRotation && Mathf.Abs(Quaternion.Angle(transform.rotation, _targetRotation)) > 0.5f)
			{
				transform.rotation = Quaternion.RotateTowards(transform.rotation, _targetRotation, RotationSpeed * Time.deltaTime);
				
				// Snap within 0.5 of a degree for visual smoothness.
				if (Mathf.Abs(Quaternion.Angle(transform.rotation, _targetRotation)) <= 0.5f)
					transform.rotation = _targetRotation;
			}
			
			// Interpolate position towards last target at movement speed.
			else if (_pathOffsetIsValid && _pathOffset < CurrentPath.Length)
			{
				// Clamping lands the final step exactly on the length, so the arrival check below
				// is met.
				_pathOffset = Mathf.Clamp(_pathOffset + MovementSpeed * Time.deltaTime, 0, CurrentPath.Length);
				if (CurrentPath.GetOffsetAt(_pathOffset, ref _offset))
				{
					transform.position = _offset.Position;
					if (!_ignoreTargetRotation)
					{
						_targetRotation = _offset.Rotation;
					}

					CurrentNode = _offset.Node;
					_pathOffsetIsValid = true;
					
					// Send destination reached event.
					if (_pathOffset >= CurrentPath.Length)
					{
						var nav = UnitNavigation.Instance;
						var node = CurrentNode != -1 ? nav.Nodes[CurrentNode] : null;
						OnEndMoving.Invoke(this, node);
						DestinationReached.Invoke(this, node);
					}
				}
				else
				{
					Debug.LogError("Invalid path offset in the middle of movement.");
					_pathOffsetIsValid = false;
				}
			}
		}
	}
}
