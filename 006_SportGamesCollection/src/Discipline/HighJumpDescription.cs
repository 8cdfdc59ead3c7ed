/*
 * Declares the high jump as a discipline description asset, listed under Summer and loaded as a
 * single scene.
 */
using System;

namespace SportGamesCollection.Discipline
{
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/HighJump")]
    public class HighJumpDescription : SingleSceneDisciplineDescription
    {
        public HighJumpDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(HighJumpDescription);
    } 
}
