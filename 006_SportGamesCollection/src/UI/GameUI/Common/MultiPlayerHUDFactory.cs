/*
 * Clones a HUD template once per split-screen player and places the clones under a
 * SplitScreenCanvasLayout that follows the split-screen cameras. Setup gives the layout one
 * reference camera per player and then destroys the template, so it works once per template. While
 * enabled, the factory listens for split-screen layout changes and forces a layout rebuild on each
 * one.
 */
using SportGamesCollection.Camera;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.Common
{
	[RequireComponent(typeof(Canvas))]
	public class MultiPlayerHUDFactory : MonoBehaviour
	{

		public GameObject HUDRoot;
		public SplitScreenCanvasLayout InstanceRoot;
		GameObject[] instances;

		private SplitscreenCameraManager splitscreenManager;

		public GameObject[] Setup(int players)
		{
			instances = new GameObject[players];

			// The factory is inactive while clones are added; reactivating it runs OnEnable again,
			// which finds the camera manager again and rebuilds the layout.
			gameObject.SetActive(false);

			InstanceRoot.referenceCameras = new UnityEngine.Camera[players];

			for (int i = 0; i < players; i++)
			{
				// splitscreenManager is set in OnEnable, so Setup needs this component to have
				// been enabled once and the manager to have at least one camera per player. Camera
				// i pairs with HUD child i.
				InstanceRoot.referenceCameras[i] = splitscreenManager.Cameras[i];

				instances[i] = Instantiate(HUDRoot);

				// Instantiate without a parent puts the clone in the active scene; this moves it
				// into the template's scene.
				SceneManager.MoveGameObjectToScene(instances[i], HUDRoot.scene);

				instances[i].transform.SetParent(InstanceRoot.GetComponent<RectTransform>());
				// SetParent keeps the world transform by default, so the scale is reset to one
				// after reparenting.
				instances[i].transform.localScale = Vector3.one;

				//Destroy the canvas scaler in instances to prelieve issues on some resolutions (canvas scaler bug of Unity)
				CanvasScaler tempScaler = instances[i].GetComponent<CanvasScaler>();
				if (tempScaler != null)
					DestroyImmediate(tempScaler);
			}

			DestroyImmediate(HUDRoot);

			gameObject.SetActive(true);

			LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

			return instances;
		}

		private void OnEnable()
		{
			splitscreenManager = FindObjectOfType<SplitscreenCameraManager>();

			splitscreenManager.OnLayoutChanged.AddListener(OnSplitscreenLayoutChanged);

			LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
		}

		private void OnSplitscreenLayoutChanged(SplitscreenCameraManager manager)
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
		}

		private void OnDisable()
		{
			splitscreenManager.OnLayoutChanged.RemoveListener(OnSplitscreenLayoutChanged);
		}

		private void OnValidate()
		{
			if (GetComponent<Canvas>() == null)
			{
				Debug.LogError("Missing canvas on HUD factory");
			}
			if(InstanceRoot == null)
			{
				Debug.LogError("Missing InstanceRoot reference on HUD factory");
			}
		}
	}
}
