/*
 * Passes a button's difficulty data to a receiver when the EventSystem selects it, but only while
 * the connected button is interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SportGamesCollection.UI.Menus
{
    public class DifficultOnSelect : MonoBehaviour, ISelectHandler
    {
        public DifficultData Difficult;
        public DifficultOnSelectReceiver Receiver;
        public Button ConnectedButton;

        public void OnSelect(BaseEventData eventData)
        {
            // A locked, non-interactable button reports nothing, so the receiver's display stays
            // unchanged.
            if (Receiver != null && ConnectedButton != null && ConnectedButton.interactable)
            {
                Receiver.OnSelectDifficult(Difficult);
            }
        }
    }
}
