/*
 * Declares the hammer throw as a discipline description asset, listed under Summer and loaded as a
 * single scene.
 */
using System;

namespace SportGamesCollection.Discipline
{
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/HammerThrow")]
    public class HammerThrowDescription : SingleSceneDisciplineDescription
    {
        public HammerThrowDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(HammerThrowDescription);
    } 
}
