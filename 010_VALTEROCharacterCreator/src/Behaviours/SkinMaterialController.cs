/*
 * Drives the aging value and main skin texture of a SkinnedMeshRenderer through its
 * MaterialPropertyBlock, with SkinMaterialContainer as an asset whose values replace the
 * controller's own. Setters rebuild the block only when a value actually changes, and OnEnable
 * reapplies it each time the component is enabled. The shader IDs are static and are set once
 * before the first scene loads.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace VALTERO.CharacterCreator.Behaviours
{
    /// <summary>
    /// Its values are read-only from outside; they enter only through SetProperties.
    /// </summary>
    [PreferBinarySerialization]
    public class SkinMaterialContainer : ScriptableObject
    {
        /// <summary>
        /// The fields are private and marked SerializeField, so Unity saves them. The
        /// FormerlySerializedAs names only map old data if the fields are serialized.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("Age")]
        private float age;
        [SerializeField]
        [FormerlySerializedAs("SkinColor")]
        private Texture2D skinColor;

        public float Age { get { return age; } }

        public Texture2D SkinColor { get { return skinColor; } }

        /// <summary>
        /// Reads the controller's properties, so a controller that is showing another asset still
        /// contributes its own private age and texture.
        /// </summary>
        public void SetProperties(SkinMaterialController controller)
        {
            age = controller.Age;
            skinColor = controller.SkinColor;
        }
    }
    [RequireComponent(typeof(SkinnedMeshRenderer))]
    public class SkinMaterialController : MonoBehaviour
    {
        private SkinnedMeshRenderer target;

        /// <summary>
        /// Static, so all controllers share one lookup; the explicit 0 is overwritten by SetupIDs.
        /// </summary>
        private static int ageNameId = 0;
        private static int mainTexId;

        /// <summary>
        /// BeforeSceneLoad runs this before Awake of objects in the first scene, so the IDs are
        /// valid by every instance's first OnEnable.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void SetupIDs()
        {
            ageNameId = Shader.PropertyToID("_Aging");
            mainTexId = Shader.PropertyToID("_MainTex");
        }

        private float age;
        private Texture2D skin;

        public float Age { get { return age; } 

            set { 

                // Skips the rebuild when the value is unchanged; for a float this is an exact
                // comparison.
                if (age != value)
                {
                    age = value; 
                    UpdatePropertyBlock ();
                }
            }
        }

        public Texture2D SkinColor { get { return skin; } set
        {
            if (skin != value)
            {
                skin = value; 
                UpdatePropertyBlock ();
            }
        } }

        
        [SerializeField]
        [FormerlySerializedAs("MaterialData")]
        private SkinMaterialContainer materialData;
        /// <summary>
        /// Assigning a different asset through this property rebuilds the block right away;
        /// assigning the same asset does nothing.
        /// </summary>
        public SkinMaterialContainer MaterialData { get { return materialData; }
            set
            {
                if (materialData != value)
                {
                    materialData = value;
                    UpdatePropertyBlock();
                }
            }
        }

        private void UpdatePropertyBlock()
        {
            var block = new MaterialPropertyBlock ();
            // There is no Clear here, so properties other scripts placed in the renderer's block
            // survive. Only _Aging and _MainTex are overwritten, and a null texture leaves any
            // earlier _MainTex in the block.
            target.GetPropertyBlock(block);

            if (materialData != null)
            {
                ApplyMaterialData(block);
            }
            else
            {
                block.SetFloat(ageNameId, Age);
                if (SkinColor != null)
                    block.SetTexture(mainTexId, SkinColor);
            }
            
            target.SetPropertyBlock(block);
        }

        private void Awake ()
        {
            target = GetComponent<SkinnedMeshRenderer> ();
        }

        /// <summary>
        /// Awake has run before OnEnable, so target is set; reapplying on every enable restores the
        /// look after the component was disabled.
        /// </summary>
        private void OnEnable()
        {
            UpdatePropertyBlock ();
        }

        private void ApplyMaterialData(MaterialPropertyBlock properties)
        {
            properties.SetFloat(ageNameId, materialData.Age);
            if (materialData.SkinColor != null)
                properties.SetTexture(mainTexId, materialData.SkinColor);
        }
    }
}
