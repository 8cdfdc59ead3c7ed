/*
 * Each time this object is enabled, it hands the scene's BobsledRunningUIController its own
 * transform as the start position, along with its start-jump, red-line and finish colliders. If no
 * controller exists, nothing happens. The start point enabled most recently is the one used.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Bobsled
{
    public class BobsledStartPoint : MonoBehaviour
    {
        public Collider StartJumpingCollider;
        public Collider RedLineCollider;
        public Collider FinishLineCollider;
        private void OnEnable()
        {
            BobsledRunningUIController runningUIController = FindObjectOfType<BobsledRunningUIController>();
            if (runningUIController != null)
            {
                runningUIController.StartPosition = this.transform;
                runningUIController.StartJumpingCollider = StartJumpingCollider;
                runningUIController.RedLineCollider = RedLineCollider;
                runningUIController.FinishCollider = FinishLineCollider;
            }
        }
    }
}
