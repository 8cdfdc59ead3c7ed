using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing {

	/// <summary>This class represents a road.</summary>
	public abstract class Road : MonoBehaviour {
		/// <summary>
		/// How many sides the road has.
		/// </summary>
		public abstract int SideCount { get; }
	}
}
