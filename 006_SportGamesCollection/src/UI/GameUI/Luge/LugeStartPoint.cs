/*
 * When enabled, it passes its own transform and its finish collider to the scene's
 * LugeRunningUIController, which places athletes there and listens for the finish.
 */
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Luge
{
    public class LugeStartPoint : MonoBehaviour
    {
        public Collider FinishLineCollider;

        private void OnEnable()
        {
            LugeRunningUIController runningUIController = FindObjectOfType<LugeRunningUIController>();
            if (runningUIController != null)
            {
                runningUIController.StartPosition = transform;
                runningUIController.FinishCollider = FinishLineCollider;
            }
        }
    }
}
