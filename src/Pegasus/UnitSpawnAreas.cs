/*
 * Holds a set of rectangles on the XZ plane where units may stand. Awake sums their areas into
 * TotalArea. GetRandomPosition picks a point, weighting each rectangle by its area.
 * GetRandomTarget walks from a position toward such a random point, moving only through
 * rectangles, to find a reachable destination.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Pegasus
{
	public class UnitSpawnAreas : MonoBehaviour
	{
		[Serializable]
		public class UnitSpawnArea
		{
			public Vector3 Position;
			/// <summary>
			/// Size.x spans the X axis and Size.y the Z axis; Y is not bounded.
			/// </summary>
			public Vector2 Size;
			/// <summary>
			/// Computed only by the constructors.
			/// </summary>
			public float Area;

			public UnitSpawnArea()
			{
				Position = Vector3.zero;
				Size = Vector2.one;
				Area = 1f;
			}

			public UnitSpawnArea(Vector3 position, Vector2 size)
			{
				Position = position;
				Size = size;
				Area = size.x * size.y;
			}

			public bool Contains(Vector3 position)
			{
				return Mathf.Abs(position.x - Position.x) <= 0.5f * Size.x && Mathf.Abs(position.z - Position.z) <= 0.5f * Size.y;
			}
		}
		
		public List<UnitSpawnArea> Areas = new List<UnitSpawnArea>();
		/// <summary>
		/// Must equal the sum of the Area values in Areas. Awake recomputes it, so areas added
		/// later need TotalArea updated as well.
		/// </summary>
		public float TotalArea = 0f;

		private const float kMinTargetDistance = 2f;


		protected int FindContainingArea(Vector3 position)
		{
			int count = Areas.Count;
			for (int i = 0; i < count; ++i)
			{
				if (Areas[i].Contains(position))
				{
					return i;
				}
			}

			return -1;
		}


		public Vector3 GetRandomPosition()
		{
			// Picks an area weighted by size. Example: areas of 2 and 6 give a total of 8; rnd 5
			// leaves 3 after the first area and -3 after the second, so the second is chosen.
			float rnd = UnityEngine.Random.Range(0f, TotalArea);
			int count = Areas.Count;
			for (int i = 0; i < count; ++i)
			{
				rnd -= Areas[i].Area;
				if (rnd <= 0f)
				{
					Vector3 halfSize = new Vector3(0.5f * Areas[i].Size.x, 0f, 0.5f * Areas[i].Size.y);
					Vector3 min = Areas[i].Position - halfSize;
					Vector3 max = Areas[i].Position + halfSize;
					return new Vector3(
						UnityEngine.Random.Range(min.x, max.x),
						0f,
						UnityEngine.Random.Range(min.z, max.z)
					);
				}
			}

			// Returned, for example, when Areas is empty.
			return Vector3.zero;
		}

		public Vector3 GetRandomTarget(Vector3 position)
		{
			int count = Areas.Count;
			int containingArea = -1;

			Vector3 pos;
			float travelDistance;
			int maxTries = 20;
			// Each try steps toward a random destination, moving from one area-edge crossing to
			// the next along the direction. A step is kept only if its end point lies inside some
			// area. Tries repeat, up to 21 times, until at least kMinTargetDistance has been
			// travelled. The last point reached is returned even if it is shorter.
			do {
				Vector3 destination = GetRandomPosition();
				Vector3 direction = destination - position;
				float distance = direction.magnitude;
				Vector3 halfStride = direction / distance;

				float halfStride01 = Vector3.Dot(halfStride, position);

				pos = position;
				travelDistance = 0f;
				for (int i = 0; (i < 20 && distance >= 2f); ++i)
				{
					int ignoreArea = containingArea;

					float nextHalfStrideDistance = distance;

					for (int n = 0; n < count; ++n)
					{
						if (n == ignoreArea)
						{
							continue;
						}

						// Projects each area's center and half extent onto the direction. The
						// nearest positive edge distance ahead becomes the next step, and that
						// area is skipped in the following step.
						float dist01 = Vector3.Dot(halfStride, Areas[n].Position) - halfStride01;
						float halfSize = 0.5f * Vector3.Dot(halfStride, new Vector3(Areas[n].Size.x, 0f, Areas[n].Size.y));

						float dist01min = dist01 - halfSize;
						if (dist01min > 0f && dist01min < nextHalfStrideDistance)
						{
							nextHalfStrideDistance = dist01min;
							containingArea = n;
						}

						float dist01max = dist01 + halfSize;
						if (dist01max > 0f && dist01max < nextHalfStrideDistance)
						{
							nextHalfStrideDistance = dist01max;
							containingArea = n;
						}
					}

					var nextStride = pos + nextHalfStrideDistance * halfStride;
					if (FindContainingArea(nextStride) != -1)
					{
						pos = nextStride;

						distance -= nextHalfStrideDistance;
						travelDistance += nextHalfStrideDistance;
					}
					else
					{
						distance = 0f;
					}
				}
			} while (maxTries-- > 0 && travelDistance < kMinTargetDistance);

			return pos;
		}

	protected void Awake()
		{
			TotalArea = 0f;
			foreach (UnitSpawnArea area in Areas)
			{
				TotalArea += area.Area;
			}
		}
	}
}
