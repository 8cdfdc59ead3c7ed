using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing {

	/// <summary>This class represents a reversed spline.</summary>
	public class ReversedSpline : ISpline {
		private readonly ISpline inner;

		/// <summary>Initializes a new instance of this type.</summary>
		public ReversedSpline(ISpline inner) {
			this.inner = inner;
		}
		
		/// <summary>
		/// Parameters are mirrored as 1 - t, so t = 0 here is the inner path's end.
		/// </summary>
		public Vector3 GetLocalPoint(float t) { return inner.GetLocalPoint(1f-t); }
		/// <summary>
		/// Right and velocity flip sign with travel direction; up does not.
		/// </summary>
		public Vector3 GetLocalRight(float t) { return -inner.GetLocalRight(1f-t); }
		public Vector3 GetLocalUp(float t) { return inner.GetLocalUp(1f-t); }
		public Vector3 GetLocalVelocity(float t) { return -inner.GetLocalVelocity(1f-t); }
	}
}
