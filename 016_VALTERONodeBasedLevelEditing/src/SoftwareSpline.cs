/*
 * Holds a chain of cubic Bézier curves as a flat control-point array plus one up vector per
 * anchor. Sampling methods map a spline-wide parameter t in [0,1] to one curve and a local
 * parameter, then evaluate that curve through Bezier. Editing methods move, insert or delete
 * points and keep neighbouring handles and the up array consistent with the point array. Callers
 * must keep `up` at CurveCount + 1 entries; InsertPoint and DeleteCurveInternal resize both arrays
 * together to keep that count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// Points are laid out anchor, handle, handle, anchor, and so on, with adjacent curves sharing
    /// an anchor, so n curves use 3n + 1 points.
    /// </summary>
    [System.Serializable]
    public class SoftwareSpline : ISpline
    {
        [SerializeField()]
        public Vector3[] points;

        /// <summary>
        /// One up vector per anchor (index k belongs to points[3k]); GetLocalUp blends between
        /// neighbours along the spline.
        /// </summary>
        [SerializeField()]
        public Vector3[] up;

        public SoftwareSpline()
        {
        }

        /// <summary>
        /// Only acts when the up count disagrees with CurveCount + 1; slots added by the resize
        /// start as zero vectors, and the loop turns any near-zero entry into Vector3.up.
        /// </summary>
        private void OnValidate()
        {
            if (up == null || up.Length != CurveCount + 1)
            {
                Array.Resize(ref up, CurveCount + 1);
                for (int i = 0; i < up.Length; i++)
                {
                    // up.sqrMagnitude is zero and causes nan while indexing matrices
                    if (up[i].sqrMagnitude < 0.01f)
                    {
                        up[i] = Vector3.up;
                    }
                }
            }
        }

        public int ControlPointCount
        {
            get { return points.Length; }
        }

        /// <summary>
        /// Out-of-range indices are clamped, so GetControlPointPerpendicularDirection can ask for
        /// the point after the last anchor and get the last anchor back.
        /// </summary>
        public Vector3 GetControlPoint(int index)
        {
            //If the index is out of bounds -> clamp it
            if (index >= points.Length)
                index = points.Length - 1;
            if (index < 0)
                index = 0;

            return (points[index]);
        }

        public Vector3 GetCurveUp(int curveIndex)
        {
            return up[curveIndex];
        }

        /// <summary>
        /// Uses the same t mapping as GetLocalPoint, but blends the up vectors of the curve's two
        /// anchors; with 2 curves, t = 0.75 gives 1.5, so i = 1 and the result is Slerp(up[1],
        /// up[2], 0.5).
        /// </summary>
        public Vector3 GetLocalUp(float t)
        {
            int i;
            // At t >= 1 this picks the last curve with local t = 1, which yields its end anchor's
            // up.
            if (t >= 1f)
            {
                t = 1f;
                i = CurveCount - 1;
            }
            else
            {
                t = Mathf.Clamp01(t) * CurveCount;
                i = (int)t;
                t -= i;
            }

            if (i >= CurveCount)
                return (up[up.Length - 1]);
            if (i < 0)
                return (up[0]);

            return Vector3.Slerp(up[i], up[i + 1], t);
        }

        public void SetCurveUp(int curveIndex, Vector3 up)
        {
            this.up[curveIndex] = up;
        }

        public float ComputeApproximateCurveLength(int curveIndex)
        {
            return ComputeApproximateCurveLength(curveIndex, 0, 1);
        }

        /// <summary>
        /// Walks curve curveIndex from local minT to maxT in steps of 0.001 of local parameter,
        /// summing chord lengths; dividing by CurveCount turns the running value back into
        /// spline-wide t, e.g. curve 1 of 4 starts sampling at 0.25.
        /// </summary>
        public float ComputeApproximateCurveLength(int curveIndex, float minT, float maxT)
        {
            float curveIndexScale = 1.0f / CurveCount;
            Vector3 previousPoint = GetLocalPoint((curveIndex + minT) * curveIndexScale);
            float totalDistance = 0.0f;
            for (float t = curveIndex + minT; t < maxT + curveIndex; t += 0.001f)
            {
                Vector3 p = GetLocalPoint(t * curveIndexScale);
                totalDistance += Vector3.Distance(previousPoint, p);
                previousPoint = p;
            }
            return totalDistance;
        }

        /// <summary>
        /// Steps 0.001 in spline-wide t, so each curve gets fewer samples as CurveCount grows.
        /// </summary>
        public float ComputeApproximateCurveLength(float minT, float maxT)
        {
            Vector3 previousPoint = GetLocalPoint(minT);
            float totalDistance = 0.0f;
            for (float t = minT; t < maxT; t += 0.001f)
            {
                Vector3 p = GetLocalPoint(t);
                totalDistance += Vector3.Distance(previousPoint, p);
                previousPoint = p;
            }
            return totalDistance;
        }

        /// <summary>
        /// Measures a parallel track shifted sideways by offset along GetLocalRight; a negative
        /// offset shifts to the other side.
        /// </summary>
        public float ComputeApproximateCurveLengthWithOffset(float minT, float maxT, float offset)
        {
            Vector3 previousPoint = GetLocalPoint(minT) + GetLocalRight(minT) * offset;
            float totalDistance = 0.0f;
            for (float t = minT; t < maxT; t += 0.001f)
            {
                Vector3 p = GetLocalPoint(t) + GetLocalRight(t) * offset;
                totalDistance += Vector3.Distance(previousPoint, p);
                previousPoint = p;
            }
            return totalDistance;
        }

        /// <summary>
        /// Takes an anchor number, not a point index. The tangent runs from the anchor to its
        /// following handle; for the last anchor GetControlPoint clamps that handle back onto the
        /// anchor, the difference is zero, and the preceding handle gives the direction instead.
        /// </summary>
        public Vector3 GetControlPointPerpendicularDirection(int curveControlPoint)
        {
            var pointPos = GetControlPoint(curveControlPoint * 3);
            var nextPointPos = GetControlPoint(curveControlPoint * 3 + 1);
            var diffVector = nextPointPos - pointPos;
            if (diffVector.sqrMagnitude <= float.Epsilon)
            {
                var prevPointPos = GetControlPoint(curveControlPoint * 3 - 1);
                diffVector = pointPos - prevPointPos;
            }
            return Vector3.Cross(up[curveControlPoint], diffVector).normalized;
        }

        /// <summary>
        /// Cross(up, forward) in Unity's left-handed frame points to the right of the direction of
        /// travel.
        /// </summary>
        public Vector3 GetLocalRight(float t)
        {
            var dir = GetLocalVelocity(t);
            var up = GetLocalUp(t);
            return Vector3.Cross(up, dir).normalized;
        }

        public bool SetControlPoint(int index, Vector3 point)
        {
            if (SetControlPointInternally(index, point))
                return true;
            return false;
        }

        /// <summary>
        /// `|=` does not short-circuit, so every index is applied even after one reports a change;
        /// indices and points are read in pairs by position.
        /// </summary>
        public bool SetControlPoints(int[] indices, Vector3[] points)
        {
            bool changed = false;
            for (int i = 0; i < indices.Length; i++)
            {
                changed |= SetControlPointInternally(indices[i], points[i]);
            }
            return changed;
        }

        /// <summary>
        /// Returns false and changes nothing when the point barely moves. Moving an anchor drags
        /// both of its handles by the same offset; moving a handle mirrors the opposite handle
        /// through their shared anchor, keeping that handle's length.
        /// </summary>
        private bool SetControlPointInternally(int index, Vector3 point)
        {
            var dir = point - points[index];
            if (dir.magnitude < float.Epsilon)
                return false;

            // Anchor: its handles move rigidly with it, so the curve shape near the anchor is
            // kept.
            if (index % 3 == 0)
            {
                if (index > 0)
                {
                    //If this is not the first point -> move handle2 of previous curve
                    points[index - 1] += dir;
                }
                if (index + 1 < points.Length)
                {
                    //If this is not the last point -> move handle1 of next curve
                    points[index + 1] += dir;
                }

                points[index] = point;
            }
            else if (index % 3 == 1 && index > 3)
            {
                // Handle after an interior anchor: index - 1 is the anchor and index - 2 the
                // handle before it, which is rotated to point opposite this one; index 1 is
                // excluded because the first anchor has no preceding handle.
                points[index] = point;

                var prevPoint = points[index - 1];
                var curDir = points[index] - prevPoint;
                var prevDir = points[index - 2] - prevPoint;
                var prevLength = prevDir.magnitude;
                prevDir = (-curDir).normalized * prevLength + prevPoint;

                points[index - 2] = prevDir;
            }
            else if (index % 3 == 2 && index < points.Length - 2)
            {
                // Handle before an interior anchor: mirrors the handle at index + 2 through anchor
                // index + 1; the last handle (points.Length - 2) is excluded because nothing
                // follows the final anchor.
                points[index] = point;

                var nextPoint = points[index + 1];
                var curDir = points[index] - nextPoint;
                var nextDir = points[index + 2] - nextPoint;
                var lendth = nextDir.magnitude;
                nextDir = (-curDir).normalized * lendth + nextPoint;

                points[index + 2] = nextDir;
            }
            else
            {
                // Handles next to the spline's end anchors are set with no mirroring.
                points[index] = point;
            }

            return true;
        }

        /// <summary>
        /// 7 points give (7 - 1) / 3 = 2 curves.
        /// </summary>
        public int CurveCount
        {
            get { return (points.Length - 1) / 3; }
        }

        /// <summary>
        /// Scales t by CurveCount and splits it into curve number and local parameter; with 2
        /// curves, t = 0.6 gives 1.2, so curve 1 (points 3 to 6) at local t 0.2. t &gt;= 1 is
        /// routed to the last curve at local 1 so the index never reaches past the end.
        /// </summary>
        public Vector3 GetLocalPoint(float t)
        {
            int i;
            if (t >= 1f)
            {
                t = 1f;
                i = points.Length - 4;
            }
            else
            {
                t = Mathf.Clamp01(t) * CurveCount;
                i = (int)t;
                t -= i;
                i *= 3;
            }
            return Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t);
        }

        public Vector3 GetLocalVelocity(float t)
        {
            int i;
            if (t >= 1f)
            {
                t = 1f;
                i = points.Length - 4;
            }
            else
            {
                t = Mathf.Clamp01(t) * CurveCount;
                i = (int)t;
                t -= i;
                i *= 3;
            }
            return Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t);
        }

        public Vector3 GetDirection(float t)
        {
            return GetLocalVelocity(t).normalized;
        }

        /// <summary>
        /// Splits the curve under t into two at that position, adding one anchor with two handles
        /// and one up vector, so CurveCount grows by one.
        /// </summary>
        public void InsertPoint(float t)
        {
            int i;
            if (t >= 1f)
            {
                t = 1f;
                i = points.Length - 4;
            }
            else
            {
                t = Mathf.Clamp01(t) * CurveCount;
                i = (int)t;
                t -= i;
                i *= 3;
            }

            Vector3 p0, p1, p2, p3, p4, p5, p6, p7;
            Bezier.SplitCubicBezier(
                points[i + 0],
                points[i + 1],
                points[i + 2],
                points[i + 3],
                t,
                out p0,
                out p1,
                out p2,
                out p3,
                out p4,
                out p5,
                out p6,
                out p7);

            // `up` is resized after `points`, so CurveCount already counts the new curve and `up`
            // gains exactly one slot.
            Array.Resize(ref points, points.Length + 3);
            Array.Resize(ref up, CurveCount + 1);
            // Moves everything from the old end anchor onward up by three, leaving slots i + 3 to
            // i + 5 free; the old end anchor lands at i + 6.
            for (int j = points.Length - 1; j >= i + 4; j--)
            {
                points[j] = points[j - 3];
            }
            for (int j = up.Length - 1; j > i / 3; j--)
            {
                up[j] = up[j - 1];
            }

            // p0 and p4 are not stored: points[i] stays as the start anchor, and the new anchor
            // goes to i + 3 as p3.
            points[i + 1] = p1;
            points[i + 2] = p2;
            points[i + 3] = p3;
            points[i + 4] = p5;
            points[i + 5] = p6;
            points[i + 6] = p7;
            // The new anchor copies the up vector of the split curve's start anchor.
            up[i / 3 + 1] = up[i / 3];
        }

        /// <summary>
        /// Deleting from the highest index down keeps lower curve indices valid while earlier
        /// removals shift the arrays; the caller's array is left sorted in descending order.
        /// </summary>
        public void DeleteCurves(int[] curveIndices)
        {
            // sort in descending order
            Array.Sort(curveIndices);
            Array.Reverse(curveIndices);

            foreach (var curveIndex in curveIndices)
            {
                DeleteCurveInternal(curveIndex);
            }
        }

        /// <summary>
        /// A single curve (4 points) is never removed, so the spline always keeps at least one
        /// curve.
        /// </summary>
        private void DeleteCurveInternal(int curveIndex)
        {
            // not enough curves exist
            if (points.Length <= 4)
                return;

            var pointIndex = curveIndex * 3;
            List<Vector3> pointList = new List<Vector3>(points);
            // Removes the anchor at 3k with the handles on either side, merging curve k-1 and
            // curve k into one; the first anchor, with no handle before it, goes with the two after it.
            pointList.RemoveRange(Mathf.Max(pointIndex - 1, 0), 3);
            points = pointList.ToArray();
            // The removed anchor's up goes with it.
            up = up.Where((u, k) => k != curveIndex).ToArray();
        }
    }
}
