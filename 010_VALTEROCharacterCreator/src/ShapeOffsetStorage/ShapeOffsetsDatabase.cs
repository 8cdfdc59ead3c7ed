/*
 * A named collection of ShapeOffsetsAsset objects, created from Unity's asset menu and stored in
 * binary form.
 */
using VALTERO.Geometry;
using UnityEngine;
using UnityEngine.Assertions;


namespace VALTERO.CharacterCreator.ShapeOffsetStorage
{
    [CreateAssetMenu(menuName="VALTERO/CharacterCreator/ShapeOffsetsDatabase"), PreferBinarySerialization]
    public class ShapeOffsetsDatabase : SelfContainedAssetCollection<ShapeOffsetsAsset>
    {
    }
}
