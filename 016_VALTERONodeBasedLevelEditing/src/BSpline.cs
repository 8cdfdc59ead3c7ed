using UnityEngine;
using VALTERO.NodeBasedLevelEditing.Connectors;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// Spline component: a chain of cubic Bezier curves in the object's local space, the scene
    /// twin of SoftwareSpline. Its ends may be attached to road connectors. Every change is
    /// broadcast as "OnSplineChanged" (with a SplineChangedArgs) to its GameObject and the objects
    /// below it, which position themselves on it.
    /// </summary>
    public class BSpline : MonoBehaviour, ISpline
    {
        /// <summary>
        /// Which curves a change touched.
        /// </summary>
        public struct SplineChangedArgs
        {
            public int FirstCurve;
            public int LastCurve;

            public bool IsCurveAffected(int curveIndex)
            {
                return curveIndex >= FirstCurve && curveIndex <= LastCurve;
            }
        }

        [SerializeField()]
        public Vector3[] points;

        [SerializeField()]
        public Vector3[] up;

        public Point StartAttachment;
        public Point EndAttachment;

        // The evaluation and editing rules are SoftwareSpline's; this view runs them on the
        // component's own arrays. It is replaced, never changed, so other threads may read it.
        private SoftwareSpline view;

        private SoftwareSpline View
        {
            get
            {
                var v = view;
                if (v == null || v.points != points || v.up != up)
                {
                    v = new SoftwareSpline { points = points, up = up };
                    view = v;
                }
                return v;
            }
        }

        public int CurveCount
        {
            get { return View.CurveCount; }
        }

        /// <summary>
        /// A copy of the curves in local space, safe to evaluate while this component changes
        /// (e.g. from build jobs).
        /// </summary>
        public SoftwareSpline AsLocalSoftwareSpline
        {
            get
            {
                return new SoftwareSpline
                {
                    points = (Vector3[])points.Clone(),
                    up = (Vector3[])up.Clone()
                };
            }
        }

        public Vector3 GetLocalPoint(float t) { return View.GetLocalPoint(t); }
        public Vector3 GetLocalVelocity(float t) { return View.GetLocalVelocity(t); }
        public Vector3 GetLocalRight(float t) { return View.GetLocalRight(t); }
        public Vector3 GetLocalUp(float t) { return View.GetLocalUp(t); }

        /// <summary>
        /// The point at t in world space.
        /// </summary>
        public Vector3 GetPoint(float t)
        {
            return transform.TransformPoint(GetLocalPoint(t));
        }

        /// <summary>
        /// Moves a control point as SoftwareSpline.SetControlPoint does; an anchor touches the
        /// curves on both sides, a handle its own curve and the one its mirrored handle is on.
        /// </summary>
        public bool SetControlPoint(int index, Vector3 point)
        {
            if (!View.SetControlPoint(index, point))
                return false;
            int curve = index / 3;
            bool secondHandle = index % 3 == 2;
            NotifyChanged(new SplineChangedArgs
            {
                FirstCurve = secondHandle ? curve : curve - 1,
                LastCurve = secondHandle ? curve + 1 : curve
            });
            return true;
        }

        private void NotifyChanged(SplineChangedArgs args)
        {
            BroadcastMessage("OnSplineChanged", args, SendMessageOptions.DontRequireReceiver);
        }
    }
}
