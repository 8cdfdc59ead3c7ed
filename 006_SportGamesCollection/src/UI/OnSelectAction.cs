/*
 * Exposes a UnityEvent that runs when the EventSystem selects this object, or when code calls
 * OnSelect directly with null data, as MainMenuController does.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SportGamesCollection.UI
{

    public class OnSelectAction : MonoBehaviour, ISelectHandler
    {
        public UnityEvent OnSelectEvent;

        public void OnSelect(BaseEventData eventData)
        {
            this.OnSelectEvent.Invoke();
        }
    }

}
