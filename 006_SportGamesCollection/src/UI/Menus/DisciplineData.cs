/*
 * Ties a UI object to the discipline description it represents.
 */
using UnityEngine;

namespace SportGamesCollection.UI.Menus
{
    public class DisciplineData : MonoBehaviour
    {
        public Discipline.DisciplineDescription Description;
    }
}
