/*
 * 800 metres discipline asset built on the single-scene description base; it reports this
 * description class itself as its logic type.
 */
using UnityEngine;
using System;
using SportGamesCollection.Discipline;

namespace SportGamesCollection.Discipline
{
    [CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/EighthundredMetres")]
    public class EighthundredMetresDescription : SingleSceneDisciplineDescription
    {
        public override Type DisciplineLogicType => typeof(EighthundredMetresDescription);
    }
}
