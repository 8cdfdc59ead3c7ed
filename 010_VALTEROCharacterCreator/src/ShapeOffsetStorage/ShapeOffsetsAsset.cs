/*
 * Pairs ShapeOffsets data with a channel-names asset, a reference that several such assets may
 * share.
 */
using VALTERO.CharacterCreator.ShapeOffsetStorage;
using UnityEngine;
using VALTERO.Geometry;

namespace VALTERO.CharacterCreator.ShapeOffsetStorage
{
    public class ShapeOffsetsAsset : ScriptableObject
    {
        public ShapeOffsetChannelNamesAsset ChannelNames;

        public ShapeOffsets ShapeOffsets;
    }
}
