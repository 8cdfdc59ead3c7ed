/*
 * Lays out each child over the viewport of a reference camera, so split-screen HUDs line up with
 * their cameras. Child i uses camera i modulo the camera count. It takes that camera's normalized
 * rect in this rect's pixels and scales it by the mean of the rect's width and height, blended by
 * ScaleInfluence.
 */
namespace SportGamesCollection.UI.GameUI.Common
{
	using Camera;
	using UnityEngine;
	using UnityEngine.UI;

	[ExecuteInEditMode]
	public class SplitScreenCanvasLayout : LayoutGroup
	{
		public const float LOG_BASE = 2;
		public Camera[] referenceCameras;

		[Range(0, 1)]
		public float ScaleInfluence = 1f;

		/// <summary>
		/// Wraps with modulo, so extra children reuse cameras; an empty array makes the integer
		/// modulo throw.
		/// </summary>
		Camera GetCameraFor(int child)
		{
			return referenceCameras[child % referenceCameras.Length];
		}

		public override void CalculateLayoutInputVertical()
		{
		}

		Vector2 ComputeSizeForElement(int element)
		{
			var camRef = GetCameraFor(element);
			// Divides by the scale that SetLayoutVertical applies as localScale, so the child
			// still covers the camera area on screen. Example: a half-width, full-height camera
			// with ScaleInfluence 1 gives scale 0.75, so the logical width is 0.5 × width / 0.75.
			var scale = 1f / ComputeScaleForElement(element);
			return new Vector2(camRef.rect.width * rectTransform.rect.width * scale, camRef.rect.height * rectTransform.rect.height * scale);
		}

		float ComputeScaleForElement(int element)
		{
			var camRef = GetCameraFor(element);
			var lerpValue = Mathf.Lerp(camRef.rect.width, camRef.rect.height, 0.5f);
			return Mathf.Lerp(1f, lerpValue, ScaleInfluence);
		}

		Vector2 ComputePositionForElement(int element)
		{
			var camRef = GetCameraFor(element);
			var rect = camRef.rect;

			// Camera rect y grows upward, but this layout anchors at the top, so the top edge is
			// flipped; for example, yMax 0.5 places the child halfway down.
			var top = rect.yMax;
			top = 1 - top;
			top *= rectTransform.rect.height;
			return new Vector2(rect.xMin * rectTransform.rect.width, top);
		}

		public override void SetLayoutHorizontal()
		{
			// add all components to the tracker
			for (int i = 0; i < rectChildren.Count; i++)
			{
				var child = rectChildren[i];
				m_Tracker.Add(this, child, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDelta | DrivenTransformProperties.Scale | DrivenTransformProperties.Pivot);

				// A top-left anchor and pivot match the top-left offsets from
				// ComputePositionForElement.
				child.anchorMin = new Vector2(0f, 1f);
				child.anchorMax = new Vector2(0f, 1f);
				child.pivot = new Vector2(0f, 1f);

				child.sizeDelta = ComputeSizeForElement(i);
			}
		}

		public override void SetLayoutVertical()
		{
			for (int i = 0; i < rectChildren.Count; i++)
			{
				var child = rectChildren[i];
				m_Tracker.Add(this, child, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDelta | DrivenTransformProperties.Scale | DrivenTransformProperties.Pivot);

				var size = ComputeSizeForElement(i);
				var pos = ComputePositionForElement(i);
				var scale = ComputeScaleForElement(i);

				SetChildAlongAxis(child, 0, pos.x, size.x);
				SetChildAlongAxis(child, 1, pos.y, size.y);

				child.localScale = new Vector3(scale, scale, 1f);
			}
		}
	}
}
