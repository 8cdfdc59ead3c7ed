/*
 * Tests for the spline toolkit: editing a SoftwareSpline, the ReversedSpline view, the parameter
 * approximators, the radius and length calculators, the decorators, and the scene components
 * BSpline, SplinePositionedObject and SplineSegmentRepeatedObjects. Straight and QuarterCircle
 * build a new spline on every call, so a test can edit its own copy without touching another's.
 * Point arrays hold anchors at indices 0, 3, 6 and so on, with two handles between each pair, and
 * up holds one vector per anchor. The scene tests call Fresh.Start or EngineHost.Reset before they
 * create GameObjects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VALTERO.NodeBasedLevelEditing;
using Xunit;

namespace Tests.LevelEditing
{
    public class SplineTests
    {
        // Straight along z from 0 to 10 with handles at the thirds, so t is proportional to length.
        private static SoftwareSpline Straight()
        {
            return new SoftwareSpline
            {
                points = new[] { Vector3.zero, new Vector3(0, 0, 10 / 3f), new Vector3(0, 0, 20 / 3f), new Vector3(0, 0, 10) },
                up = new[] { Vector3.up, Vector3.up }
            };
        }

        // A quarter circle of radius 5 in the xy plane, from (5,0,0) to (0,5,0).
        private static SoftwareSpline QuarterCircle()
        {
            // Each handle lies on the tangent at its end, 0.5523 of the radius from its anchor, so
            // the cubic stays close to radius 5 but not exactly on it; the radius tests allow for
            // this.
            const float k = 5 * 0.5523f;
            return new SoftwareSpline
            {
                points = new[] { new Vector3(5, 0, 0), new Vector3(5, k, 0), new Vector3(k, 5, 0), new Vector3(0, 5, 0) },
                up = new[] { Vector3.forward, Vector3.forward }
            };
        }

        /// <summary>
        /// Compares by Euclidean distance rather than per component, and puts both vectors in the
        /// failure message.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
        {
            Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void EditingASoftwareSplineKeepsItsShape()
        {
            var spline = QuarterCircle();
            // Samples 11 parameters, 0 to 1 in steps of 0.1, as the reference shape before the
            // edit.
            var before = Enumerable.Range(0, 11).Select(i => spline.GetLocalPoint(i / 10f)).ToArray();

            // Splitting at 0.5 turns 4 points into 7 and adds an up entry for the new anchor at
            // index 3, while every sample must stay where it was.
            spline.InsertPoint(0.5f);
            Assert.Equal(2, spline.CurveCount);
            Assert.Equal(3, spline.up.Length);
            for (int i = 0; i <= 10; i++)
                Near(before[i], spline.GetLocalPoint(i / 10f));

            // Moving the middle anchor drags both of its handles along.
            var handles = new[] { spline.points[2], spline.points[4] };
            Assert.True(spline.SetControlPoint(3, spline.points[3] + Vector3.right));
            Near(handles[0] + Vector3.right, spline.points[2]);
            Near(handles[1] + Vector3.right, spline.points[4]);
            Assert.False(spline.SetControlPoint(3, spline.points[3]));

            // Moving a handle turns the opposite handle to stay in line, keeping its length.
            var opposite = (spline.points[2] - spline.points[3]).magnitude;
            // The handle at index 4 now points straight up from anchor 3, so handle 2 must point
            // straight down at its old length.
            spline.SetControlPoint(4, spline.points[3] + new Vector3(0, 2, 0));
            Near(spline.points[3] + new Vector3(0, -opposite, 0), spline.points[2]);
        }

        [Fact]
        public void DeletingACurveDropsTheRemovedAnchorsUp()
        {
            var spline = QuarterCircle();
            spline.InsertPoint(0.5f);
            // After the split, up index 2 belongs to the last anchor, so this sets the end's up to
            // +x.
            spline.SetCurveUp(2, Vector3.right);

            // Removing curve 1 drops points 4 to 6 and the middle anchor's up, leaving forward at
            // the start and right at the end.
            spline.DeleteCurves(new[] { 1 });

            Assert.Equal(4, spline.points.Length);
            Assert.Equal(new[] { Vector3.forward, Vector3.right }, spline.up);
            Near(Vector3.right, spline.GetLocalUp(1));

            // The first curve goes with its start anchor, and the second curve is left.
            var first = QuarterCircle();
            first.InsertPoint(0.5f);
            first.SetCurveUp(2, Vector3.right);
            // Points 3 to 6 make up the second curve, which is what should remain once curve 0 and
            // its start anchor are gone.
            var secondCurve = first.points.Skip(3).ToArray();
            first.DeleteCurves(new[] { 0 });
            Assert.Equal(secondCurve, first.points);
            Assert.Equal(new[] { Vector3.forward, Vector3.right }, first.up);
        }

        [Fact]
        public void ReversedSplineRunsFromTheEnd()
        {
            var inner = QuarterCircle();
            var reversed = new ReversedSpline(inner);

            // The reversed view maps t to 1 - t, so its start is the inner end; 0.3 pairs with 0.7
            // below.
            Near(inner.GetLocalPoint(1), reversed.GetLocalPoint(0));
            // Velocity and right both flip with the direction of travel, but up does not; velocity
            // gets a looser tolerance.
            Near(-inner.GetLocalVelocity(0.3f), reversed.GetLocalVelocity(0.7f), 0.05f);
            Near(-inner.GetLocalRight(0.3f), reversed.GetLocalRight(0.7f));
            Near(inner.GetLocalUp(0.3f), reversed.GetLocalUp(0.7f));
        }

        [Fact]
        public void ApproximatorsFindTheParameterAtADistance()
        {
            var spline = Straight();
            // On the 10-long straight spline t equals distance / 10, so 3 units from t = 0.1 is t
            // = 0.4, checked to two decimals.
            Assert.Equal(0.4f, new SplineTApproximatorBinarySearch(spline, 0.001f).ApproximateTForDistance(0.1f, 3), 2);
            Assert.Equal(0.4f, new SplineTApproximatorLinearSearch(spline, 10).ApproximateTForDistance(0.1f, 3), 2);
            // Past the end the linear search stops at 1.
            Assert.Equal(1f, new SplineTApproximatorLinearSearch(spline, 10).ApproximateTForDistance(0.5f, 8));

            // Steps of 3 along a length of 10 give t 0, 0.3, 0.6 and 0.9, then 1 for the shorter
            // last piece; rounding to hundredths removes the search error.
            var ts = ConstantStepSplineSubdivision.ComputeTForConstantStepSize(new SplineTApproximatorBinarySearch(spline, 0.001f), 3).ToArray();
            Assert.Equal(new[] { 0f, 0.3f, 0.6f, 0.9f, 1f }, ts.Select(t => Mathf.Round(t * 100) / 100));
        }

        [Fact]
        public void RadiusAndLengthOfACurve()
        {
            var circle = QuarterCircle();
            // Samples curve 0 only up to t = 0.95, and both bounds must bracket the radius of 5.
            new SplineRadiusCalculator().ComputeCurveRadii(circle, 0, 0.95f, out var min, out var max);
            // Three samples close together in float leave a few percent of noise.
            Assert.InRange(min, 4.5f, 5f);
            Assert.InRange(max, 5f, 5.5f);

            new SplineRadiusCalculator().ComputeCurveRadii(Straight(), 0, 1, out min, out max);
            // A straight line has no curvature, so its largest radius is infinite.
            Assert.Equal(float.PositiveInfinity, max);

            // A quarter of a circle of radius 5 is 2π·5/4 ≈ 7.854 long.
            Assert.InRange(new BSplineLengthCalculator().ComputeApproximateLength(circle, 0, 1), 7.84f, 7.87f);
            // Half of the straight spline, t 0.25 to 0.75, is 5 long.
            Assert.Equal(5f, new BSplineLengthCalculator().ComputeApproximateLength(Straight(), 0.25f, 0.75f, 0.3f), 3);
        }

        private sealed class ConstantOffset : ICenterOffsetComputator
        {
            /// <summary>
            /// Returns the same offset for every t, so the shifted path stays parallel to the
            /// original.
            /// </summary>
            public float ComputeOffset(float t) { return 2; }
        }

        [Fact]
        public void DecoratorsShiftTransformAndFlattenASpline()
        {
            var straight = Straight();
            // Cross(up, forward) is +x, so an offset of 2 moves the path to x = 2.
            var offset = new VariedOffsetSplineDecorator(straight, new ConstantOffset());
            Near(new Vector3(2, 0, 5), offset.GetLocalPoint(0.5f));
            // A constant sideways shift of a straight path leaves its velocity unchanged.
            Near(straight.GetLocalVelocity(0.5f), offset.GetLocalVelocity(0.5f));

            // Turning 90° about y maps (2, 0, 5) to (5, 0, -2) and +z to +x, and then the
            // translation lifts it by 1.
            var moved = new SplineTransformDecorator(offset, Matrix4x4.TRS(new Vector3(0, 1, 0), Quaternion.Euler(0, 90, 0), Vector3.one));
            Near(new Vector3(5, 1, -2), moved.GetLocalPoint(0.5f));
            Near(Vector3.right, moved.GetLocalVelocity(0.5f).normalized);

            var slope = Straight();
            // Moves the end and both handles up along the diagonal, so the slope is about 14.14
            // long, but flattened it is 10 long with world up.
            slope.points[3] = new Vector3(0, 10, 10);
            slope.points[2] = new Vector3(0, 20 / 3f, 20 / 3f);
            slope.points[1] = new Vector3(0, 10 / 3f, 10 / 3f);
            var flat = new FlattenedSplineDecorator(slope);
            Assert.Equal(10f, new BSplineLengthCalculator().ComputeApproximateLength(flat, 0, 1), 2);
            Assert.Equal(Vector3.up, flat.GetLocalUp(0.5f));
        }

        [Fact]
        public void ObjectPlacedByDistanceStandsThatFarAlongItsSpline()
        {
            Fresh.Start();
            var spline = new GameObject("track").AddComponent<BSpline>();
            // Straight is called twice here, so points and up come from separate instances.
            spline.points = Straight().points;
            spline.up = Straight().up;
            var placed = new GameObject("marker").AddComponent<SportGamesCollection.LevelEditing.SplinePositionedObject>();
            placed.transform.SetParent(spline.transform, false);

            placed.PositionOnSpline = new SportGamesCollection.LevelEditing.SplinePositionedObject.SplineRelativePosition
            {
                Positioning = SportGamesCollection.LevelEditing.SplinePositionedObject.SplineRelativePosition.PositionMode.Distance,
                PositionOnSpline = 2.5f
            };
            // The spline sits at the origin, so world z equals the distance along it.
            Assert.Equal(2.5f, placed.transform.position.z, 1);

            placed.PositionOnSpline = new SportGamesCollection.LevelEditing.SplinePositionedObject.SplineRelativePosition
            {
                Positioning = SportGamesCollection.LevelEditing.SplinePositionedObject.SplineRelativePosition.PositionMode.Distance,
                PositionOnSpline = -2.5f
            };
            // A negative distance counts back from the end: 10 - 2.5 = 7.5.
            Assert.Equal(7.5f, placed.transform.position.z, 1);
        }

        [Fact]
        public void RepeatedObjectsAreLaidOverTheirLengthAndFollowTheSpline()
        {
            Fresh.Start();
            var spline = new GameObject("track").AddComponent<BSpline>();
            // The spline is moved to x = 5, so one unit to its right is x = 6.
            spline.transform.position = new Vector3(5, 0, 0);
            spline.points = Straight().points;
            spline.up = Straight().up;
            var repeated = new GameObject("posts").AddComponent<SportGamesCollection.LevelEditing.SplineSegmentRepeatedObjects>();
            repeated.transform.SetParent(spline.transform, false);
            repeated.Prefab = new GameObject("post");
            // Three copies over a length of 4 are 2 apart: from z 2 they land at 2, 4 and 6, while
            // the Y offset curve lifts them to 0, 0.5 and 1.
            repeated.Count = 3;
            repeated.Length = 4;
            repeated.Offset.X = AnimationCurve.Linear(0, 1, 1, 1);
            repeated.Offset.Y = AnimationCurve.Linear(0, 0, 1, 1);

            // From 2 along the spline, 1 to its right and rising from 0 to 1 over the copies.
            ((SportGamesCollection.LevelEditing.ISplinePositionableObject)repeated).SplinePosition = 0.2f;
            Assert.Equal(3, repeated.transform.childCount);
            var first = repeated.transform.GetChild(0);
            Near(new Vector3(6, 0, 2), first.position);
            Near(new Vector3(6, 0.5f, 4), repeated.transform.GetChild(1).position);
            Near(new Vector3(6, 1, 6), repeated.transform.GetChild(2).position);
            Near(Vector3.forward, first.forward);

            // A changed spline moves the copies already laid.
            spline.SetControlPoint(0, new Vector3(0, 0, -10));
            Assert.Equal(3, repeated.transform.childCount);
            Assert.Same(first, repeated.transform.GetChild(0));
            Near(spline.GetPoint(0.2f) + Vector3.right, first.position);
        }

        private sealed class ChangeListener : MonoBehaviour
        {
            public readonly List<BSpline.SplineChangedArgs> Received = new List<BSpline.SplineChangedArgs>();
            /// <summary>
            /// Records each OnSplineChanged message that reaches this child, in order, so the test
            /// can inspect every change set.
            /// </summary>
            private void OnSplineChanged(BSpline.SplineChangedArgs args) { Received.Add(args); }
        }

        [Fact]
        public void BSplineTellsObjectsBelowItWhichCurvesChanged()
        {
            EngineHost.Reset();
            var go = new GameObject("spline");
            // The offset of 100 in z tells world-space GetPoint apart from the local getters.
            go.transform.position = new Vector3(0, 0, 100);
            var spline = go.AddComponent<BSpline>();
            var source = QuarterCircle();
            source.InsertPoint(0.5f);
            // Cloned so that the component's edits leave source unchanged as the reference shape.
            spline.points = (Vector3[])source.points.Clone();
            spline.up = (Vector3[])source.up.Clone();
            var child = new GameObject("child");
            child.transform.SetParent(go.transform, false);
            var listener = child.AddComponent<ChangeListener>();

            Near(new Vector3(0, 5, 100), spline.GetPoint(1));
            // Taken before the edits, so it should keep the old shape.
            var copy = spline.AsLocalSoftwareSpline;

            // Index 5 is a handle of the second curve only, so only curve 1 is flagged.
            Assert.True(spline.SetControlPoint(5, spline.points[5] + Vector3.up));
            var args = Assert.Single(listener.Received);
            Assert.True(args.IsCurveAffected(1));
            Assert.False(args.IsCurveAffected(0));

            // Anchor 3 is shared by both curves, so both are flagged.
            spline.SetControlPoint(3, spline.points[3] + Vector3.up);
            Assert.True(listener.Received[1].IsCurveAffected(0) && listener.Received[1].IsCurveAffected(1));
            // The copy handed to build jobs does not follow later edits.
            Near(source.GetLocalPoint(0.5f), copy.GetLocalPoint(0.5f));
            Near(source.GetLocalPoint(0.5f) + Vector3.up, spline.GetLocalPoint(0.5f));
        }
    }
}
