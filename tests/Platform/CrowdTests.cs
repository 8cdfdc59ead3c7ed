/*
 * Tests the crowd pieces. CrowdGenerator lays out a grid of child objects under the transform it
 * is given. BillboardCrowd merges its children into one mesh, built from its preset quad, on its
 * own MeshFilter. Each test rebuilds the grid, then the mesh, and checks counts, bounds and member
 * positions. The crowd sits at x 10, so world space and local space differ.
 */
using UnityEngine;
using Xunit;

namespace Tests.Platform
{
    // 001 BillboardCrowd, 002 CrowdGenerator.
    public class CrowdTests
    {
        /// <summary>
        /// A unit quad standing upright: x runs from -0.5 to 0.5, y from 0 to 1, z is 0. It has
        /// four vertices and two triangles and faces minus z.
        /// </summary>
        static Mesh Quad()
        {
            var quad = new Mesh();
            quad.vertices = new[] { new Vector3(-0.5f, 0, 0), new Vector3(0.5f, 0, 0), new Vector3(-0.5f, 1, 0), new Vector3(0.5f, 1, 0) };
            quad.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
            quad.normals = new[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
            quad.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            return quad;
        }

        static (CrowdGenerator, BillboardCrowd) MakeCrowd()
        {
            var crowdObject = new GameObject("Crowd");
            // The offset makes sure the bounds asserted below are in the crowd's local space, not
            // world space.
            crowdObject.transform.position = new Vector3(10, 0, 0);
            crowdObject.AddComponent<MeshFilter>();
            var crowd = crowdObject.AddComponent<BillboardCrowd>();
            crowd.Presets = new[] { Quad() };
            var generator = new GameObject("Generator").AddComponent<CrowdGenerator>();
            // The generator places its members under the crowd object, so the crowd's children are
            // the generated grid.
            generator.ParentForChilds = crowdObject.transform;
            return (generator, crowd);
        }

        [Fact]
        public void GeneratedCrowdGridIsMergedIntoOneBillboardMesh()
        {
            EngineHost.Reset();
            var (generator, crowd) = MakeCrowd();
            generator.Width = 3;
            generator.Height = 2;
            generator.Spacing = 2f;
            generator.Rebuild();
            crowd.RebuildMesh();

            Mesh mesh = crowd.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal("CombinedCrowd", mesh.name);
            // Six members at 4 vertices and 6 indices each give 24 vertices and 36 indices in
            // submesh 0.
            Assert.Equal(6 * 4, mesh.vertexCount);
            Assert.Equal(6u * 6u, mesh.GetIndexCount(0));
            // Members at local x -3, -1, 1 and z -2, 0 (centred on the parent), each a quad 1 wide
            // and 1 high, in the crowd's own space.
            Assert.Equal(new Vector3(-3.5f, 0, -2), mesh.bounds.min);
            // Max: x is 1 + 0.5 = 1.5, y is 1 from the quad's height, and z is 0 from the nearer
            // row.
            Assert.Equal(new Vector3(1.5f, 1, 0), mesh.bounds.max);

            // A rebuild replaces the mesh data rather than adding to it.
            crowd.RebuildMesh();
            // The vertex count stays at 24 after the second rebuild, so the data was replaced
            // rather than appended.
            Assert.Equal(6 * 4, mesh.vertexCount);
        }

        [Fact]
        public void RebuildReplacesTheMembersAndWobblesEachWithinHalfTheSpan()
        {
            EngineHost.Reset();
            var (generator, crowd) = MakeCrowd();
            generator.Wobble = 1f;
            generator.Rebuild();
            // Before any size is set, the generator's own settings produce 100 children.
            Assert.Equal(100, crowd.transform.childCount);

            generator.Width = 2;
            generator.Height = 3;
            generator.Spacing = 4f;
            generator.Rebuild();
            // Only the new 6 remain, so the 100 earlier members were removed by the rebuild.
            Assert.Equal(6, crowd.transform.childCount);
            for (int i = 0; i < 6; i++)
            {
                Vector3 local = crowd.transform.GetChild(i).localPosition;
                // Expected grid point, with 3 members per x column. Example: i = 4 gives i / 3 = 1
                // and i % 3 = 1, so x = -4 + 4 = 0 and z = -6 + 4 = -2.
                Vector3 grid = new Vector3(-4 + 4 * (i / 3), 0, -6 + 4 * (i % 3));
                Assert.Equal(0f, local.y);
                // With Wobble 1, each member may sit up to 0.5 from its grid point on x and on z,
                // while y stays 0.
                Assert.InRange(local.x - grid.x, -0.5f, 0.5f);
                Assert.InRange(local.z - grid.z, -0.5f, 0.5f);
            }
        }
    }
}
