/*
 * Checks that SplineMeshGenerator lays the parts of a layout along a straight spline and gives
 * back the combined mesh. The layout has an end part, middle parts repeated to fit, and another
 * end part, each a flat quad. The spline is moved to world space with a transform decorator, so
 * every vertex ends up shifted to x = 5. A target mesh with a lower vertex limit makes the
 * generator refuse the mesh.
 */
using System.Linq;
using UnityEngine;
using VALTERO.Geometry;
using VALTERO.NodeBasedLevelEditing;
using VALTERO.NodeBasedLevelEditing.Layout1D;
using Xunit;

namespace Tests.LevelEditing
{
    public class SplineMeshGeneratorTests
    {
        /// <summary>
        /// Gives the generator its parts by index from a plain array.
        /// </summary>
        private sealed class Parts : IMeshPartsProvider
        {
            public MeshPart[] All;
            public int NumberOfParts => All.Length;
            public MeshPart GetPart(int index) => All[index];
        }

        // A prefab holding a flat quad from z = 0 to z = length (4 vertices, 2 triangles).
        private static MeshPart Quad(string name, float length)
        {
            var mesh = new Mesh { name = name };
            mesh.vertices = new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(-1, 0, length), new Vector3(1, 0, length) };
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
            var prefab = new GameObject(name);
            prefab.AddComponent<MeshFilter>().sharedMesh = mesh;
            prefab.AddComponent<MeshRenderer>();
            return new MeshPart { Prefab = prefab, Length = length };
        }

        // A straight spline of one curve from (0,0,0) to (0,0,10), placed at x = 5 in the world.
        private static BSpline StraightSpline()
        {
            var go = new GameObject("spline");
            go.transform.position = new Vector3(5, 0, 0);
            var spline = go.AddComponent<BSpline>();
            // The four points are evenly spaced on the z axis, so the curve is a straight line
            // from z = 0 to z = 10.
            spline.points = new[] { Vector3.zero, new Vector3(0, 0, 10 / 3f), new Vector3(0, 0, 20 / 3f), new Vector3(0, 0, 10) };
            spline.up = new[] { Vector3.up, Vector3.up };
            return spline;
        }

        private static SplineMeshGenerator.RenderableMesh Generate(IMesh target, SplineMeshGenerator.MeshType type)
        {
            var spline = StraightSpline();
            var parts = new Parts { All = new[] { Quad("end", 1), Quad("middle", 2) } };
            // End part, middle parts repeated to fit, end part: 1 + 4 x 2 + 1 on a length of 10.
            var layout = new Group(LengthValue.R(1),
                new Item(LengthValue.A(1), 0),
                new RepeatFitting(LengthValue.R(1), new Item(LengthValue.A(2), 1)),
                new Item(LengthValue.A(1), 0));
            // Builds curve 0 to 1 of the spline. The decorator applies the object's local-to-world
            // matrix, which moves the result to x = 5.
            return new SplineMeshGenerator().UpdateMesh(type, target,
                new SplineTransformDecorator(spline.AsLocalSoftwareSpline, spline.transform.localToWorldMatrix),
                0, 1, parts, layout, Matrix4x4.identity, new SplineMeshGenerator.MeshGenOptions());
        }

        [Fact]
        public void PartsOfTheLayoutAreLaidEndToEndAlongTheSpline()
        {
            EngineHost.Reset();
            EngineHost.Step();

            IMesh mesh = new SoftwareMesh();
            var result = Generate(mesh, SplineMeshGenerator.MeshType.RenderMesh);

            var vertices = result.Mesh.vertices;
            // Six quads of 4 vertices each give 24 vertices.
            Assert.Equal(6 * 4, vertices.Length);
            // Six quads of 2 triangles each give 12 triangles, or 36 indices over all submeshes.
            Assert.Equal(12 * 3, Enumerable.Range(0, result.Mesh.subMeshCount).Sum(i => result.Mesh.GetTriangles(i).Length));
            // Parts start at 0, 1, 3, 5, 7, 9 in z, each shifted by the spline's world position.
            var starts = vertices.Where(v => v.x < 5).Select(v => Mathf.Round(v.z * 100) / 100).Distinct().OrderBy(z => z).ToArray();
            Assert.Equal(new float[] { 0, 1, 3, 5, 7, 9, 10 }, starts);
            // Every vertex lies at x = 4 or x = 6, one unit either side of the spline, and at
            // height 0.
            Assert.All(vertices, v => Assert.True(Mathf.Abs(Mathf.Abs(v.x - 5) - 1) < 0.01f && Mathf.Abs(v.y) < 0.01f));
        }

        private sealed class SmallMesh : SoftwareMesh, IMesh
        {
            /// <summary>
            /// A limit of 20 is below the 24 vertices this layout needs.
            /// </summary>
            int IMesh.maxSupportedVertexCount => 20;
        }

        [Fact]
        public void AMeshBeyondTheTargetsVertexLimitIsRefused()
        {
            EngineHost.Reset();
            EngineHost.Step();

            var e = Assert.Throws<MeshTooLargeException>(() => Generate(new SmallMesh(), SplineMeshGenerator.MeshType.RenderMesh));
            // The exception reports the 24 vertices the mesh would need.
            Assert.Equal(24, e.ExpectedVertexCapacity);
        }
    }
}
