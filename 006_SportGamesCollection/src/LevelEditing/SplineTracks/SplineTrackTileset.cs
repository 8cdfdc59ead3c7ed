/*
 * Supplies the mesh parts a spline track is built from: fixed start, straight and finish parts,
 * plus entry, straight and exit parts for each placeable section. All of them are reachable
 * through one flat part index.
 */
using UnityEngine;
using VALTERO.NodeBasedLevelEditing;

namespace SportGamesCollection.LevelEditing.SplineTracks
{
    [CreateAssetMenu(menuName= "Game/Spline track tileset")]
    public class SplineTrackTileset : ScriptableObject, IMeshPartsProvider
    {
        [System.Serializable]
        public struct SectionTiles
        {
            public string Name;
            public MeshPart Entry;
            public MeshPart Straight;
            public MeshPart Exit;
            public Color DebugColor;
        }

        public MeshPart StartPrefab;
        public MeshPart StraightPrefab;
        public MeshPart FinishPrefab;
        public SectionTiles[] PlaceableSections;

        public PhysicMaterial PhysicMaterial;

        #region IMeshPartsProvider

        /// <summary>
        /// Three fixed parts plus three per section, so two sections give 9.
        /// </summary>
        public int NumberOfParts => (PlaceableSections.Length + 1) * 3;

        public MeshPart GetPart(int index)
        {
            if (index == 0)
                return StartPrefab;
            else if (index == 1)
                return StraightPrefab;
            else if (index == 2)
                return FinishPrefab;
            else
            {
                // Example: index 7 gives section (7 - 3) / 3 = 1 and part (7 - 3) % 3 = 1, which
                // is the Straight of section 1.
                var section = (index - 3) / 3;
                var part = (index - 3) % 3;
                var tiles = PlaceableSections[section];

                if (part == 0)
                    return tiles.Entry;
                else if (part == 1)
                    return tiles.Straight;
                else if (part == 2)
                    return tiles.Exit;
                else
                    throw new System.ArgumentOutOfRangeException(nameof(index));
            }
        }

        #endregion
    }
}
