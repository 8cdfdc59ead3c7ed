/*
 * Keeps Count children made from Prefab and sets their poses along the nearest BSpline in itself
 * or its parents. Writing SplinePosition through the interface or receiving OnSplineChanged
 * re-lays them through TweakChilds(false), which rebuilds only when the child count is off;
 * TweakChilds(true) forces a rebuild. In play mode OnEnable activates every child.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using VALTERO.NodeBasedLevelEditing;

namespace SportGamesCollection.LevelEditing
{
  /// <summary>
  /// Editor helper that lays Count copies of Prefab over Length along the spline, with a
  /// per-copy Offset curve.
  /// </summary>
  [ExecuteInEditMode]
  [SelectionBase]
  public class SplineSegmentRepeatedObjects : MonoBehaviour, ISplinePositionableObject
  {
    public GameObject Prefab;

    public float PositionOnSpline;
    public float Length = 10;
    public int Count = 1;
    public XYZAnimationCurve Offset = XYZAnimationCurve.Zero;

    public ISpline RootSpline
    {
      get
      {
        var bsplines = GetComponentsInParent<BSpline>(true);
        BSpline bspline = null;
        if (bsplines != null && bsplines.Length > 0)
          bspline = bsplines[0];

        return bspline == null ? null : new SplineTransformDecorator(bspline, bspline.transform.localToWorldMatrix);
      }
    }

    float ISplinePositionableObject.SplinePosition
    {
      get
      {
        return PositionOnSpline;
      }
      set
      {
        PositionOnSpline = value;
        InstanceTweakChilds();
      }
    }

    [UsedImplicitly]
    private void OnSplineChanged()
    {
      InstanceTweakChilds();
    }

    private void InstanceTweakChilds()
    {
      TweakChilds();
    }

    void OnEnable()
    {
      if (Application.isPlaying)
      {
        for (int i = 0; i < transform.childCount; ++i)
        {
          transform.GetChild(i).gameObject.SetActive(true);
        }

      }
    }

    private void TweakChilds()
    {
      TweakChilds(false);
    }

    public void TweakChilds(bool rebuild)
    {
      var spline = RootSpline;
      if (spline == null)
        return;

      // On a rebuild every child is destroyed, including any not made from Prefab, and Count fresh
      // copies are made; Count 0 leaves none.
      if (rebuild || transform.childCount != Count)
      {
        // Runs backward because DestroyImmediate removes a child at once, which shifts the later
        // indices.
        for (int i = transform.childCount - 1; i >= 0; --i)
          DestroyImmediate(transform.GetChild(i).gameObject);
        for (int i = 0; i < Count; ++i)
          Instantiate(Prefab, transform);
      }

      // Copy i lies i / (Count - 1) of the way over Length (a single copy at the start), measured
      // from PositionOnSpline; its Offset is taken at that same fraction, in the spline's frame
      // (x right, y up, z forward), in world space as RootSpline is.
      ITransformedOffsetComputator offset = new AnimatedTransformedOffset(Offset);
      for (int i = 0; i < Count; ++i)
      {
        // Count 5 and Length 10 put copies at distances 0, 2.5, 5, 7.5 and 10 from
        // PositionOnSpline, with offsets read at 0, 0.25, 0.5, 0.75 and 1.
        float fraction = Count > 1 ? (float)i / (Count - 1) : 0f;
        float t = new SplineTApproximatorBinarySearch(spline).ApproximateTForDistance(PositionOnSpline, Length * fraction);
        var forward = spline.GetLocalVelocity(t).normalized;
        var right = spline.GetLocalRight(t).normalized;
        var up = spline.GetLocalUp(t).normalized;
        var o = offset.ComputeOffset(fraction);
        // Every copy faces along the spline tangent with spline up; the Offset curves move copies
        // but never turn them.
        transform.GetChild(i).SetPositionAndRotation(spline.GetLocalPoint(t) + o.x * right + o.y * up + o.z * forward,
          Quaternion.LookRotation(forward, up));
      }
    }

    [Serializable]
    public struct XYZAnimationCurve
    {
      public AnimationCurve X;
      public AnimationCurve Y;
      public AnimationCurve Z;

      [Pure]
      public Vector3 Evaluate(float t)
      {
        return new Vector3(X.Evaluate(t), Y.Evaluate(t), Z.Evaluate(t));
      }

      /// <summary>
      /// Built anew on each access, so each user gets separate curves, flat at 0 over 0..1, and the
      /// default adds no offset.
      /// </summary>
      public static XYZAnimationCurve Zero => new XYZAnimationCurve()
      {
        X = AnimationCurve.Linear(0, 0, 1, 0),
        Y = AnimationCurve.Linear(0, 0, 1, 0),
        Z = AnimationCurve.Linear(0, 0, 1, 0),
      };
    }

    /// <summary>
    /// Adapts the curve triple to ITransformedOffsetComputator; t is the copy's fraction.
    /// </summary>
    class AnimatedTransformedOffset : ITransformedOffsetComputator
    {
      private readonly XYZAnimationCurve offset;

      public AnimatedTransformedOffset(XYZAnimationCurve offset)
      {
        this.offset = offset;
      }

      public Vector3 ComputeOffset(float t)
      {
        return offset.Evaluate(t);
      }
    }
  }
}
