/*
 * Declares the pole vault as a discipline description asset, listed under Summer and loaded as a
 * single scene.
 */
using System;

namespace SportGamesCollection.Discipline
{
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/PoleVault")]
    public class PoleVaultDescription : SingleSceneDisciplineDescription
    {
        public PoleVaultDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(PoleVaultDescription);
    } 
}
