/*
 * Fills ParentForChilds with a Width-by-Height grid of empty "Member" objects centred on it, each
 * shifted randomly by up to half of Wobble on x and z; Rebuild first deletes all existing
 * children.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class CrowdGenerator : MonoBehaviour
{
    public CrowdGenerator()
    {
        Width = 10;
        Height = 10;
        Spacing = 1f;
    }

    public void Rebuild()
    {
        // Children are gathered first so that destroying them does not shift the indices still
        // being read.
        List<Transform> l = new List<Transform>();
        for (int i = 0; i < ParentForChilds.childCount; ++i)
        {
            l.Add(ParentForChilds.GetChild(i));
        }
        l.ForEach(x => DestroyImmediate(x.gameObject));

        // With defaults Width 10 and Spacing 1, x starts at -5.
        Vector3 startingPos = -new Vector3(Spacing * 0.5f * Width, 0, Spacing * 0.5f * Height);
        float halfWobble = Wobble * 0.5f;
        for(int x = 0; x < Width; ++x)
        {
            for(int z = 0; z < Height; ++z)
            {
                GameObject g = new GameObject("Member");
                g.transform.parent = ParentForChilds;
                Vector3 wobble = new Vector3(Random.value * Wobble - halfWobble, 0, Random.value * Wobble - halfWobble);
                g.transform.SetPositionAndRotation(ParentForChilds.position + startingPos + new Vector3(x * Spacing, 0, z * Spacing) + wobble, Quaternion.identity);
            }
        }
    }
}
