/*
 * Base for components that react when a discipline button gets selected.
 */
using UnityEngine;

namespace SportGamesCollection.UI.Menus
{
    public abstract class DisciplineOnSelectReceiver : MonoBehaviour
    {
        public abstract void OnSelectDiscipline(DisciplineData data);
    }
}
