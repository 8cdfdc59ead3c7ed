/*
 * Base for components that react when a difficulty button gets selected.
 */
using UnityEngine;

namespace SportGamesCollection.UI.Menus
{
    public abstract class DifficultOnSelectReceiver : MonoBehaviour
    {
        public abstract void OnSelectDifficult(DifficultData data);
    }
}
