/*
 * Counts fade requests through a scene singleton and lets callers wait on the fade animation. Each
 * change to the count is written to the Animator's FadingOperations integer. Animation events
 * report when the screen has become opaque or transparent. WaitForFadeOut adds a request and
 * yields until opaque, and WaitForFadeIn removes one and yields until transparent, so the two pair
 * up around work hidden behind the fade.
 */
using System.Collections;
using UnityEngine;

namespace SportGamesCollection.UI
{
    public class ScreenFader : MonoBehaviour
    {
        public static ScreenFader Instance { get; private set; }

        public Animator StateMachine;

        private int fadingOperationsParameterId;
        private int fadingOperationsCount = 0;
        /// <summary>
        /// Changed only by the two animation event methods, so the wait loops depend on those
        /// events being raised.
        /// </summary>
        private bool isOpaque;

        public static void BeginFade(string tag)
        {
            ScreenFader.Instance.FadeOperations += 1;
        }

        public static void EndFade(string tag)
        {
            ScreenFader.Instance.FadeOperations -= 1;
        }

        public static IEnumerator WaitForFadeOut(string tag)
        {
            ScreenFader.Instance.FadeOperations += 1;

            while (!Instance.isOpaque)
            {
                yield return null;
            }
        }

        public static IEnumerator WaitForFadeIn(string tag)
        {
            // Lowers the count before waiting, reversing the increment made by WaitForFadeOut.
            ScreenFader.Instance.FadeOperations -= 1;

            while (Instance.isOpaque)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Waits for opacity without changing the count, for callers that did not request the fade.
        /// </summary>
        public static IEnumerator WaitForScreenFade()
        {
            while (!Instance.isOpaque)
            {
                yield return null;
            }
        }

        public static bool IsFading
        {
            get
            {
                return ScreenFader.Instance.FadeOperations > 0;
            }
        }

        private int FadeOperations
        {
            get { return fadingOperationsCount; }
            set
            {
                fadingOperationsCount = value;

                this.StateMachine.SetInteger(this.fadingOperationsParameterId, this.fadingOperationsCount);
            }
        }

        void Awake()
        {
            Instance = this;
            fadingOperationsParameterId = Animator.StringToHash("FadingOperations");
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public void AnimationEventIsOpaque()
        {
            // Setting this ends the loops in WaitForFadeOut and WaitForScreenFade.
            this.isOpaque = true;
        }

        public void AnimationEventIsTransparent()
        {
            // Clearing this ends the loop in WaitForFadeIn.
            this.isOpaque = false;
        }
    }

}
