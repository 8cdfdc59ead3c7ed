/*
 * Declares the long jump as a discipline description asset, listed under Summer and loaded as a
 * single scene.
 */
using System;

namespace SportGamesCollection.Discipline
{
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/LongJump")]
    public class LongJumpDescription : SingleSceneDisciplineDescription
    {
        public LongJumpDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(LongJumpDescription);
    } 
}
