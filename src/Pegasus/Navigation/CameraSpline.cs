/*
 * Supplies camera position, rotation, field of view, focal length and touch distance for any
 * distance along a path of control points. Awake converts the authored points from this object's
 * local space to world space, optionally replaces them with a denser Catmull-Rom sampled list,
 * then caches per-point cumulative distances. Every distance-based getter reads that cache through
 * the same backward segment search and clamped lerp. RecalculateInternalFields must therefore have
 * run since ControlPoints last changed. Distances are straight-line lengths between stored points,
 * not arc lengths of a smooth curve.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Pegasus.Navigation
{
    public class CameraSpline : MonoBehaviour
    {
        [Serializable]
        public struct ControlPoint
        {
            public string Name;
            public Vector3 Position;
            public Quaternion Rotation;
            public float TouchDistance;
            public float FieldOfView;
            public float DepthOfFieldFocalLength;
        }

        /// <summary>
        /// Per-control-point cache filled by RecalculateInternalFields: span is the length of the
        /// segment to the next point (0 for the last), distance is the summed length of all earlier
        /// segments.
        /// </summary>
        private struct InternalPoint
        {
            public float span;
            public float distance;
        }

        /// <summary>
        /// Sum of all segment spans, set by RecalculateInternalFields and left unchanged when there
        /// are no control points.
        /// </summary>
        public float TotalDistance
        {
            get;
            private set;
        }

        public CameraSpline.ControlPoint[] ControlPoints;
        /// <summary>
        /// When true, each segment's length excludes movement along its starting point's own
        /// forward axis, so a pure move along that axis adds no distance.
        /// </summary>
        public bool IgnoreForwardDistance = true;
        public bool CurvedSplineEnabled;
        public bool CurvedSplineRotationEnabled;
        /// <summary>
        /// Largest spacing wanted between generated samples when CurvedSplineEnabled; read only in
        /// Awake.
        /// </summary>
        public float CurvedSplineResolution = 0.1f;

        /// <summary>
        /// Parallel to ControlPoints and indexed by every getter; null until
        /// RecalculateInternalFields first runs.
        /// </summary>
        private CameraSpline.InternalPoint[] points;

        public Vector3 GetPosition(float distance)
        {
            // Non-positive distances pin to the first point.
            if (distance <= 0f)
            {
                return this.ControlPoints[0].Position;
            }
            // Scans segments from the last backward and takes the first whose start distance is at
            // or before the query. Example with cached distances 0, 2, 5: a query of 3 picks
            // segment 1, t = 1, span 3, so the result is a third of the way from point 1 to point
            // 2. Past TotalDistance the last segment is chosen with a ratio above 1, which
            // Vector3.Lerp clamps to the end point.
            for (int i = this.ControlPoints.Length - 2; i >= 0; i--)
            {
                if (distance >= this.points[i].distance)
                {
                    float t = distance - this.points[i].distance;
                    return Vector3.Lerp(this.ControlPoints[i].Position, this.ControlPoints[i + 1].Position, t / this.points[i].span);
                }
            }
            // Reached with a single control point, or with a NaN distance, since every comparison
            // against NaN fails.
            return this.ControlPoints[this.ControlPoints.Length - 1].Position;
        }

        /// <summary>
        /// Same segment search as GetPosition; Quaternion.Lerp also clamps its ratio to [0, 1].
        /// </summary>
        public Quaternion GetRotation(float distance)
        {
            if (distance <= 0f)
            {
                return this.ControlPoints[0].Rotation;
            }
            for (int i = this.ControlPoints.Length - 2; i >= 0; i--)
            {
                if (distance >= this.points[i].distance)
                {
                    float t = distance - this.points[i].distance;
                    return Quaternion.Lerp(this.ControlPoints[i].Rotation, this.ControlPoints[i + 1].Rotation, t / this.points[i].span);
                }
            }
            return this.ControlPoints[this.ControlPoints.Length - 1].Rotation;
        }

        /// <summary>
        /// Same search, clamping and end cases as GetPosition, applied to the scalar field.
        /// </summary>
        public float GetTouchDistance(float distance)
        {
            if (distance <= 0f)
            {
                return this.ControlPoints[0].TouchDistance;
            }
            for (int i = this.ControlPoints.Length - 2; i >= 0; i--)
            {
                if (distance >= this.points[i].distance)
                {
                    float t = distance - this.points[i].distance;
                    return Mathf.Lerp(this.ControlPoints[i].TouchDistance, this.ControlPoints[i + 1].TouchDistance, t / this.points[i].span);
                }
            }
            return this.ControlPoints[this.ControlPoints.Length - 1].TouchDistance;
        }

        public Vector3 GetForward(float distance)
        {
            // Built from the interpolated rotation, so it follows the same segment choice.
            return this.GetRotation(distance) * Vector3.forward;
        }

        /// <summary>
        /// Same search and clamping as GetPosition.
        /// </summary>
        public float GetFieldOfView(float distance)
        {
            if (distance <= 0f)
            {
                return this.ControlPoints[0].FieldOfView;
            }
            for (int i = this.ControlPoints.Length - 2; i >= 0; i--)
            {
                if (distance >= this.points[i].distance)
                {
                    float t = distance - this.points[i].distance;
                    return Mathf.Lerp(this.ControlPoints[i].FieldOfView, this.ControlPoints[i + 1].FieldOfView, t / this.points[i].span);
                }
            }
            return this.ControlPoints[this.ControlPoints.Length - 1].FieldOfView;
        }

        /// <summary>
        /// Same search and clamping as GetPosition.
        /// </summary>
        public float GetDepthOfFieldFocalLength(float distance)
        {
            if (distance <= 0f)
            {
                return this.ControlPoints[0].DepthOfFieldFocalLength;
            }
            for (int i = this.ControlPoints.Length - 2; i >= 0; i--)
            {
                if (distance >= this.points[i].distance)
                {
                    float t = distance - this.points[i].distance;
                    return Mathf.Lerp(this.ControlPoints[i].DepthOfFieldFocalLength, this.ControlPoints[i + 1].DepthOfFieldFocalLength, t / this.points[i].span);
                }
            }
            return this.ControlPoints[this.ControlPoints.Length - 1].DepthOfFieldFocalLength;
        }

        /// <summary>
        /// Returns the cumulative distance of the first point, in array order, whose name matches,
        /// or NaN when none does; callers must check for NaN since it fails every comparison.
        /// Generated middle samples of a curved spline carry empty names.
        /// </summary>
        public float FindDistanceByName(string name)
        {
            ControlPoint[] controlPoints = ControlPoints;
            for (int i = 0; i < controlPoints.Length; i++)
            {
                if (controlPoints[i].Name == name)
                {
                    return this.points[i].distance;
                }
            }
            return float.NaN;
        }

        /// <summary>
        /// Returns the cached distance along the path up to the control point at this index.
        /// </summary>
        public float FindDistanceByIndex(int index)
        {
            // The index refers to the current ControlPoints array, which Awake may have replaced
            // with the denser curved list.
            return this.points[index].distance;
        }

        /// <summary>
        /// Compares control points (world space after Awake) against the given world-space
        /// position. Returns -1 only when there are no control points.
        /// </summary>
        public int FindClosestDistance(Vector3 position)
        {
            // Squared lengths keep the same ordering without a square root; the strict comparison
            // below keeps the lowest index on ties.
            float positiveInfinity = float.PositiveInfinity;
            int result = -1;
            for (int i = 0; i < ControlPoints.Length; i++)
            {
                float sqrMagnitude = (ControlPoints[i].Position - position).sqrMagnitude;
                if (sqrMagnitude < positiveInfinity)
                {
                    result = i;
                    positiveInfinity = sqrMagnitude;
                }
            }
            return result;
        }

        public void RecalculateInternalFields()
        {
            // Reallocated on every call, so its length always matches the current ControlPoints.
            points = new InternalPoint[ControlPoints.Length];
            if (ControlPoints.Length > 0)
            {
                float num = 0f;
                for (int i = 0; i < ControlPoints.Length - 1; i++)
                {
                    Vector3 vector = ControlPoints[i + 1].Position - ControlPoints[i].Position;
                    if (IgnoreForwardDistance)
                    {
                        // Removes the part along point i's forward. Example: point i faces +z and
                        // the next point is offset by (3, 0, 4); the 4 along z is dropped and the
                        // span is 3.
                        vector -= Vector3.Project(vector, ControlPoints[i].Rotation * Vector3.forward);
                    }
                    points[i].span = vector.magnitude;
                    points[i].distance = num;
                    num += points[i].span;
                }
                // The last point ends the path: zero span, distance equal to the full total.
                points[ControlPoints.Length - 1].span = 0f;
                points[ControlPoints.Length - 1].distance = num;
                TotalDistance = num;
            }
        }

        /// <summary>
        /// Uniform Catmull-Rom in polynomial form: t = 0 gives p1 and t = 1 gives p2, while p0 and
        /// p3 shape the tangents; t outside [0, 1] extrapolates.
        /// </summary>
        private static Vector3 GetCatmullRom(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Vector3 vector = 2f * p1;
            Vector3 vector2 = p2 - p0;
            Vector3 vector3 = 2f * p0 - 5f * p1 + 4f * p2 - p3;
            Vector3 vector4 = -p0 + 3f * p1 - 3f * p2 + p3;
            Vector3 result = 0.5f * (vector + vector2 * t + vector3 * t * t + vector4 * t * t * t);
            return result;
        }
        /// <summary>
        /// Same formula on four components, used for rotations after QuatToVector.
        /// </summary>
        private static Vector4 GetCatmullRom(float t, Vector4 p0, Vector4 p1, Vector4 p2, Vector4 p3)
        {
            Vector4 vector = 2f * p1;
            Vector4 vector2 = p2 - p0;
            Vector4 vector3 = 2f * p0 - 5f * p1 + 4f * p2 - p3;
            Vector4 vector4 = -p0 + 3f * p1 - 3f * p2 + p3;
            Vector4 result = 0.5f * (vector + vector2 * t + vector3 * t * t + vector4 * t * t * t);
            return result;
        }
        /// <summary>
        /// Scalar form used for field of view, focal length and touch distance.
        /// </summary>
        private static float GetCatmullRom(float t, float p0, float p1, float p2, float p3)
        {
            float num = 2f * p1;
            float num2 = p2 - p0;
            float num3 = 2f * p0 - 5f * p1 + 4f * p2 - p3;
            float num4 = -p0 + 3f * p1 - 3f * p2 + p3;
            return 0.5f * (num + num2 * t + num3 * t * t + num4 * t * t * t);
        }
        /// <summary>
        /// Maps a quaternion to a 4-vector so rotations can pass through the vector Catmull-Rom;
        /// requires q.w other than 1, where the divisor becomes zero.
        /// </summary>
        private static Vector4 QuatToVector(Quaternion q)
        {
            float d = 1f / Mathf.Sqrt(2f * (1f - q.w));
            return new Vector4(q.x, q.y, q.z, 1f - q.w) * d;
        }
        /// <summary>
        /// Builds a Quaternion from the interpolated 4-vector, dividing each part by the sum of its
        /// components.
        /// </summary>
        private static Quaternion VectorToQuat(Vector4 v)
        {
            Vector4 vector = Vector4.Scale(v, v);
            float num = v.x + v.y + v.z + v.w;
            float num2 = vector.x + vector.y + vector.z - vector.w;
            return new Quaternion(2f * v.x * v.w / num, 2f * v.y * v.w / num, 2f * v.z * v.w / num, num2 / num);
        }
        /// <summary>
        /// Applies the same fixed 45-degree x rotation to all four inputs before conversion and
        /// removes it from the result, so an identity input reaches QuatToVector with w below 1.
        /// </summary>
        private static Quaternion ConversionWrap(float t, Quaternion a, Quaternion b, Quaternion c, Quaternion d)
        {
            bool flag = true;
            if (flag)
            {
                Quaternion quaternion = Quaternion.Euler(45f, 0f, 0f);
                a *= quaternion;
                b *= quaternion;
                c *= quaternion;
                d *= quaternion;
            }
            Quaternion result = CameraSpline.VectorToQuat(CameraSpline.GetCatmullRom(t, CameraSpline.QuatToVector(a), CameraSpline.QuatToVector(b), CameraSpline.QuatToVector(c), CameraSpline.QuatToVector(d)));
            if (flag)
            {
                result *= Quaternion.Inverse(Quaternion.Euler(45f, 0f, 0f));
            }
            return result;
        }
        /// <summary>
        /// Appends samples of the b-to-c segment to target, with a and d as neighbours that shape
        /// the curve.
        /// </summary>
        public static void InterpolateCatmullRomBetweenPoints(List<CameraSpline.ControlPoint> target, bool addLastPoint, bool curvedSplineRotationEnabled, float subdivSize, CameraSpline.ControlPoint a, CameraSpline.ControlPoint b, CameraSpline.ControlPoint c, CameraSpline.ControlPoint d)
        {
            CameraSpline.ControlPoint item;
            float num = Vector3.Distance(b.Position, c.Position);
            int num2 = 1;
            // Picks the smallest count n with segment length / n at most subdivSize, capped so a
            // zero or negative size cannot loop forever. Example: length 1 and size 0.3 give n =
            // 4, step 0.25.
            while (num2 < 268435455 && num / (float)num2 > subdivSize)
            {
                num2++;
            }
            float num3 = 0f;
            float num4 = 1f / (float)num2;
            // Without the last point the c end is left out, since the next segment starts at t = 0
            // on c; the example then emits t = 0, 0.25, 0.5, 0.75.
            if (!addLastPoint)
            {
                num2--;
            }
            for (int i = 0; i <= num2; i++)
            {
                item.Position = CameraSpline.GetCatmullRom(num3, a.Position, b.Position, c.Position, d.Position);
                if (curvedSplineRotationEnabled)
                {
                    item.Rotation = CameraSpline.ConversionWrap(num3, a.Rotation, b.Rotation, c.Rotation, d.Rotation);
                }
                else
                {
                    // Without curved rotation only b and c matter, blended with a clamped lerp.
                    item.Rotation = Quaternion.Lerp(b.Rotation, c.Rotation, num3);
                }
                item.FieldOfView = CameraSpline.GetCatmullRom(num3, a.FieldOfView, b.FieldOfView, c.FieldOfView, d.FieldOfView);
                item.DepthOfFieldFocalLength = CameraSpline.GetCatmullRom(num3, a.DepthOfFieldFocalLength, b.DepthOfFieldFocalLength, c.DepthOfFieldFocalLength, d.DepthOfFieldFocalLength);
                item.TouchDistance = CameraSpline.GetCatmullRom(num3, a.TouchDistance, b.TouchDistance, c.TouchDistance, d.TouchDistance);
                // The first sample carries b's name and the final emitted sample c's name; others
                // are empty.
                item.Name = ((i == 0) ? b.Name : ((i == num2) ? c.Name : string.Empty));
                target.Add(item);
                num3 += num4;
            }
        }
        public static List<CameraSpline.ControlPoint> CreateCatmullRomSpline(bool curvedSplineRotationEnabled, float subdivSize, CameraSpline.ControlPoint[] controlPoints)
        {
            // Fewer than two points form no segment, so a copy of the input is returned.
            if (controlPoints.Length < 2)
            {
                return new List<CameraSpline.ControlPoint>(controlPoints);
            }
            List<CameraSpline.ControlPoint> list = new List<CameraSpline.ControlPoint>();
            CameraSpline.ControlPoint controlPoint = default(CameraSpline.ControlPoint);
            // Invents a point before the first by mirroring the second through the first, giving
            // the opening segment a neighbour; its TouchDistance is 0 rather than copied.
            controlPoint.Position = controlPoints[0].Position - (controlPoints[1].Position - controlPoints[0].Position);
            controlPoint.Rotation = controlPoints[0].Rotation;
            controlPoint.TouchDistance = 0f;
            controlPoint.FieldOfView = controlPoints[0].FieldOfView;
            controlPoint.DepthOfFieldFocalLength = controlPoints[0].DepthOfFieldFocalLength;
            controlPoint.Name = "BeforeFirstPoint";
            CameraSpline.ControlPoint lastControlPoint;
            CameraSpline.ControlPoint controlPoint2 = controlPoints[controlPoints.Length - 1];
            lastControlPoint = default(CameraSpline.ControlPoint);
            // Same mirroring past the last point, through the last point from the one before it.
            lastControlPoint.Position = controlPoint2.Position + (controlPoint2.Position - controlPoints[controlPoints.Length - 2].Position);
            lastControlPoint.Rotation = controlPoint2.Rotation;
            lastControlPoint.TouchDistance = 0f;
            lastControlPoint.FieldOfView = controlPoint2.FieldOfView;
            lastControlPoint.DepthOfFieldFocalLength = controlPoint2.DepthOfFieldFocalLength;
            lastControlPoint.Name = "AfterLastPoint";
            // With exactly two points the only segment uses both invented neighbours and, being
            // also the last segment, includes its end point.
            CameraSpline.ControlPoint d = (controlPoints.Length < 3) ? lastControlPoint : controlPoints[2];
            CameraSpline.InterpolateCatmullRomBetweenPoints(list, controlPoints.Length <= 2, curvedSplineRotationEnabled, subdivSize, controlPoint, controlPoints[0], controlPoints[1], d);
            if (controlPoints.Length > 2)
            {
                // Middle segments, present only with four or more points, use real neighbours on
                // both sides.
                for (int i = 1; i <= controlPoints.Length - 3; i++)
                {
                    CameraSpline.InterpolateCatmullRomBetweenPoints(list, false, curvedSplineRotationEnabled, subdivSize, controlPoints[i - 1], controlPoints[i], controlPoints[i + 1], controlPoints[i + 2]);
                }
                // With three points, index length - 3 is 0, so both branches pick the same point.
                CameraSpline.ControlPoint a = (controlPoints.Length > 3) ? controlPoints[controlPoints.Length - 3] : controlPoints[0];
                // The final segment includes its end point so the last authored point reaches the
                // output.
                CameraSpline.InterpolateCatmullRomBetweenPoints(list, true, curvedSplineRotationEnabled, subdivSize, a, controlPoints[controlPoints.Length - 2], controlPoints[controlPoints.Length - 1], lastControlPoint);
            }
            return list;
        }

        protected void Awake()
        {
            int num = ControlPoints.Length;
            for (int i = 0; i < num; i++)
            {
                // Converted in place, so after Awake ControlPoints hold world-space values and
                // every later step works in world space.
                ControlPoints[i].Position = transform.TransformPoint(ControlPoints[i].Position);
                ControlPoints[i].Rotation = transform.rotation * ControlPoints[i].Rotation;
            }
            if (CurvedSplineEnabled)
            {
                // The curve is built from the world-space points and replaces ControlPoints, so
                // indices afterwards refer to generated samples.
                CameraSpline.ControlPoint[] array = CameraSpline.CreateCatmullRomSpline(CurvedSplineRotationEnabled, CurvedSplineResolution, ControlPoints).ToArray();
                ControlPoints = array;
            }
            // Runs last so the cache matches the final point list.
            RecalculateInternalFields();
        }
    }
}
