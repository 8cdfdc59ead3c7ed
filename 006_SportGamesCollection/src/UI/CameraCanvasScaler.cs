/*
 * A CanvasScaler that measures against the camera's viewport rectangle instead of the full screen
 * when the canvas renders in screen-space-camera mode. The match-width-or-height mode interpolates
 * in base-2 log space. For example, halfway between ratios 2 and 0.5 gives 1 rather than the
 * linear 1.25.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI
{
	public class CameraCanvasScaler : CanvasScaler
	{
		public const float LOG_BASE = 2f;

		private Canvas canvas;

		protected override void OnEnable()
		{
			canvas = GetComponent<Canvas>();
			base.OnEnable();
		}

		protected override void HandleScaleWithScreenSize()
		{
			Vector2 vector = new Vector2(Screen.width, Screen.height);
			if (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera != null)
			{
				// The viewport rect is normalized, so a camera covering the left half (width 0.5)
				// of a 1920-pixel screen yields 960.
				vector.x *= canvas.worldCamera.rect.width;
				vector.y *= canvas.worldCamera.rect.height;
			}
			float d = 0f;
			switch (m_ScreenMatchMode)
			{
			case ScreenMatchMode.MatchWidthOrHeight:
			{
				float a = Mathf.Log(vector.x / m_ReferenceResolution.x, LOG_BASE);
				float b = Mathf.Log(vector.y / m_ReferenceResolution.y, LOG_BASE);
				float t = Mathf.Lerp(a, b, m_MatchWidthOrHeight);
				d = Mathf.Pow(LOG_BASE, t);
				break;
			}
			case ScreenMatchMode.Expand:
				// Expand takes the smaller ratio and Shrink the larger; e.g. ratios 1.5 and 2 give
				// 1.5 and 2 respectively.
				d = Mathf.Min(vector.x / m_ReferenceResolution.x, vector.y / m_ReferenceResolution.y);
				break;
			case ScreenMatchMode.Shrink:
				d = Mathf.Max(vector.x / m_ReferenceResolution.x, vector.y / m_ReferenceResolution.y);
				break;
			}
			SetScaleFactor(d);
			SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
		}
	}
}
