/*
 * Tests the procedural road tools on straight splines along +z. RoadCreator builds lane and
 * roadside-terrain meshes for each spline segment from part definitions and prunes them on
 * rebuild, while decoration and track components build their meshes on worker threads through the
 * delayed update queue. The static helpers assemble splines, parts and definitions, and several
 * are internal, so other test classes can use them. The asynchronous tests step the engine once
 * after Reset, then step frames until a mesh appears, and HeldWorkers stalls the global job system
 * so that a build can be edited while it is still pending.
 */
using System;
using System.Linq;
using System.Threading;
using SportGamesCollection.LevelEditing.SplineTracks;
using Tests.Disciplines;
using UnityEngine;
using VALTERO.DelayedUpdateQueue;
using VALTERO.NodeBasedLevelEditing;
using VALTERO.Parallelism;
using Xunit;
using Side = VALTERO.NodeBasedLevelEditing.RoadDefinitionPart.Side;

namespace Tests.LevelEditing
{
    public class RoadTests
    {
        /// <summary>
        /// The tolerance is 1e-3, looser than for the rig helpers, to allow for positions sampled
        /// along a spline.
        /// </summary>
        internal static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
        }

        // A straight spline along +z, each curve 10 long.
        internal static BSpline StraightSpline(string name, int curves)
        {
            var spline = new GameObject(name).AddComponent<BSpline>();
            // Worked: two curves give 2·3+1 = 7 points spaced 10/3 apart, from z 0 to 20, and each
            // cubic curve spans three intervals, that is 10 units.
            spline.points = Enumerable.Range(0, curves * 3 + 1).Select(i => new Vector3(0, 0, i * 10f / 3f)).ToArray();
            // One up vector for each curve end, so curves + 1 of them.
            spline.up = Enumerable.Repeat(Vector3.up, curves + 1).ToArray();
            return spline;
        }

        /// <summary>
        /// The UniqueId is what GetPartInSegment takes as its second argument when the tests look
        /// up a part's GameObject.
        /// </summary>
        internal static T Part<T>(int id, Action<T> setup) where T : RoadDefinitionPart
        {
            var part = ScriptableObject.CreateInstance<T>();
            part.UniqueId = id;
            setup(part);
            return part;
        }

        internal static RoadDefinitionPartLaneGeometry Lane(int id, Side side, float width)
        {
            return Part<RoadDefinitionPartLaneGeometry>(id, p => { p.AttachSide = side; p.Width = width; });
        }

        internal static RoadDefinitionPartTerrainGeometry Terrain(int id, Side side)
        {
            return Part<RoadDefinitionPartTerrainGeometry>(id, p => p.AttachSide = side);
        }

        /// <summary>
        /// Adds the creator to the spline's own GameObject, with a single definition holding the
        /// parts in the given order.
        /// </summary>
        internal static RoadCreator Road(BSpline spline, params RoadDefinitionPart[] parts)
        {
            var definition = ScriptableObject.CreateInstance<RoadDefinitionData>();
            definition.Parts.AddRange(parts);
            var creator = spline.gameObject.AddComponent<RoadCreator>();
            creator.SegmentDefinitions.Add(definition);
            return creator;
        }

        // The vertices of a part's mesh, whose faces all look up (the left side's wound the other way).
        private static Vector3[] Vertices(RoadCreator creator, int segment, int part)
        {
            // Fetches the part's generated GameObject in that segment and reads the mesh from its
            // MeshFilter.
            var mesh = creator.GetPartInSegment(segment, part).GetComponent<MeshFilter>().sharedMesh;
            Assert.All(mesh.normals, n => Near(Vector3.up, n));
            return mesh.vertices;
        }

