/*
 * Declares luge as an internal Winter discipline description asset that takes all behaviour from
 * DifficultyDependentMultiSceneDisciplineDescription.
 */
using System;

namespace SportGamesCollection.Discipline
{
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Winter/Luge")]
    internal class LugeDescription : DifficultyDependentMultiSceneDisciplineDescription
    {
        public LugeDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(LugeDescription);
    } 
}
