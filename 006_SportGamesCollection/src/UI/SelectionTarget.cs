/*
 * Moves the current EventSystem selection onto a configured object, or clears it; both calls do
 * nothing when there is no current EventSystem.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace SportGamesCollection.UI
{
	#region using

	using JetBrains.Annotations;

	#endregion

	public class SelectionTarget : MonoBehaviour
	{
		#region Fields

		[FormerlySerializedAs("target")]
		public GameObject Target;

		#endregion

		#region Instance methods

		[UsedImplicitly]
		public void SelectTarget()
		{
			// Unity's overloaded bool check rejects a destroyed Target as well as a null one.
			if (!Target) return;
			var es = EventSystem.current;
			if (es != null) es.SetSelectedGameObject(Target.gameObject);
		}

		public static void UnSelect()
		{
			var es = EventSystem.current;
			if (es != null) es.SetSelectedGameObject(null);
		}

		#endregion
	}
}
