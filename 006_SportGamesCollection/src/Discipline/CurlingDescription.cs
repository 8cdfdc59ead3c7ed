/*
 * Curling discipline asset using a base scene plus a per-difficulty track scene; it reports its
 * own class as its logic type.
 */
using System;
using UnityEngine;

namespace SportGamesCollection.Discipline
{
    [CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Winter/Curling")]
    class CurlingDescription : DifficultyDependentMultiSceneDisciplineDescription
    {
        public override Type DisciplineLogicType => typeof(CurlingDescription);
    }
}
