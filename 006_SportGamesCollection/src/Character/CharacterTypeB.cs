/*
 * Like CharacterType, but discipline prefabs are an array of discipline-and-prefab pairs, so a
 * discipline can be added in the asset without adding a field.
 */
using UnityEngine;

namespace SportGamesCollection.Character
{
    [CreateAssetMenu(menuName = "Sport Games Collection/Character TypeB")]
    public class CharacterTypeB : ScriptableObject
    {
        [System.Serializable]
        public struct DisciplineAthletes
        {
            public SportGamesCollection.Discipline.DisciplineDescription Discipline;
            public GameObject AthletePrefab;
        }
        
        public DisciplineAthletes[] ListOfDisciplineAthletes;
        
        public GameObject WinnerPrefab;
        public GameObject InGamePrefab;

        public enum Gender
        {
            Male,
            Female,
        }

        public Gender CharacterGender;

    }
}
