using System;

namespace SportGamesCollection.Discipline
{
    /// <summary>
    /// Adds a Winter menu entry for the slalom descriptor, which uses difficulty-dependent scenes.
    /// </summary>
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Winter/Slalom")]
    public class SlalomDescription : DifficultyDependentMultiSceneDisciplineDescription
    {
        public SlalomDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(SlalomDescription);
    } 
}
