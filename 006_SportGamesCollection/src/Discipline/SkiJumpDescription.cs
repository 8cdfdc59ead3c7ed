using System;

namespace SportGamesCollection.Discipline
{
    /// <summary>
    /// Adds a Winter menu entry for the ski jump descriptor, which uses difficulty-dependent
    /// scenes.
    /// </summary>
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Winter/SkiJump")]
    internal class SkiJumpDescription : DifficultyDependentMultiSceneDisciplineDescription
    {
        public SkiJumpDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(SkiJumpDescription);
    } 
}
