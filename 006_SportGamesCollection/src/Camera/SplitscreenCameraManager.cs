using System;
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.Camera
{
    // This behaviour manages splitscreen players by taking the existing default camera and up to four splitscreen
    // cameras. We normally set up the cameras as children of the splitscreen camera manager, but don't have to.
    public class SplitscreenCameraManager : MonoBehaviour
    {
        public class LayoutChangedEvent : UnityEvent<SplitscreenCameraManager>
        {
        }

        public enum SplitscreenLayout
        {
            None = 0,
            OnePlayer = 1,
            TwoPlayers = 2,
            ThreePlayers = 3,
            FourPlayers = 4
        }

        /// <summary>
        /// Relies on the enum values being the player counts. A count above 4 gives an undefined
        /// layout, which DoChangeLayout rejects with an exception.
        /// </summary>
        public static SplitscreenLayout LayoutForPlayerCount(int playerCount)
        {
            return (SplitscreenLayout) playerCount;
        }

        // The default camera is enabled under SplitscreenLayout.None and can normally be used for the main menu.
        // Note that this doesn't have to be the main camera set up in the scene (tags, post process...)

        // We're using Viewport rects here and we may revisit this for some overlays.
        public UnityEngine.Camera DefaultCamera;
        public UnityEngine.Camera[] Cameras;

        [SerializeField] private SplitscreenLayout activeLayout;

        public LayoutChangedEvent OnLayoutChanged = new LayoutChangedEvent();

        public SplitscreenLayout ActiveLayout
        {
            get => activeLayout;
            set
            {
                // Assigning the same layout again does nothing. Use ChangeLayout to force a
                // re-apply.
                if (activeLayout != value)
                {
                    activeLayout = value;
                    ChangeLayout(activeLayout);
                }
            }
        }

        private void SetCameraViewport(UnityEngine.Camera c, Rect viewport)
        {
            c.rect = viewport;
        }

        public void ChangeLayout(SplitscreenLayout layout)
        {
            DoChangeLayout(layout);
            // The message goes to this GameObject's components before the event listeners run.
            SendMessage("SplitscreenLayoutChanged", SendMessageOptions.DontRequireReceiver);
            OnLayoutChanged.Invoke(this);
        }

        private void DoChangeLayout(SplitscreenLayout layout)
        {
            // Enable only as many cameras as necessary.
            for (int i = 0; i < Cameras.Length; ++i)
            {
                // Camera i is active only while i is less than the player count, so at least
                // (int)layout cameras are needed, and four for FourPlayers.
                Cameras[i].gameObject.SetActive(i < (int) layout);
            }

            DefaultCamera.gameObject.SetActive(layout == SplitscreenLayout.None);

            switch (layout)
            {
                case SplitscreenLayout.None:
                {
                    // Default camera is enabled.
                    break;
                }
                case SplitscreenLayout.OnePlayer:
                {
                    SetCameraViewport(Cameras[0], new Rect(0f, 0f, 1f, 1f));
                    break;
                }
                case SplitscreenLayout.TwoPlayers:
                {
                    // Player 1 takes the top half and player 2 the bottom half of the screen.
                    SetCameraViewport(Cameras[0], new Rect(0f, 0.5f, 1f, 0.5f));
                    SetCameraViewport(Cameras[1], new Rect(0f, 0f, 1f, 0.5f));
                    break;
                }
                case SplitscreenLayout.ThreePlayers:
                {
                    SetCameraViewport(Cameras[0], new Rect(0f, 0.5f, 0.5f, 0.5f));
                    SetCameraViewport(Cameras[1], new Rect(0.5f, 0.5f, 0.5f, 0.5f));
                    // The third player's view is centred in the bottom half. Example: x 0.25 with
                    // width 0.5 covers 0.25 to 0.75.
                    SetCameraViewport(Cameras[2], new Rect(0.25f, 0f, 0.5f, 0.5f));
                    break;
                }
                case SplitscreenLayout.FourPlayers:
                {
                    SetCameraViewport(Cameras[0], new Rect(0f, 0.5f, 0.5f, 0.5f));
                    SetCameraViewport(Cameras[1], new Rect(0.5f, 0.5f, 0.5f, 0.5f));
                    SetCameraViewport(Cameras[2], new Rect(0f, 0f, 0.5f, 0.5f));
                    SetCameraViewport(Cameras[3], new Rect(0.5f, 0f, 0.5f, 0.5f));
                    break;
                }
                default:
                    {
                        throw new ArgumentOutOfRangeException(nameof(layout), layout, null);
                    }
            }
        }

        #region editor debugging

        private void OnValidate()
        {
            // In play mode, changes made in the inspector also notify listeners. In edit mode,
            // only the cameras are updated.
            if (Application.isPlaying)
            {
                ChangeLayout(activeLayout);
            }
            else
            {
                DoChangeLayout(activeLayout);
            }
        }

        #endregion
    }
}
