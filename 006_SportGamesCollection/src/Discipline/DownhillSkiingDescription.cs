/*
 * Downhill skiing discipline asset using a base scene plus one track scene per difficulty; it
 * reports this description class itself as its logic type.
 */
using UnityEngine;
using System;
using SportGamesCollection.Discipline;

namespace SportGamesCollection.Discipline
{
    [CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Winter/DownhillSkiing")]
    public class DownhillSkiingDescription : DifficultyDependentMultiSceneDisciplineDescription
    {
        public override Type DisciplineLogicType => typeof(DownhillSkiingDescription);
    }
}
