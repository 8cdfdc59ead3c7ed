/*
 * Holds one sector per child transform, each with AI reference times, plus reference times for the
 * finish.
 */
using UnityEngine;

namespace SportGamesCollection.GameLogic.Bobsled
{
    public class SectorGroup : MonoBehaviour
    {
        [System.Serializable]
        public struct Sector
        {
            public GameObject Trigger;

            [Header("AI")]
            public float ReferenceTimeBad;
            public float ReferenceTimePerfect;
        }

        [Header("AI")]
        public float FinalReferenceTimeBad;
        public float FinalReferenceTimePerfect;

        public System.Collections.Generic.List<Sector> Sectors = new System.Collections.Generic.List<Sector>();

        /// <summary>
        /// Keeps Sectors matched to the children in order: existing entries keep their times but
        /// take child i as Trigger, new children add entries with zero times, and extra entries are
        /// removed, so 3 children and 5 entries leave 3.
        /// </summary>
        private void OnValidate()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i).gameObject;
                if (i < Sectors.Count)
                {
                    var sectorStruct = Sectors[i];
                    sectorStruct.Trigger = child;
                    Sectors[i] = sectorStruct;
                }
                else
                {
                    Sectors.Add(new Sector() { Trigger = child });
                }
            }

            while(Sectors.Count > transform.childCount)
            {
                Sectors.RemoveAt(Sectors.Count - 1);
            }
        }
    }
}
