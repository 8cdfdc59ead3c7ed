/*
 * Holds the five cup-winner achievements set in the inspector and publishes the enabled instance
 * through the static Instance field, which is null while no instance is enabled.
 * FormerlySerializedAs keeps values that were saved under the older "SG_"-prefixed field names.
 */
using UnityEngine;
using VALTERO.Achievements;

namespace SportGamesCollection
{
    public class CommonAchievementUnlocker : MonoBehaviour
    {
        public static CommonAchievementUnlocker Instance;

        [Header("Common Achievements")]
        [UnityEngine.Serialization.FormerlySerializedAs("SG_WoodCupWinner")]
        public Achievement WoodCupWinner;
        [UnityEngine.Serialization.FormerlySerializedAs("SG_IronCupWinner")]
        public Achievement IronCupWinner;
        [UnityEngine.Serialization.FormerlySerializedAs("SG_BronzeCupWinner")]
        public Achievement BronzeCupWinner;
        [UnityEngine.Serialization.FormerlySerializedAs("SG_SilverCupWinner")]
        public Achievement SilverCupWinner;
        [UnityEngine.Serialization.FormerlySerializedAs("SG_GoldCupWinner")]
        public Achievement GoldCupWinner;

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            Instance = null;
        }
    }
}