        [Fact]
        public void TheRoadCreatorBuildsTheLanesAndTheTerrainBesideTheOuterLanes()
        {
            EngineHost.Reset();
            // Left lanes 1 (2.5 wide) and 3 (1.5 wide) stack outwards from the centre and lane 2
            // (2 wide) goes right; terrain parts 4 and 5 hang on the sides.
            var creator = Road(StraightSpline("road", 2),
                Lane(1, Side.Left, 2.5f), Lane(2, Side.Right, 2), Lane(3, Side.Left, 1.5f),
                Terrain(4, Side.Left), Terrain(5, Side.Right));
            creator.BuildRoad(true);

            // Terrain 4 binds to lane 3, the outermost on the left rather than the first one
            // defined, and terrain 5 binds to lane 2.
            Assert.Same(creator.GetPartInSegment(1, 3).GetComponent<ProceduralRoad>(), creator.GetPartInSegment(1, 4).GetComponent<RoadSideTerrain>().Road);
            Assert.Same(creator.GetPartInSegment(1, 2).GetComponent<ProceduralRoad>(), creator.GetPartInSegment(1, 5).GetComponent<RoadSideTerrain>().Road);
            // Segment 1 runs from z = 10 to 20, in rows and columns about a unit apart (11 x 4 for
            // 2.5 wide), each lane from the edge it stacks on: 2.5 + 1.5 to the left, 2 to the right.
            var lane = Vertices(creator, 1, 1);
            // Worked: 10 long gives 11 rows and 2.5 wide gives 4 columns, so index 3 ends row 0
            // and 43 = 10·4+3 ends row 10.
            Assert.Equal(11 * 4, lane.Length);
            Near(new Vector3(0, 0, 10), lane[0]);
            Near(new Vector3(-2.5f, 0, 10), lane[3]);
            Near(new Vector3(-2.5f, 0, 20), lane[43]);
            var outerLane = Vertices(creator, 1, 3);
            Near(new Vector3(-2.5f, 0, 10), outerLane[0]);
            // The outer lane runs from the first lane's edge at −2.5 out to −4 = −(2.5+1.5).
            Near(new Vector3(-4, 0, 20), outerLane.Last());
            Near(new Vector3(2, 0, 20), Vertices(creator, 1, 2).Last());
            // Each of the terrain's 10 rings has both its edges at every row; the first ring runs
            // from the outer lane's edge 0.5 outwards.
            var terrain = Vertices(creator, 1, 4);
            // Worked: 11 rows × 10 rings × 2 edges = 220 vertices, stored row by row as inner then
            // outer edge, so index 200 starts row 10.
            Assert.Equal(11 * 10 * 2, terrain.Length);
            Near(new Vector3(-4, 0, 10), terrain[0]);
            Near(new Vector3(-4.5f, 0, 10), terrain[1]);
            Near(new Vector3(-4, 0, 20), terrain[10 * 10 * 2]);
            // Index 201 is the outer edge of row 10's first ring; it lies 0.5 past lane 2's edge
            // at x = 2.
            Near(new Vector3(2.5f, 0, 20), Vertices(creator, 1, 5)[10 * 10 * 2 + 1]);
        }

