/*
 * Enables the version overlay only while the static AlwaysDisplayVersionOverlay flag, which is
 * exposed as a tweakable, is true. The most recently awakened instance is kept statically. That
 * lets a change to the flag update it at once.
 */
using UnityEngine;
using VALTERO.Tweaking;
using VALTERO.Versioning;

namespace SportGamesCollection.UI
{
	public class ConditionalGameVersionOverlayDisplay : MonoBehaviour
	{
		private static ConditionalGameVersionOverlayDisplay theOverlay;

		public GameVersionOverlay Overlay;

		[TweakableItemBoolean("AlwaysDisplayVersionOverlay", DefaultBooleanNames.TrueFalse)]
		public static bool AlwaysDisplayVersionOverlay
		{
			get
			{
				return alwaysDisplayVersionOverlay;
			}
			set
			{
				alwaysDisplayVersionOverlay = value;
				if ((bool)theOverlay)
				{
					theOverlay.UpdateVisibility();
				}
			}
		}

		private void Awake()
		{
			theOverlay = this;
			UpdateVisibility();
		}

		private void UpdateVisibility()
		{
			Overlay.enabled = alwaysDisplayVersionOverlay;
		}

		private void OnValidate()
		{
			// In the editor, fills an unassigned Overlay from the same GameObject.
			if (!Overlay)
			{
				Overlay = GetComponent<GameVersionOverlay>();
			}
		}

		private static bool alwaysDisplayVersionOverlay = false;
	}
}
