/*
 * Adapts a SkinnedMeshRenderer to IReferenceMesh, giving its shared materials, its shared mesh
 * wrapped as Unity3dMesh, and a bone map computed from the renderer.
 */
using System;
using VALTERO.Geometry;
using UnityEngine;
using Object = UnityEngine.Object;


namespace VALTERO.CharacterCreator
{
    internal class SkinnedMeshReferenceMeshWrapper : IReferenceMesh
    {

        public SkinnedMeshReferenceMeshWrapper()
        {
        }


        public SkinnedMeshRenderer Renderer { get; set; }


        #region IReferenceMesh implementation

        public BoneMap.BoneMapData BoneMap
        {
            // Computes a new BoneMapData on every read, and Renderer must already be set.
            get
            {
                var boneMap = new BoneMap.BoneMapData();
                boneMap.Compute(Renderer);
                return boneMap;
            }
        }

        public Material[] Materials => Renderer.sharedMaterials;
        public IMesh ExpressionBlendShapeMesh => new Unity3dMesh(Renderer.sharedMesh);
        #endregion
    }
}
