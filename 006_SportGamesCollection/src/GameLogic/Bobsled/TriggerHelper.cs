/*
 * Forwards this object's trigger enter and exit callbacks to UnityEvents that listeners can
 * subscribe to.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SportGamesCollection.GameLogic.Bobsled
{
    public class TriggerHelper : MonoBehaviour
    {
        public class TriggerEvent
            : UnityEvent<Collider> { }

        public UnityEvent<Collider> TriggerEntered = new TriggerEvent();
        public UnityEvent<Collider> TriggerExit = new TriggerEvent();

        private void OnTriggerEnter(Collider other)
        {
            // Passes this object's own collider, not the one that entered, so listeners learn
            // which trigger fired.
            TriggerEntered.Invoke(GetComponent<Collider>());
        }


        private void OnTriggerExit(Collider other)
        {
            TriggerExit.Invoke(GetComponent<Collider>());
        }
    }
}
