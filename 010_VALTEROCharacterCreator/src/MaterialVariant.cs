/*
 * Pairs an IdName with a material array; Garment.FindVariant matches variants by this IdName.
 */
using VALTERO.CharacterCreator;
using System;
using UnityEngine;


namespace VALTERO.CharacterCreator
{
    [Serializable]
    public struct MaterialVariant : IReferencableById
    {
        public string IdName;

        public Material[] PerSubmeshMaterials;


        #region IReferencableById implementation

        string IReferencableById.IdName =>
            IdName;
        #endregion
    }
}
