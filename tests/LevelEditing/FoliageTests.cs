using System.Linq;
using System.Text.Json;
using UnityEngine;
using VALTERO.MassPlacement;
using VALTERO.SlopeBasedBlending;
using Xunit;

namespace Tests.LevelEditing
{
    public class FoliageTests
    {
        // A flat 10 x 10 terrain around the origin, every vertex painted with vertical layer 1,
        // horizontal layer 0 and the given foliage density, and a renderer growing one kind of
        // foliage (radius 1, one sample per cell, slope band minSlope to 1 with no fuzz at its
        // edges, so flat ground lies in the default band) on growsOnLayer.
        private static FoliageRenderer Terrain(float density, int growsOnLayer, float minSlope = 0)
        {
            var mesh = new Mesh { name = "terrain" };
            mesh.vertices = new[] { new Vector3(-5, 0, -5), new Vector3(-5, 0, 5), new Vector3(5, 0, -5), new Vector3(5, 0, 5) };
            mesh.normals = Enumerable.Repeat(Vector3.up, 4).ToArray();
            var paint = SlopeBasedColorBitsPacker.Pack(new SlopeBasedColorBitsPackerForDefaultShader().PackTextureIndices(1, 0, 0f, 1f, density));
            mesh.colors32 = Enumerable.Repeat(paint, 4).ToArray();
            mesh.triangles = new[] { 0, 1, 2, 2, 1, 3 };
            mesh.RecalculateBounds();

            var go = new GameObject("terrain");
            go.AddComponent<MeshCollider>().sharedMesh = mesh;
            var renderer = go.AddComponent<FoliageRenderer>();
            renderer.FuzzyScale = 0;
            var distribution = ScriptableObject.CreateInstance<PlacementDistribution>();
            distribution.SampleSize = 1;
            distribution.Samples.Add(new PlacementDistribution.Sample { Position = new Vector2(0.5f, 0.5f), Probability = 1 });
            var database = ScriptableObject.CreateInstance<FoliageDatabase>();
            database.DefaultPlacementDistribution = distribution;
            database.Elements.Add(new FoliageDatabase.Element
            {
                Name = "grass", Radius = 1, MinSlope = minSlope, MaxSlope = 1, MinScale = 1, MaxScale = 1, GrowsOnLayers = new[] { growsOnLayer },
            });
            renderer.FoliageSource = database;
            return renderer;
        }

        // The positions of the placed instances, as the scene would save them.
        private static Vector3[] Instances(FoliageRenderer renderer)
        {
            var groups = JsonDocument.Parse(JsonUtility.ToJson(renderer)).RootElement.GetProperty("Groups");
            return groups.EnumerateArray().SelectMany(g => g.GetProperty("Instances").EnumerateArray())
                .Select(i => i.GetProperty("Position"))
                .Select(p => new Vector3(p.GetProperty("x").GetSingle(), p.GetProperty("y").GetSingle(), p.GetProperty("z").GetSingle()))
                .ToArray();
        }

        [Fact]
        public void AnEnabledFoliageRendererDistributesItsFoliageOverTheTerrain()
        {
            EngineHost.Reset();
            var renderer = Terrain(1f, 1);
            EngineHost.Step();

            var positions = Instances(renderer);
            // About one instance per square unit, all on the terrain's surface.
            Assert.InRange(positions.Length, 80, 121);
            Assert.All(positions, p => Assert.True(Mathf.Abs(p.y) < 1e-4f && Mathf.Abs(p.x) <= 5 && Mathf.Abs(p.z) <= 5));
        }

        [Fact]
        public void FoliageGrowsOnlyWherePaintedDenseEnoughOnItsLayersWithinItsSlopeBand()
        {
            EngineHost.Reset();
            var sparse = Terrain(0f, 1);
            var otherLayer = Terrain(1f, 7);
            var steepOnly = Terrain(1f, 1, 0.5f);
            EngineHost.Step();

            Assert.Empty(Instances(sparse));
            Assert.Empty(Instances(otherLayer));
            Assert.Empty(Instances(steepOnly));
        }
    }
}
