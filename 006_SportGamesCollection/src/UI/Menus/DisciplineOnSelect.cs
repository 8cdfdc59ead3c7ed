/*
 * Passes a discipline button's data to its receiver when the EventSystem selects it; with no
 * receiver set, the selection is ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SportGamesCollection.UI.Menus
{
    public class DisciplineOnSelect : MonoBehaviour, ISelectHandler
    {
        public DisciplineData Discipline;
        public DisciplineOnSelectReceiver Receiver;

        public void OnSelect(BaseEventData eventData)
        {
            if (Receiver != null)
            {
                Receiver.OnSelectDiscipline(Discipline);
            }
        }
    }
}
