/*
 * Declares the javelin throw as a discipline description asset, listed under Summer and loaded as
 * a single scene.
 */
using System;

namespace SportGamesCollection.Discipline
{
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/JavelinThrow")]
    public class JavelinThrowDescription : SingleSceneDisciplineDescription
    {
        public JavelinThrowDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(JavelinThrowDescription);
    } 
}