        [Fact]
        public void ALaneIsLiftedByItsHeightProfile()
        {
            EngineHost.Reset();
            var raised = Part<RoadDefinitionPartLaneGeometry>(1, p => { p.AttachSide = Side.Right; p.Width = 2;
                p.HeightProfile = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0.3f)); });
            var exact = Part<RoadDefinitionPartLaneGeometry>(2, p => { p.AttachSide = Side.Left; p.ExactHeightProfileTesselation = true;
                p.HeightProfile = new AnimationCurve(new Keyframe(0, 0), new Keyframe(2, 0.1f), new Keyframe(5, 0.4f)); });
            var creator = Road(StraightSpline("road", 1), raised, exact);
            creator.BuildRoad(true);

            // Three columns across the 2 wide lane, rising to 0.3 at its outer edge.
            var lane = creator.GetPartInSegment(0, 1).GetComponent<MeshFilter>().sharedMesh.vertices;
            // Index 0 is the centre edge at the spline's start, and the last vertex is the outer
            // edge of the row at z 10.
            Near(new Vector3(0, 0, 0), lane[0]);
            Near(new Vector3(2, 0.3f, 10), lane.Last());
            // Exact tesselation: 5 wide, one column at each key's time and height.
            var exactLane = creator.GetPartInSegment(0, 2).GetComponent<MeshFilter>().sharedMesh.vertices;
            // Worked: 11 rows along the 10-long curve times the three keys gives 33 vertices.
            Assert.Equal(11 * 3, exactLane.Length);
            // Index 1 is row 0's second column, from the key at time 2, mirrored to x = −2 on the
            // left with height 0.1.
            Near(new Vector3(-2, 0.1f, 0), exactLane[1]);
            Near(new Vector3(-5, 0.4f, 10), exactLane.Last());
        }

        [Fact]
        public void RebuildingKeepsThePartsStillDefinedAndRemovesTheRest()
        {
            EngineHost.Reset();
            var spline = StraightSpline("road", 2);
            var lane = Lane(1, Side.Left, 3);
            var marking = Part<RoadDefinitionPartRoadMarkingDecal>(2, p => { });
            var creator = Road(spline, lane, marking, Terrain(3, Side.Left),
                Part<RoadDefinitionPartConnector>(4, p => p.LocalConnectorId = 1));
            creator.BuildRoad(true);
            // Kept so that the test can later check that this very GameObject was destroyed.
            var laneObject = creator.GetPartInSegment(1, 1);

            // The last definition serves the segments past the end of the list; a marking is
            // generated by a ProceduralRoad, a connector by nothing; neighbouring strips find each other.
            Assert.NotNull(creator.GetPartInSegment(1, 2).GetComponent<ProceduralRoad>());
            // The connector, id 4, gets no GameObject in segment 0.
            Assert.Null(creator.GetPartInSegment(0, 4));
            var firstTerrain = creator.GetPartInSegment(0, 3).GetComponent<RoadSideTerrain>();
            // The terrain strips link forwards from segment 0 to segment 1, and the first strip
            // has no predecessor.
            Assert.Same(creator.GetPartInSegment(1, 3).GetComponent<RoadSideTerrain>(), firstTerrain.NextSegmentTerrain);
            Assert.Null(firstTerrain.PrevSegmentTerrain);

            // With one definition, the definition for segment 0 is the shared one, so removing the
            // marking affects every segment.
            creator.FindDefinitionForPart(0).Parts.Remove(marking);
            // Worked: 4 points = 1·3+1 and 2 up vectors leave a single curve, so segment 1
            // disappears.
            spline.points = spline.points.Take(4).ToArray();
            spline.up = spline.up.Take(2).ToArray();
            creator.BuildRoad(true);

            Assert.Null(creator.GetPartInSegment(0, 2));
            Assert.Null(creator.GetPartInSegment(1, 1));
            // The container GameObject of segment 1 is removed as well, not only its parts.
            Assert.Null(creator.transform.Find(RoadCreator.SegmentNamePrefix + 1));
            Assert.NotNull(creator.GetPartInSegment(0, 1));
            // Unity's overloaded == reports a destroyed object as null, whereas Assert.Null checks
            // the C# reference, which still exists.
            Assert.True(laneObject == null);
        }

        // A flat quad from z = 0 to z = length, as a decoration part.
        private static MeshPart Quad(float length)
        {
            var mesh = new Mesh { name = "quad" };
            // Spans x −1 to 1 and z 0 to length; Length gives the same extent to the layout.
            mesh.vertices = new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(-1, 0, length), new Vector3(1, 0, length) };
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
            var prefab = new GameObject("quad");
            prefab.AddComponent<MeshFilter>().sharedMesh = mesh;
            prefab.AddComponent<MeshRenderer>();
            return new MeshPart { Prefab = prefab, Length = length };
        }

        /// <summary>
        /// Two named parts, post (length 2) and gap (length 1); layouts refer to them by name, and
        /// their indexes 0 and 1 follow the order of adding.
        /// </summary>
        private static RoadDecorationTemplateBase Template(string rule)
        {
            var template = ScriptableObject.CreateInstance<RoadDecorationTemplateBase>();
            template.Parts.Add(new RoadDecorationTemplateBase.NamedPart { Name = "post", Part = Quad(2) });
            template.Parts.Add(new RoadDecorationTemplateBase.NamedPart { Name = "gap", Part = Quad(1) });
            template.LayoutRule = rule;
            return template;
        }

        // Steps frames until the component's queued update has built its mesh on the worker
        // threads and applied it.
        private static Mesh BuiltMesh(Component component)
        {
            var filter = component.GetComponent<MeshFilter>();
            // A missing mesh here shows that the build has not run synchronously when the
            // component was set up.
            Assert.Null(filter.sharedMesh);
            // Polls with StepUntil, limit 5000, sleeping 1 ms between tries, until an assigned
            // mesh has vertices.
            DisciplineStage.StepUntil(() => filter.sharedMesh != null && filter.sharedMesh.vertexCount > 0, 5000, _ => Thread.Sleep(1));
            return filter.sharedMesh;
        }

        // Holds every worker of the global job system until disposed (a blocker each, and spares
        // queued ahead of what comes later), so a build's jobs wait in the queue: the build runs.
        private sealed class HeldWorkers : IDisposable
        {
            /// <summary>
            /// Stays closed until Dispose, so every blocker job waits on it.
            /// </summary>
            private readonly ManualResetEventSlim released = new ManualResetEventSlim(false);
            private readonly JobNetwork blockers = new JobNetwork(GlobalJobSystem.Instance);

            public HeldWorkers()
            {
                for (int i = 0; i < Environment.ProcessorCount + 2; i++)
                    blockers.AddJob(new AutoFinishWorkDelegateJob("hold", () => released.Wait()));
            }

            public void Dispose()
            {
                released.Set();
                // Waits for every blocker to end, so no hold job outlives the block that created
                // it.
                blockers.WaitAllFinished();
            }
        }

        /// <summary>
        /// The highest z in the mesh shows how far along the spline the build reached.
        /// </summary>
        private static float FarthestZ(Component component) =>
            component.GetComponent<MeshFilter>().sharedMesh.vertices.Max(v => v.z);

        // Asks for the component's update as the frame loop does, moves the spline's end to z while
        // that build runs and asks again; once the jobs are done the mesh reaches the new end.
        private static void EditWhileBuilding(Component component, BSpline spline, float z)
        {
            using (new HeldWorkers())
            {
                // This request starts a build whose jobs cannot run while the workers are held.
                UpdateQueue.Enqueue((IDelayUpdateable)component);
                EngineHost.Step();
                spline.SetControlPoint(spline.points.Length - 1, new Vector3(0, 0, z));
                // The second request arrives after the edit, while the first build is still
                // pending.
                UpdateQueue.Enqueue((IDelayUpdateable)component);
                EngineHost.Step();
            }
            DisciplineStage.StepUntil(() => FarthestZ(component) >= z - 0.01f, 2000, _ => Thread.Sleep(1));
            // Precision 2 compares both values rounded to two decimals.
            Assert.Equal(z, FarthestZ(component), 2);
        }

        private static RoadAssetRepeat GuardRail(BSpline spline)
        {
            // Parenting the decoration under a GameObject named for segment 1 places it on the
            // spline's second curve, z 10 to 20 in the test.
            var segment = new GameObject(RoadCreator.SegmentNamePrefix + 1);
            segment.transform.SetParent(spline.transform, false);
            var decorationObject = new GameObject("guard rail");
            decorationObject.transform.SetParent(segment.transform, false);
            var decoration = decorationObject.AddComponent<RoadAssetRepeat>();
            // The rule post* lets posts repeat to fill the segment.
            decoration.Template = Template("post*");
            return decoration;
        }

        [Fact]
        public void RoadAssetRepeatBendsItsTemplateAlongItsSegment()
        {
            EngineHost.Reset();
            EngineHost.Step();
            var spline = StraightSpline("road", 2);
            var decoration = GuardRail(spline);
            var decorationObject = decoration.gameObject;

            // Five posts of 2 along the second curve, z 10 to 20; the render mesh is the collider.
            var mesh = BuiltMesh(decoration);
            // Five quads of 4 vertices each.
            Assert.Equal(5 * 4, mesh.vertexCount);
            Assert.Equal(10, mesh.vertices.Min(v => v.z), 2);
            Assert.Equal(20, mesh.vertices.Max(v => v.z), 2);
            Assert.Same(mesh, decorationObject.GetComponent<MeshCollider>().sharedMesh);
            // The built mesh is also registered in the procedural mesh container of the
            // decoration's GameObject.
            Assert.True(ProceduralMeshContainerUtility.GetContainerRelatedToGameObject(decorationObject).Contains(mesh));
        }

        private static SplineTrack Track(BSpline spline)
        {
            var trackObject = new GameObject("track mesh");
            trackObject.transform.SetParent(spline.transform, false);
            var track = trackObject.AddComponent<SplineTrack>();
            // Empty Sections and PlaceableSections, so only start, straight and finish tiles get
            // laid.
            track.Sections = new SplineTrack.Section[0];
            track.Tileset = ScriptableObject.CreateInstance<SplineTrackTileset>();
            track.Tileset.StartPrefab = Quad(1);
            track.Tileset.StraightPrefab = Quad(2);
            track.Tileset.FinishPrefab = Quad(1);
            track.Tileset.PlaceableSections = new SplineTrackTileset.SectionTiles[0];
            return track;
        }

        [Fact]
        public void SplineTrackLaysItsTilesFromStartToFinish()
        {
            EngineHost.Reset();
            EngineHost.Step();
            var spline = StraightSpline("track", 1);
            var track = Track(spline);
            var trackObject = track.gameObject;

            // Start 1, four straights of 2 and finish 1 over the length of 10; the collider gets a
            // mesh of its own.
            var mesh = BuiltMesh(track);
            // Six tiles of 4 vertices each.
            Assert.Equal(6 * 4, mesh.vertexCount);
            Assert.Equal(0, mesh.vertices.Min(v => v.z), 2);
            Assert.Equal(10, mesh.vertices.Max(v => v.z), 2);
            Assert.NotSame(mesh, trackObject.GetComponent<MeshCollider>().sharedMesh);
        }

        [Fact]
        public void AnEditMadeWhileABuildRunsIsBuiltAndUpdateMeshImmediatelyWaitsForIt()
        {
            EngineHost.Reset();
            EngineHost.Step();
            var road = StraightSpline("road", 2);
            var decoration = GuardRail(road);
            // The initial build completes before the edit, so the later mesh can only come from
            // the rebuild.
            BuiltMesh(decoration);
            EditWhileBuilding(decoration, road, 30);

            // A one-curve track ends at z 10, and the edit moves that end to 20.
            var spline = StraightSpline("track", 1);
            var track = Track(spline);
            BuiltMesh(track);
            EditWhileBuilding(track, spline, 20);

            // Called while a queued build runs, it returns with the mesh of the spline as it is.
            using (new HeldWorkers())
            {
                UpdateQueue.Enqueue(track);
                EngineHost.Step();
                // Index 3 is the last of the single curve's 4 points.
                spline.SetControlPoint(3, new Vector3(0, 0, 30));
                track.UpdateMeshImmediately();
                // Checked before the held workers are released.
                Assert.Equal(30, FarthestZ(track), 2);
            }
        }

        [Fact]
        public void ATemplatesLayoutNamesItsPartsAndRepeatsItsRandomChoices()
        {
            EngineHost.Reset();
            // Post first, then a parenthesised group containing a 1' entry and a gap%.
            var template = Template("(post, 1' gap%)");
            // Lays the template out over 20 units and prints each item as index:length, rounded to
            // 3 places.
            string Describe(VALTERO.NodeBasedLevelEditing.Layout1D.ILayoutItem layout) =>
                string.Join(" ", layout.Compute(20).Select(i => i.Item + ":" + Math.Round(i.Length, 3)));

            var first = Describe(template.MakeLayout());
            // The post's length is fixed at 2; the gap's length follows the random choices.
            Assert.StartsWith("0:2 1:", first);
            // A second layout of the same template repeats the same random choices.
            Assert.Equal(first, Describe(template.MakeLayout()));
            template.LayoutRule = "post, rail";
            // The rule names rail, which the template lacks, so MakeLayout throws.
            Assert.Throws<ArgumentException>(() => template.MakeLayout());
        }
    }
}
