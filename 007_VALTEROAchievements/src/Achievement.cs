/*
 * Editor-created asset that describes one achievement for the achievement backends.
 */
using System;
using UnityEngine;

namespace VALTERO.Achievements
{
    [CreateAssetMenu(menuName = "VALTERO/Achievements/Achievement", fileName = "achievement.asset")]
    public class Achievement : ScriptableObject
    {
        /// <summary>
        /// Key that the backends use to record and report an unlock.
        /// </summary>
        public string Id;

        [Space]
        public String DescriptiveName;
        public String DescriptiveDescription;
    }
}
