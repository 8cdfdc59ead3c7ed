/*
 * Declares the hundred metres dash as a discipline description asset, listed under Summer and
 * loaded as a single scene.
 */
using System;

namespace SportGamesCollection.Discipline
{
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/HunderdMetresDash")]
    public class HundredMetresDashDescription : SingleSceneDisciplineDescription
    {
        public HundredMetresDashDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(HundredMetresDashDescription);
    } 
}
