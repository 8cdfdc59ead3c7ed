using System;
using System.Collections.Generic;
using UnityEngine;
using VALTERO.NodeBasedLevelEditing.Layout1D;
using VALTERO.NodeBasedLevelEditing.LayoutLanguage;
using VALTERO.Tools;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// What a RoadAssetRepeat bends along its spline: named mesh parts and a layout rule in the
    /// layout language naming them, e.g. "(start, straight*, end)".
    /// </summary>
    public class RoadDecorationTemplateBase : ScriptableObject, IMeshPartsProvider
    {
        [Serializable]
        public struct NamedPart
        {
            public string Name;
            public MeshPart Part;
        }

        public List<NamedPart> Parts = new List<NamedPart>();
        public string LayoutRule = "";
        /// <summary>
        /// Seed of the random choices of '%' in the rule, so a rebuild gives the same layout.
        /// </summary>
        public int RandomSeed;

        public PhysicMaterial PhysicMaterial;
        /// <summary>
        /// Whether the parts look right when each vertex follows the spline exactly.
        /// </summary>
        public bool SupportsHighQuality = true;
        /// <summary>
        /// Whether the parts' colliders differ from their render meshes.
        /// </summary>
        public bool RequiresSeparateCollisionMesh;

        public int NumberOfParts { get { return Parts.Count; } }

        public MeshPart GetPart(int index)
        {
            return Parts[index].Part;
        }

        /// <summary>
        /// Parses the layout rule; each name becomes its part's index, with the part's length as
        /// its default length.
        /// </summary>
        public ILayoutItem MakeLayout()
        {
            var parser = new Parser(new LayoutFactory(new PseudoRandomNumberGenerator(RandomSeed)), TranslatePartName);
            return parser.Parse(LayoutRule);
        }

        private Parser.Part TranslatePartName(string name)
        {
            var index = Parts.FindIndex(x => x.Name == name);
            if (index < 0)
                throw new ArgumentException(string.Format("The layout rule names part '{0}', which the template {1} does not have", name, this.name));
            return new Parser.Part
            {
                Length = Parts[index].Part.Length,
                Obj = index,
            };
        }
    }
}
