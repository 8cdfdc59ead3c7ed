/*
 * Declares the four-by-hundred-metres relay as a discipline description asset, creatable from the
 * Summer descriptions menu and loaded as a single scene.
 */
using System;

namespace SportGamesCollection.Discipline
{
    [UnityEngine.CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/FourXHundredMetresRelay")]
    public class FourXHundredMetresRelayDescription : SingleSceneDisciplineDescription
    {
        public FourXHundredMetresRelayDescription()
        {
        }

        public override Type DisciplineLogicType => typeof(FourXHundredMetresRelayDescription);
    } 
}
