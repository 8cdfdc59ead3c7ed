/*
 * Checks how connector points are registered with Mediator and looked up there. One test moves a
 * free connector, announces the move, and disables the connector. The other builds two roads with
 * the RoadTests helpers. It finds the second road's start connector by its local id and attaches
 * it to the end of the first road, which links their terrain strips.
 */
using UnityEngine;
using VALTERO.NodeBasedLevelEditing;
using VALTERO.NodeBasedLevelEditing.Connectors;
using Xunit;
using static Tests.LevelEditing.RoadTests;
using Side = VALTERO.NodeBasedLevelEditing.RoadDefinitionPart.Side;

namespace Tests.LevelEditing
{
    public class ConnectorTests
    {
        [Fact]
        public void AFreeConnectorIsFoundThroughTheMediatorWhereverItIsMoved()
        {
            EngineHost.Reset();
            // A road not yet given its definition is skipped by the lookups.
            new GameObject("unfinished road").AddComponent<RoadCreator>();
            // The road on the line above is created without a definition and stays in the scene,
            // so every lookup below has to skip it.
            var connector = new GameObject("connector").AddComponent<FreeConnector>();
            connector.transform.position = new Vector3(1, 2, 3);
            // Index 0 is the connector's point; its id must be valid before Mediator can resolve
            // it.
            var point = ((IProvider)connector).GetPoint(0).point;
            Assert.NotEqual(Point.Invalid, point);
            Near(new Vector3(1, 2, 3), Mediator.FindPoint(point).Value.WorldPosition);

            connector.transform.position = new Vector3(4, 0, 0);
            EvaluatedPoint? announced = null;
            // The listener resolves the announced point at once, so the assertion shows the
            // position at the moment of the move, (4,0,0) and not (1,2,3).
            System.Action<Mediator.ConnectorPointMovedArgs> listener = moved => announced = Mediator.FindPoint(moved.evaluatedPoint.point);
            Mediator.Moved += listener;
            Mediator.OnMoved(new Mediator.ConnectorPointMovedArgs { evaluatedPoint = ((IProvider)connector).GetPoint(0) });
            Mediator.Moved -= listener;
            Near(new Vector3(4, 0, 0), announced.Value.WorldPosition);

            // Once the connector is disabled, Mediator no longer finds its point.
            connector.enabled = false;
            Assert.Null(Mediator.FindPoint(point));
        }

        [Fact]
        public void ATerrainStripFindsItsNeighbourOnTheRoadAttachedAtItsEnd()
        {
            EngineHost.Reset();
            // The first road has a lane as part 1 and a left terrain strip as part 2.
            var first = Road(StraightSpline("first", 1), Lane(1, Side.Left, 3), Terrain(2, Side.Left));
            var secondSpline = StraightSpline("second", 1);
            secondSpline.transform.position = new Vector3(0, 0, 10);
            // The second road's part 3 is a start connector with local id 7, and its terrain
            // strip, part 4, points at that id through ConnectorIdForStart.
            var second = Road(secondSpline, Lane(1, Side.Left, 3),
                Part<RoadDefinitionPartConnector>(3, p => { p.IsStartConnector = true; p.LocalConnectorId = 7; }),
                Part<RoadDefinitionPartTerrainGeometry>(4, p => { p.AttachSide = Side.Left; p.ConnectorIdForStart = 7; }));
            first.BuildRoad(true);
            second.BuildRoad(true);

            // The second road's start connector, found by its id, sits where the first road ends.
            var start = ((IProvider)second).GetPoint(0);
            Near(new Vector3(0, 0, 10), Mediator.FindPoint(start.point).Value.WorldPosition);
            var source = default(RoadCreator.PointWithSource);
            Assert.True(second.GetPoint(start.point, ref source));
            // The point comes from curve 0, part 3 and fixed id 7, the connector part set up
            // above.
            Assert.Equal((0, 3, 7), (source.curveIndex, source.partId, source.fixedSourceId));
            // GetPoint returns false on the first road, which does not own this point.
            Assert.False(first.GetPoint(start.point, ref source));
            // Looking the point up again gives the same id.
            Assert.Equal(start.point, ((IProvider)second).GetPoint(0).point);

            // Once the first road's end is attached to the second road's start connector, its
            // terrain strip takes the second road's strip as the next one.
            first.Spline.EndAttachment = start.point;
            var terrain = first.GetPartInSegment(0, 2).GetComponent<RoadSideTerrain>();
            Assert.Same(second.GetPartInSegment(0, 4).GetComponent<RoadSideTerrain>(), terrain.NextSegmentTerrain);
        }
    }
}
