/*
 * Archery discipline asset built on the single-scene description base; it reports this description
 * class itself as its logic type.
 */
using System;
using UnityEngine;

namespace SportGamesCollection.Discipline
{
    [CreateAssetMenu(menuName = "Sport Games Collection/Discipline Descriptions/Summer/Archery")]
    public class ArcheryDescription : SingleSceneDisciplineDescription
    {
        public override Type DisciplineLogicType => typeof(ArcheryDescription);
    }
}
