/*
 * Places its GameObject on the nearest BSpline in itself or its parents, at a spline t or at a
 * distance, with an offset and a facing. Setting PositionOnSpline or receiving OnSplineChanged
 * reruns Apply, which takes the pose from the static ComputePositionOnSpline. Through
 * ISplinePositionableObject only Percentage mode is visible: Distance mode reads as 0, and writing
 * switches the object to Percentage.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using VALTERO.NodeBasedLevelEditing;

namespace SportGamesCollection.LevelEditing
{
  [ExecuteInEditMode]
  [SelectionBase]
  public class SplinePositionedObject : MonoBehaviour, ISplinePositionableObject
  {
    [FormerlySerializedAs("PositionOnSpline")]
    [SerializeField]
    private SplineRelativePosition positionOnSpline;
    public ISpline RootSpline
    {
      get
      {
        // Includes inactive objects and this object itself; the first result is the nearest, so a
        // BSpline here wins over a parent's.
        var bsplines = GetComponentsInParent<BSpline>(true);
        BSpline bspline = null;
        if (bsplines != null && bsplines.Length > 0)
          bspline = bsplines[0];

        return bspline == null ? null : new SplineTransformDecorator(bspline, bspline.transform.localToWorldMatrix);
      }
    }

    public SplineRelativePosition PositionOnSpline
    {
      get
      {
        return positionOnSpline;
      }
      set
      {
        positionOnSpline = value;
        Apply(positionOnSpline);
      }
    }

    float ISplinePositionableObject.SplinePosition
    {
      get
      {
        return positionOnSpline.Positioning == SplineRelativePosition.PositionMode.Percentage
          ? positionOnSpline.PositionOnSpline
          : 0f;
      }
      set
      {
        positionOnSpline.PositionOnSpline = value;
        positionOnSpline.Positioning = SplineRelativePosition.PositionMode.Percentage;
      }
    }

    [UsedImplicitly]
    private void OnSplineChanged()
    {
      Apply(PositionOnSpline);
    }

    [Serializable]
    public struct SplineRelativePosition
    {
      public PositionMode Positioning;

      public FacingMode Facing;

      public float PositionOnSpline;
      public Vector3 LocalSplineSpaceOffset;
      public Vector3 LocalRotationOffset;
      
      public enum FacingMode
      {
        FollowSpline,
        FollowSplineHorizontally,
        ManualFacing,
      }

      public enum PositionMode
      {
        Percentage,
        Distance
      }
    }

    protected virtual void Apply(SplineRelativePosition splinePosition)
    {
      var spline = RootSpline;
      // With no BSpline found, the transform is left as it is.
      if (spline == null)
        return;

      ComputePositionOnSpline(splinePosition, spline, out var finalPosition, out var baseRotation);

      transform.SetPositionAndRotation(finalPosition, baseRotation);
    }

    protected static void ComputePositionOnSpline(SplineRelativePosition splinePosition, ISpline spline, out Vector3 finalPosition, out Quaternion baseRotation)
    {
      // In Percentage mode the stored value goes to the spline unchanged as t.
      float t = splinePosition.PositionOnSpline;

      if (splinePosition.Positioning == SplineRelativePosition.PositionMode.Distance)
      {
        // A negative distance is measured on a reversed wrapper; spline is replaced, so the point,
        // axes and facing below also come from the reversed spline.
        if (splinePosition.PositionOnSpline < 0)
        {
          spline = new ReversedSpline(spline);
        }

        t = new SplineTApproximatorBinarySearch(spline).ApproximateTForDistance(0, splinePosition.PositionOnSpline);
      }

      var position = spline.GetLocalPoint(t);

      var forward = spline.GetLocalVelocity(t).normalized;
      var right = spline.GetLocalRight(t).normalized;
      var up = spline.GetLocalUp(t).normalized;

      // The offset is in the spline's frame at t: x along right, y along up, z along forward.
      finalPosition = position +
        splinePosition.LocalSplineSpaceOffset.x * right +
        splinePosition.LocalSplineSpaceOffset.y * up +
        splinePosition.LocalSplineSpaceOffset.z * forward;

      baseRotation = Quaternion.identity;

      if (splinePosition.Facing == SplineRelativePosition.FacingMode.FollowSpline)
      {
        baseRotation = Quaternion.LookRotation(forward, up);
      }
      else if (splinePosition.Facing == SplineRelativePosition.FacingMode.FollowSplineHorizontally)
      {
        // Drops the tangent's vertical part and uses world up, which keeps the object upright on
        // slopes; ManualFacing keeps identity.
        baseRotation = Quaternion.LookRotation(Vector3.Scale(forward, new Vector3(1, 0, 1)), Vector3.up);
      }

      // Multiplied on the right, so LocalRotationOffset turns about the base rotation's own axes.
      baseRotation =  baseRotation*Quaternion.Euler(splinePosition.LocalRotationOffset);
    }

    void OnValidate()
    {
    }
  }
}
