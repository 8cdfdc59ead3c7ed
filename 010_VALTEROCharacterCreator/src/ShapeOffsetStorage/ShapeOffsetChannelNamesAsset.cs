/*
 * Keeps an array of channel names as its own Unity asset.
 */
using UnityEngine;

namespace VALTERO.CharacterCreator.ShapeOffsetStorage
{
    public class ShapeOffsetChannelNamesAsset : ScriptableObject
    {
        public string[] Names;
    }
}
