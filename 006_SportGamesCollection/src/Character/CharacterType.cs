/*
 * A ScriptableObject asset, created from the "Sport Games Collection/Character Type" menu. It
 * holds one character's gender and one prefab field each for the in-game view, the winner and each
 * athletics event.
 */
using UnityEngine;

namespace SportGamesCollection.Character
{
    [CreateAssetMenu(menuName = "Sport Games Collection/Character Type")]
    public class CharacterType : ScriptableObject
    {
        public GameObject CharacterInGamePrefab;
        public GameObject CharacterArcherPrefab;
        public GameObject CharacterJavelinThrowPrefab;
        public GameObject CharacterHammerThrowPrefab;
        public GameObject CharacterShotPutPrefab;
        public GameObject CharacterWeightliftingPrefab;
        public GameObject CharacterLongJumpPrefab;
        public GameObject CharacterHighJumpPrefab;
        public GameObject CharacterPoleVaultPrefab;
        public GameObject CharacterRunnerPrefab;
        public GameObject CharacterWinnerPrefab;

        public enum Gender
        {
            Male,
            Female,
        }

        public Gender CharacterGender;
    }
}
