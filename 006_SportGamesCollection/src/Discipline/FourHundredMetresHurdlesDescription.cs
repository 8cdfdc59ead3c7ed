/*
 * 400 metres hurdles discipline asset built on the single-scene description base; it reports this
 * description class itself as its logic type.
 */
using UnityEngine;
using System;

namespace SportGamesCollection.Discipline
{
    [CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/FourHundredMetresHurdles")]
    public class FourHundredMetresHurdlesDescription : SingleSceneDisciplineDescription
    {
        public override Type DisciplineLogicType => typeof(FourHundredMetresHurdlesDescription);
    }
}
