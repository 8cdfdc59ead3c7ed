using System;

namespace SportGamesCollection.Discipline
{
    /// <summary>
    /// Adds a Summer menu entry so designers can create the weightlifting descriptor asset; it
    /// loads one scene.
    /// </summary>
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/Weightlifting")]
    public class WeightliftingDescription : SingleSceneDisciplineDescription
    {
        public WeightliftingDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(WeightliftingDescription);
    } 
}
