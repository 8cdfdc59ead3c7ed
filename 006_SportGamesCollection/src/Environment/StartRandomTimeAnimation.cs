/*
 * On every enable, advances the attached Animator by a random time between MinWaitTime and
 * MaxWaitTime seconds, so copies of the same animation fall out of step.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace SportGamesCollection.Environment
{
    public class StartRandomTimeAnimation : MonoBehaviour
    {
        [FormerlySerializedAs("minWaitTime")]
        public float MinWaitTime = 0f;

        [FormerlySerializedAs("maxWaitTime")]
        public float MaxWaitTime = 1f;
        public bool UseAlternative = false;

        public StartRandomTimeAnimation()
        {
        }

        private void OnEnable()
        {
            Animator animator = GetComponent<Animator>();
            // With the defaults, the offset lies between 0 and 1 second.
            animator.Update(Random.Range(MinWaitTime, MaxWaitTime));
        }
    }
}
