/*
 * Each frame, moves a shadow under a target by copying the target's x and z and keeping the
 * shadow's own height; if either reference is unset, it does nothing.
 */
using UnityEngine;

namespace SportGamesCollection.Environment
{
    public class SetBlobShadow : MonoBehaviour
    {
        public Transform BlobShadow;
        public Transform Target;

        public SetBlobShadow()
        {
        }

        private void Update()
        {
            if (BlobShadow != null && Target != null)
            {
                Vector3 position = Target.position;
                position.y = BlobShadow.position.y;
                BlobShadow.position = position;
            }
        }
    }
}
