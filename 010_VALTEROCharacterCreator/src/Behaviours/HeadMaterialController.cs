/*
 * Drives the head shader of a SkinnedMeshRenderer through a MaterialPropertyBlock, and stores a
 * head's look in a ScriptableObject asset. HeadMaterialController keeps age, overlay textures, and
 * hair, beard, eyebrow and makeup colors, and every setter rebuilds the renderer's property block
 * at once. When MaterialData is assigned, the rebuild takes all values from that asset and ignores
 * the controller's own fields. HeadMaterialContainer.GatherPropertiesFrom fills such an asset from
 * a controller's current values. The renderer and shader property IDs are resolved in Awake and
 * Start applies the first block, so setters rely on Awake having run.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace VALTERO.CharacterCreator.Behaviours
{
    /// <summary>
    /// PreferBinarySerialization makes Unity store this asset in binary form even when the project
    /// uses text serialization.
    /// </summary>
    [PreferBinarySerialization]
    public class HeadMaterialContainer : ScriptableObject
    {
        /// <summary>
        /// Written to the shader's _Aging float as it is; no range is enforced here or in the
        /// controller.
        /// </summary>
        public float Age;

        /// <summary>
        /// Sent to _MainTex when applied; a null value here is skipped, so the material's own
        /// texture shows instead.
        /// </summary>
        public Texture2D SkinColor;

        public Texture2D ScarDiffuseOverlay;
        public Texture2D ScarNormalOverlay;
        public Texture2D ScarGlossinessOverlay;
        public Texture2D MarksDiffuseOverlay;
        public Texture2D MarksNormalOverlay;
        public Texture2D TopHairOverlay;
        public Texture2D BeardDiffuseOverlay;
        public Texture2D BeardNormalOverlay;
        public Texture2D EyebrowDiffuseOverlay;
        public Texture2D EyebrowNormalOverlay;

        /// <summary>
        /// Colors are always written to the block, never skipped, so a color left at its default of
        /// all zeros is applied as transparent black.
        /// </summary>
        public Color HairColor;
        public Color BeardColor;
        public Color EyebrowColor;
        public Color MakeupColorEyeshadow;
        public Color MakeupColorEyeliner;
        public Color MakeupColorCheeks;
        public Color MakeupColorLips;

        /// <summary>
        /// Reads the controller's properties, which return its private fields rather than its
        /// MaterialData, so capturing a controller that is showing an asset stores the controller's
        /// own values. Texture assignments copy references, so the textures are shared with the
        /// controller, not duplicated.
        /// </summary>
        public void GatherPropertiesFrom(HeadMaterialController controller)
        {
            Age = controller.Age;
            SkinColor = controller.SkinColor;
            ScarDiffuseOverlay = controller.ScarDiffuseOverlay;
            ScarNormalOverlay = controller.ScarNormalOverlay;
            ScarGlossinessOverlay = controller.ScarGlossinessOverlay;
            MarksDiffuseOverlay = controller.MarksDiffuseOverlay;
            MarksNormalOverlay = controller.MarksNormalOverlay;
            TopHairOverlay = controller.TopHairOverlay;
            BeardDiffuseOverlay = controller.BeardDiffuseOverlay;
            BeardNormalOverlay = controller.BeardNormalOverlay;
            EyebrowDiffuseOverlay = controller.EyebrowDiffuseOverlay;
            EyebrowNormalOverlay = controller.EyebrowNormalOverlay;

            HairColor = controller.HairColor;
            BeardColor = controller.BeardColor;
            EyebrowColor = controller.EyebrowColor;
            MakeupColorEyeshadow = controller.MakeupColorEyeshadow;
            MakeupColorEyeliner = controller.MakeupColorEyeliner;
            MakeupColorCheeks = controller.MakeupColorCheeks;
            MakeupColorLips = controller.MakeupColorLips;
        }
    }

    [Serializable]
    [RequireComponent(typeof(SkinnedMeshRenderer))]
    public class HeadMaterialController : MonoBehaviour
    {
        /// <summary>
        /// Resolved in Awake; RequireComponent keeps a SkinnedMeshRenderer on the same GameObject,
        /// so GetComponent finds one.
        /// </summary>
        private SkinnedMeshRenderer target;

        /// <summary>
        /// Shader property IDs filled in Awake, so each Set call uses the integer ID instead of the
        /// string name; all of them stay 0 until Awake runs.
        /// </summary>
        private int ageNameId;

        private int mainTexId;
        private int marksDiffuseTexId;
        private int marksNormalTexId;
        private int scarDiffuseTexId;
        private int scarNormalTexId;
        private int scarGlossinessTexId;
        private int hairTexId;
        private int beardDiffuseTexId;
        private int beardNormalTexId;
        private int eyebrowDiffuseTexId;
        private int eyebrowNormalTexId;

        private int hairColorId;
        private int beardColorId;
        private int eyebrowColorId;
        private int makeupColorEyeshadowId;
        private int makeupColorEyelinerId;
        private int makeupColorCheeksId;
        private int makeupColorLipsId;

        /// <summary>
        /// When non-null, it overrides every value in the private fields below during
        /// UpdatePropertyBlock. Assigning this public field does not rebuild by itself, so call
        /// UpdatePropertyBlock after changing it.
        /// </summary>
        public HeadMaterialContainer MaterialData;

        /// <summary>
        /// These backing fields are private and lack SerializeField, so Unity does not save them
        /// with the component; only MaterialData persists a look.
        /// </summary>
        private float age;

        private Texture2D skinColor;
        private Texture2D scarDiffuseOverlay;
        private Texture2D scarNormalOverlay;
        private Texture2D scarGlossinessOverlay;
        private Texture2D marksDiffuseOverlay;
        private Texture2D marksNormalOverlay;
        private Texture2D topHairOverlay;
        private Texture2D beardDiffuseOverlay;
        private Texture2D beardNormalOverlay;
        private Texture2D eyebrowDiffuseOverlay;
        private Texture2D eyebrowNormalOverlay;

        private Color hairColor;
        private Color beardColor;
        private Color eyebrowColor;

        private Color makeupColorEyeshadow;
        private Color makeupColorEyeliner;
        private Color makeupColorCheeks;
        private Color makeupColorLips;

        /// <summary>
        /// Each setter stores the value and rebuilds the whole block right away, even when the
        /// value is unchanged, so setting five properties in a row rebuilds five times.
        /// </summary>
        public float Age { get { return age; } set
        {
            age = value; 
            UpdatePropertyBlock();
        } }

        public Texture2D SkinColor { get { return skinColor; } set
        {
            skinColor = value;
            UpdatePropertyBlock();
        } }

        public Texture2D ScarDiffuseOverlay { get { return scarDiffuseOverlay; } set
        {
            scarDiffuseOverlay = value;
            UpdatePropertyBlock();
        } }

        public Texture2D ScarNormalOverlay { get { return scarNormalOverlay; } set {
            scarNormalOverlay = value;
            UpdatePropertyBlock();
        } }

        public Texture2D ScarGlossinessOverlay { get { return scarGlossinessOverlay; } set
        {
            scarGlossinessOverlay = value;
            UpdatePropertyBlock();
        } }

        public Texture2D MarksDiffuseOverlay { get { return marksDiffuseOverlay; } set
        {
            marksDiffuseOverlay = value;
            UpdatePropertyBlock();
        } }

        public Texture2D MarksNormalOverlay { get { return marksNormalOverlay; } set
        {
            marksNormalOverlay = value;
            UpdatePropertyBlock();
        } }

        public Texture2D TopHairOverlay { get { return topHairOverlay; } set
        {
            topHairOverlay = value;
            UpdatePropertyBlock();
        } }

        public Texture2D BeardDiffuseOverlay { get { return beardDiffuseOverlay; } set
        {
            beardDiffuseOverlay = value;
            UpdatePropertyBlock();
        } }

        public Texture2D BeardNormalOverlay { get { return beardNormalOverlay; } set
        {
            beardNormalOverlay = value;
            UpdatePropertyBlock();
        } }

        public Texture2D EyebrowDiffuseOverlay { get { return eyebrowDiffuseOverlay; } set
        {
            eyebrowDiffuseOverlay = value;
            UpdatePropertyBlock();
        } }

        public Texture2D EyebrowNormalOverlay { get { return eyebrowNormalOverlay; } set
        {
            eyebrowNormalOverlay = value;
            UpdatePropertyBlock();
        } }

        public Color HairColor { get { return hairColor; } set
        {
            hairColor = value;
            UpdatePropertyBlock();
        } }

        public Color BeardColor { get { return beardColor; } set
        {
            beardColor = value;
            UpdatePropertyBlock();
        } }

        public Color EyebrowColor { get { return eyebrowColor; } set
        {
            eyebrowColor = value;
            UpdatePropertyBlock();
        } }

        public Color MakeupColorEyeshadow { get { return makeupColorEyeshadow; } set
        {
            makeupColorEyeshadow = value;
            UpdatePropertyBlock();
        } }

        public Color MakeupColorEyeliner { get { return makeupColorEyeliner; } set
        {
            makeupColorEyeliner = value;
            UpdatePropertyBlock();
        } }

        public Color MakeupColorCheeks { get { return makeupColorCheeks; } set
        {
            makeupColorCheeks = value;
            UpdatePropertyBlock();
        } }

        public Color MakeupColorLips { get { return makeupColorLips; } set {
            makeupColorLips = value;
            UpdatePropertyBlock();
        } }
        /// <summary>
        /// Runs before Start and before any setter may be used; it finds the renderer and turns
        /// each shader property name into an ID once per instance.
        /// </summary>
        private void Awake ()
        {
            target = GetComponent<SkinnedMeshRenderer> ();
            // These names have to match the shader's property names; PropertyToID returns an ID
            // for any string, and values set under a name the shader lacks have no visible effect.
            ageNameId = Shader.PropertyToID("_Aging");
            mainTexId = Shader.PropertyToID("_MainTex");
            marksDiffuseTexId = Shader.PropertyToID("_BeautyMarksDiffuse");
            marksNormalTexId = Shader.PropertyToID("_BeautyMarksNormal");
            scarDiffuseTexId = Shader.PropertyToID("_ScarDiffuse");
            scarNormalTexId = Shader.PropertyToID("_ScarNormal");
            scarGlossinessTexId = Shader.PropertyToID("_ScarGlossiness");
            hairTexId = Shader.PropertyToID("_HairDiffuse");
            beardDiffuseTexId = Shader.PropertyToID("_BeardDiffuse");
            beardNormalTexId = Shader.PropertyToID("_BeardNormal");
            eyebrowDiffuseTexId = Shader.PropertyToID("_EyebrowDiffuse");
            eyebrowNormalTexId = Shader.PropertyToID("_EyebrowNormal");

            hairColorId = Shader.PropertyToID ("_HairColor");
            beardColorId = Shader.PropertyToID ("_BeardColor");
            eyebrowColorId = Shader.PropertyToID ("_EyebrowColor");
            makeupColorEyeshadowId = Shader.PropertyToID ("_Eyeshadow");
            makeupColorEyelinerId = Shader.PropertyToID ("_Eyeliner");
            makeupColorCheeksId = Shader.PropertyToID ("_Cheeks");
            makeupColorLipsId = Shader.PropertyToID ("_Lips");
        }

        /// <summary>
        /// Applies the initial state once every Awake has run, whether that state comes from
        /// MaterialData or from values set before Start.
        /// </summary>
        private void Start()
        {
            UpdatePropertyBlock();
        }

        /// <summary>
        /// Reads only MaterialData, so it requires MaterialData to be non-null and Awake to have
        /// run. It writes age and all colors every time, and each texture only when it is non-null.
        /// </summary>
        public void ApplyMaterialData(MaterialPropertyBlock properties)
        {
            properties.SetFloat(ageNameId, MaterialData.Age);

            if (MaterialData.SkinColor != null)
                properties.SetTexture(mainTexId, MaterialData.SkinColor);
            if (MaterialData.ScarDiffuseOverlay != null)
                properties.SetTexture(scarDiffuseTexId, MaterialData.ScarDiffuseOverlay);
            if (MaterialData.ScarNormalOverlay != null)
                properties.SetTexture(scarNormalTexId, MaterialData.ScarNormalOverlay);
            if (MaterialData.ScarGlossinessOverlay != null)
                properties.SetTexture(scarGlossinessTexId, MaterialData.ScarGlossinessOverlay);
            if (MaterialData.MarksDiffuseOverlay != null)
                properties.SetTexture(marksDiffuseTexId, MaterialData.MarksDiffuseOverlay);
            if (MaterialData.MarksNormalOverlay != null)
                properties.SetTexture(marksNormalTexId, MaterialData.MarksNormalOverlay);
            if (MaterialData.TopHairOverlay != null)
                properties.SetTexture(hairTexId, MaterialData.TopHairOverlay);
            if (MaterialData.BeardDiffuseOverlay != null)
                properties.SetTexture(beardDiffuseTexId, MaterialData.BeardDiffuseOverlay);
            if (MaterialData.BeardNormalOverlay != null)
                properties.SetTexture(beardNormalTexId, MaterialData.BeardNormalOverlay);
            if (MaterialData.EyebrowDiffuseOverlay != null)
                properties.SetTexture(eyebrowDiffuseTexId, MaterialData.EyebrowDiffuseOverlay);
            if (MaterialData.EyebrowNormalOverlay != null)
                properties.SetTexture(eyebrowNormalTexId, MaterialData.EyebrowNormalOverlay);

            properties.SetColor (hairColorId, MaterialData.HairColor);
            properties.SetColor (beardColorId, MaterialData.BeardColor);
            properties.SetColor (eyebrowColorId, MaterialData.EyebrowColor);
            properties.SetColor (makeupColorEyeshadowId, MaterialData.MakeupColorEyeshadow);
            properties.SetColor (makeupColorEyelinerId, MaterialData.MakeupColorEyeliner);
            properties.SetColor (makeupColorCheeksId, MaterialData.MakeupColorCheeks);
            properties.SetColor (makeupColorLipsId, MaterialData.MakeupColorLips);
        }

        /// <summary>
        /// Builds the block from scratch on each call, choosing the asset or the controller's
        /// fields as the source.
        /// </summary>
        public void UpdatePropertyBlock ()
        {
            var block = new MaterialPropertyBlock ();
            // Fetching the renderer's block and then clearing it discards every property any other
            // script placed in that block, so this controller owns the renderer's whole property
            // block.
            target.GetPropertyBlock (block);
            block.Clear ();

            // Example: with MaterialData holding Age 0.5 and the controller's age set to 0.9, the
            // shader receives 0.5; the controller's value applies only while MaterialData is null.
            if (MaterialData != null)
            {
                ApplyMaterialData(block);
            }
            else
            {
                block.SetFloat(ageNameId, Age);

                // A null texture is skipped rather than set, so after the Clear above the shader
                // falls back to the texture assigned on the material itself.
                if (SkinColor != null)
                    block.SetTexture(mainTexId, SkinColor);
                if (ScarDiffuseOverlay != null)
                    block.SetTexture(scarDiffuseTexId, ScarDiffuseOverlay);
                if (ScarNormalOverlay != null)
                    block.SetTexture(scarNormalTexId, ScarNormalOverlay);
                if (ScarGlossinessOverlay != null)
                    block.SetTexture(scarGlossinessTexId, ScarGlossinessOverlay);
                if (MarksDiffuseOverlay != null)
                    block.SetTexture(marksDiffuseTexId, MarksDiffuseOverlay);
                if (MarksNormalOverlay != null)
                    block.SetTexture(marksNormalTexId, MarksNormalOverlay);
                if (TopHairOverlay != null)
                    block.SetTexture(hairTexId, TopHairOverlay);
                if (BeardDiffuseOverlay != null)
                    block.SetTexture(beardDiffuseTexId, BeardDiffuseOverlay);
                if (BeardNormalOverlay != null)
                    block.SetTexture(beardNormalTexId, BeardNormalOverlay);
                if (EyebrowDiffuseOverlay != null)
                    block.SetTexture(eyebrowDiffuseTexId, EyebrowDiffuseOverlay);
                if (EyebrowNormalOverlay != null)
                    block.SetTexture(eyebrowNormalTexId, EyebrowNormalOverlay);

                block.SetColor(hairColorId, HairColor);
                block.SetColor(beardColorId, BeardColor);
                block.SetColor(eyebrowColorId, EyebrowColor);
                block.SetColor(makeupColorEyeshadowId, MakeupColorEyeshadow);
                block.SetColor(makeupColorEyelinerId, MakeupColorEyeliner);
                block.SetColor(makeupColorCheeksId, MakeupColorCheeks);
                block.SetColor(makeupColorLipsId, MakeupColorLips);
            }
            
            // Writes the block back; none of the Set calls above reach the renderer until this
            // call.
            target.SetPropertyBlock (block);
        }
    }
}
