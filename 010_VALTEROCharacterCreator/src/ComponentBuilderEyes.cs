/*
 * Adjust wraps a coroutine in a DelegatedBuildOp, and that coroutine gives the eye renderer the
 * database material whose name equals the description's EyeMaterial.
 */
using System.Collections;
using UnityEngine;

namespace VALTERO.CharacterCreator
{
    public class ComponentBuilderEyes : IComponentBuilder
    {
        private readonly ICharacterPartDatabase db;

        public ComponentBuilderEyes(ICharacterPartDatabase db)
        {
            this.db = db;
        }

        public IBuildOp Adjust(BuiltCharacter livingCharacter, IBody b, BodyDescription description)
        {
            return new DelegatedBuildOp(null, AdjustEyes(description, livingCharacter));
        }

        private IEnumerator AdjustEyes(BodyDescription description, BuiltCharacter livingCharacter)
        {
            // The first step does nothing and the material is set on the second; if no name
            // matches, Array.Find returns null and the renderer gets a null material.
            yield return null;
            var desc = description;
            livingCharacter.EyeRenderer.sharedMaterial = System.Array.Find(db.EyeMaterials, x => x.name == desc.EyeMaterial);
        }
    }
}
