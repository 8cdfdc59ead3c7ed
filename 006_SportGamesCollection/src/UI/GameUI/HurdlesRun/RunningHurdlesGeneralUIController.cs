/*
 * Extends the general running UI with a stamina bar and a jump prompt. It sets an Image fill and
 * animator booleans. Enable shows the stopwatch but keeps stamina hidden until EnableStamina is
 * called.
 */
using SportGamesCollection.UI.GameUI.Running;
using SportGamesCollection.GameLogic.Running;
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.GameUI.HurdlesRun
{

    /// <summary>
    /// generic running UI controller
    /// </summary>
    public class RunningHurdlesGeneralUIController : RunningGeneralUIController
    {
        public Image StaminaFill;

        public void UpdateStamina(float normalizedStamina, bool isBoosting)
        {
            // Expects stamina normalized to 0..1, the range of an Image fill amount.
            StaminaFill.fillAmount = normalizedStamina;
            Animator.SetBool("StaminaBoosting", isBoosting);
            // Reports depletion only at zero or below, so a bar that is nearly empty still shows
            // as not depleted.
            Animator.SetBool("StaminaDepleted", normalizedStamina <= 0);
        }

        public void SetJumpState(bool state)
        {
            Animator.SetBool("EnableJump", state);
        }

        public override void Enable()
        {
            Animator.SetBool("EnableStopwatch", true);
            // Stamina stays hidden on enable and is revealed only by a separate EnableStamina
            // call.
            Animator.SetBool("EnableStamina", false);
        }

        public override void Disable()
        {
            Animator.SetBool("EnableStopwatch", false);
            Animator.SetBool("EnableStamina", false);
        }

        public void EnableStamina()
        {
            Animator.SetBool("EnableStamina", true);
        }
    }
}
