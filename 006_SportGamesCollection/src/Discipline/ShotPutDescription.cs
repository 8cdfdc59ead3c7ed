/*
 * Declares the shot put as a discipline description asset, listed under Summer and loaded as a
 * single scene.
 */
using System;

namespace SportGamesCollection.Discipline
{
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/ShotPut")]
    public class ShotPutDescription : SingleSceneDisciplineDescription
    {
        public ShotPutDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(ShotPutDescription);
    } 
}
