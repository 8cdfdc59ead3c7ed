/*
 * Counts nested saving operations through a scene singleton and drives a saving indicator from
 * that count. BeginSaving and FinishSaving adjust the counter. The show event fires when the count
 * rises from zero and the hide event when it returns to zero. Every change also writes the count
 * to the Animator's SavingOperations integer. Awake must have set Instance before any static call.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.UI
{
    public class SavingScreen : MonoBehaviour
    {
        public static SavingScreen Instance { get; private set; }

        public Animator StateMachine;

        public static readonly UnityEvent OnShowSavingScreen = new UnityEvent();
        public static readonly UnityEvent OnHideSavingScreen = new UnityEvent();

        /// <summary>
        /// Hash computed once in Awake, so the setter does not look up the parameter name on each
        /// change.
        /// </summary>
        private int savingOperationsParameterId;
        private int savingOperationsCount = 0;

        public static void BeginSaving(string tag)
        {
            SavingScreen.Instance.SavingOperations += 1;
        }

        public static void FinishSaving(string tag)
        {
            SavingScreen.Instance.SavingOperations -= 1;
        }

        public static bool IsSaving
        {
            get
            {
                return SavingScreen.Instance.SavingOperations > 0;
            }
        }

        private int SavingOperations
        {
            get { return savingOperationsCount; }
            set
            {
                var oldValue = savingOperationsCount;
                savingOperationsCount = value;

                // Only crossings of zero raise events: 0 to 1 shows, 1 to 2 raises nothing, and 1
                // to 0 hides.
                if (value == 0 && oldValue > 0)
                {
                    OnHideSavingScreen.Invoke();
                } else if (value > 0 && oldValue == 0)
                {
                    OnShowSavingScreen.Invoke();
                }

                // Written on every change, so the Animator always holds the current count.
                this.StateMachine.SetInteger(this.savingOperationsParameterId, this.savingOperationsCount);
            }
        }

        void Awake()
        {
            SavingScreen.Instance = this;
            this.savingOperationsParameterId = Animator.StringToHash("SavingOperations");
        }

        private void OnDestroy()
        {
            SavingScreen.Instance = null;
        }
    }
}
