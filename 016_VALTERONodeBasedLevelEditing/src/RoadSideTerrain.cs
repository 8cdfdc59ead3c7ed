/*
 * Builds and maintains a procedural terrain strip that reaches sideways from one side of a road
 * segment, rising along a profile curve. A road creator gives each instance its segment index and
 * definition part through Configure. Enabling the component queues it for a delayed rebuild, and
 * Build or DelayUpdate run UpdateMesh. UpdateMesh first snapshots the noise factor and profile of
 * the neighbouring strips, found through the overrides or by walking road definitions and attached
 * splines. It then uses WireEvaluator to place vertices along the road's extrusion edge, blending
 * heights halfway toward each neighbour at the strip ends and scaling them with world-space Perlin
 * noise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VALTERO.DelayedUpdateQueue;
using VALTERO.SlopeBasedBlending;


using VALTERO.NodeBasedLevelEditing;
using VALTERO.NodeBasedLevelEditing.Connectors;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// GetComponent fetches the MeshFilter and MeshRenderer in UpdateMesh and in the painting
    /// properties. Because it runs in edit mode, OnEnable also queues a rebuild in the editor.
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    [ExecuteInEditMode]
    [RoadPartGeneratorFor(RoadPartType=typeof(RoadDefinitionPartTerrainGeometry))]
    public class RoadSideTerrain : MonoBehaviour, IRoadPartGenerator, IDelayUpdateable, ISlopeBlendPaintable
    {
        #region Private field serialized for cloning
        /// <summary>
        /// Set only by Configure, and must be set before any build or adjacency lookup, since the
        /// Road property and every neighbour search start from these three values.
        /// </summary>
        [SerializeField] private RoadCreator roadCreator;
        [SerializeField] private RoadDefinitionPartTerrainGeometry part;
        [SerializeField] private int segmentIndex;
        #endregion

        #region meta
        #endregion

        #region parameters
        public float VStretch = 1f;
        /// <summary>
        /// Number of rings extruded outward from the road edge. Every use clamps it to
        /// SegmentSizes.Length - 1, which is 24, and a value of 0 yields an empty mesh.
        /// </summary>
        public int SegmentCount = 10;
        /// <summary>
        /// Height over normalized distance from the road edge. It is sampled at the cumulative ring
        /// distance divided by the full table length of 273.5, so with 10 rings only about the
        /// first 0.086 of the curve is used.
        /// </summary>
        public AnimationCurve Profile = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,0));
        /// <summary>
        /// Scales the Perlin term in ComputeWorldSpaceNoiseFactor; near the strip ends it is
        /// blended toward the neighbours' factors.
        /// </summary>
        public float NoiseFactor = 1f;
        /// <summary>
        /// When set, NextSegmentTerrain returns it without any search.
        /// </summary>
        [Tooltip("Manually override the 'next' adjacent terrain")]
        public RoadSideTerrain NextTerrainOverride;
        [Tooltip("Manually override the 'previous' adjacent terrain")]
        public RoadSideTerrain PrevTerrainOverride;

        /// <summary>
        /// Prefix sum in which entry i is the total width of rings 0 through i, so {0, 0.5, 0.5}
        /// gives {0, 0.5, 1}. Reads widths[0] without a check, so the input must not be empty.
        /// </summary>
        private static float[] SummarizeSegmentSizes(float[] widths)
        {
            float[] result = new float[widths.Length];
            result[0] = widths[0];
            for (int i = 1; i < result.Length; ++i)
            {
                result[i] = result[i - 1] + widths[i];
            }
            return result;
        }

        /// <summary>
        /// Width of each ring, fine near the road and coarse further out. There are 25 entries, so
        /// at most 24 rings are built, and entry 0 is zero so the first boundary lies on the edge
        /// itself.
        /// </summary>
        public readonly static float[] SegmentSizes = new float[] {
            0,       //0
            0.5f,     //1
            0.5f,       //2
            0.5f,
            1f,
            3f,
            3f,
            5f,
            5f,
            5f,
            10f,
            20f,
            25f,
            25f,
            25f,
            25f,
            25f,
            15f,
            15f,
            15f,
            10f,
            10f,
            10f,
            10f,
            10f,
            };
        /// <summary>
        /// Distance of each ring boundary from the edge, running from 0 to 273.5. Static
        /// initializers run in text order, so SegmentSizes is already filled when this runs.
        /// </summary>
        public static float[] CumulatedSegmentSizes = SummarizeSegmentSizes(SegmentSizes);

        /// <summary>
        /// Snapshot of the previous strip's parameters, or of this strip's own when there is no
        /// previous strip; refreshed at the start of UpdateMesh.
        /// </summary>
        [SerializeField] private TerrainParameters previousTerrainParameters;

        [SerializeField] private TerrainParameters nextTerrainParameters;

        /// <summary>
        /// The two values a strip blends toward its neighbours. Equals compares NoiseFactor and the
        /// profile's keyframes one by one, so two separate curve objects with identical keys count
        /// as equal.
        /// </summary>
        [System.Serializable]
        public struct TerrainParameters
        {
            public float NoiseFactor;
            public AnimationCurve Profile;

            public override bool Equals(object obj)
            {
                if (obj is TerrainParameters)
                {
                    TerrainParameters ob = (TerrainParameters)obj;
                    return (this.NoiseFactor == ob.NoiseFactor) &&
                        (this.Profile.length == ob.Profile.length) &&
                        this.Profile.keys.SequenceEqual(ob.Profile.keys);
                }
                return false;
            }

            public override int GetHashCode()
            {
                return NoiseFactor.GetHashCode() ^ Profile.GetHashCode();
            }
        }
        #endregion

        #region outputs
        /// <summary>
        /// Returns a snapshot whose profile is a new AnimationCurve built from this curve's keys,
        /// so later edits to Profile leave stored snapshots as they were.
        /// </summary>
        public TerrainParameters Parameters
        {
            get
            {
                return new TerrainParameters()
                {
                    NoiseFactor = this.NoiseFactor,
                    Profile = new AnimationCurve(this.Profile.keys)
                };
            }
        }
        #endregion

        #region adjacency
        public RoadDefinitionPart.Side Side
        {
            get
            {
                return part.AttachSide;
            }
        }

        /// <summary>
        /// Each access runs the adjacency search again because nothing is cached, so callers that
        /// read it several times repeat the lookup.
        /// </summary>
        public RoadSideTerrain NextSegmentTerrain
        {
            get
            {
                if (NextTerrainOverride != null)
                {
                    return NextTerrainOverride;
                }
                else
                {
                    return FindFittingAdjacentTerrain(segmentIndex + 1, this.part.AttachSide);
                }
            }
        }
        public RoadSideTerrain PrevSegmentTerrain
        {
            get
            {
                if (PrevTerrainOverride != null)
                {
                    return PrevTerrainOverride;
                }
                else
                {
                    return FindFittingAdjacentTerrain(segmentIndex - 1, this.part.AttachSide);
                }
            }
        }

        /// <summary>
        /// Finds the lane this strip follows. From the segment definition it keeps lane parts that
        /// are not pass-through and lie on this strip's side or are the centerpiece, and the last
        /// one in definition order wins. It returns that part object's Road component, or null when
        /// there is no such part or no spawned object.
        /// </summary>
        public IRoadPartGenerator Road
        {
            get
            {
                var currDef = roadCreator.FindDefinitionForPart(segmentIndex);
                var roadParts = new List<RoadDefinitionPartLaneGeometry>(
                    currDef.Parts.FindAll(x => ((x is RoadDefinitionPartLaneGeometry) &&
                    ((x as RoadDefinitionPartLaneGeometry).PassThrough==false) &&
                     (((x as RoadDefinitionPartLaneGeometry).AttachSide == this.part.AttachSide) || ((x as RoadDefinitionPartLaneGeometry).IsCenterpiece))))
                   .ConvertAll<RoadDefinitionPartLaneGeometry>(x => (x as RoadDefinitionPartLaneGeometry))
                    );
                if (roadParts.Count > 0)
                {
                    int id = -1;
                    id = roadParts[roadParts.Count - 1].UniqueId;
                    var partObject = roadCreator.GetPartInSegment(segmentIndex, id);
                    if (partObject == null)
                    {
                        return null;
                    }
                    return partObject.GetComponent<Road>() as IRoadPartGenerator;
                }
                return null;
            }
        }

        RoadDefinitionPart IRoadPartGenerator.RepresentedPart
        {
            get
            {
                return part;
            }
        }

        /// <summary>
        /// Finds the terrain strip on the same visual side in targetSegment. Inside this road's
        /// curve range it simply looks up that segment. Beyond either end it follows the spline's
        /// start or end attachment to the connected road, or, with no attachment, this part's own
        /// connector to another spline attached at that point. Any exception thrown on the way is
        /// swallowed and gives null.
        /// </summary>
        private RoadSideTerrain FindFittingAdjacentTerrain(int targetSegment, RoadDefinitionPart.Side side)
        {
            RoadCreator creator = roadCreator;
            BSpline spline = roadCreator.Spline;
            RoadDefinitionData definitionToLookAt = null;
            RoadDefinitionPart.Side sideToObserve = side;
            // -1 accepts the first terrain part on the observed side; a connected road sets it to
            // the one part wired to the connector.
            int checkId = -1;
            try
            {
                // These defaults make the side rule keep the side unchanged (false differs from
                // true) when the segment lies on this same road.
                bool isOtherOnStart = true;
                bool startIsConnected = false;
                if (targetSegment >= spline.CurveCount || targetSegment < 0)
                {
                    //Look beyond current road if required
                    Point located = Point.Invalid;
                    if (targetSegment < 0)
                    {
                        located = spline.StartAttachment;
                    }
                    else if(targetSegment >= spline.CurveCount && Point.Invalid != spline.EndAttachment)
                    {
                        located = spline.EndAttachment;
                    }
                    // Mediator resolves the attachment to the object owning that point, and its
                    // road creator and spline replace this road's for the rest of the search.
                    if (located != Point.Invalid)
                    {
                        startIsConnected = located == spline.StartAttachment;
                        var mediated = Mediator.FindPoint(located);
                        creator = mediated.Value.baseTransform.GetComponent<RoadCreator>();
                        spline = mediated.Value.baseTransform.GetComponent<BSpline>();
                        isOtherOnStart = false;
                        RoadCreator.PointWithSource pws = default(RoadCreator.PointWithSource);
                        // GetPoint fills pws with the other road's curve, connector part id and
                        // fixedSourceId. The chosen terrain part must list that id as its start or
                        // end connector, depending on which end of the other road the connector
                        // sits on.
                        if(creator.GetPoint(located, ref pws))
                        {
                            var roadP = creator.FindDefinitionForPart(pws.curveIndex).GetPartFromId(pws.partId)
                                as RoadDefinitionPartConnector;
                            isOtherOnStart = roadP.IsStartConnector;
                            // When two roads meet start-to-start or end-to-end they run in
                            // opposite directions, so this road's left is the other's right. For
                            // example, this road's start on the other's start connector gives true
                            // == true, and Left becomes Right.
                            sideToObserve = startIsConnected == isOtherOnStart ? (side == RoadDefinitionPart.Side.Left ? RoadDefinitionPart.Side.Right : RoadDefinitionPart.Side.Left) : side;
                            var roadPart = creator.FindDefinitionForPart(pws.curveIndex).Parts.Find(x =>
                             {
                                 var rdptg = x as RoadDefinitionPartTerrainGeometry;
                                 if (rdptg != null)
                                 {
                                     if (rdptg.AttachSide != sideToObserve)
                                     {
                                         return false; //have to have the proper attach side
                                     }

                                     if (isOtherOnStart)
                                     {
                                         return (rdptg.ConnectorIdForStart == pws.fixedSourceId);
                                     }
                                     else
                                     {
                                         return (rdptg.ConnectorIdForEnd == pws.fixedSourceId);
                                     }
                                 }
                                 return false;
                             }
                            );
                            // With no matching part this dereference throws, and the empty catch
                            // turns the search into a null result.
                            checkId = roadPart.UniqueId;
                        }


                        targetSegment = pws.curveIndex;
                       
                    }
                    else
                    {
                        // With no attachment on the spline, it falls back to this strip's own
                        // start or end connector id and looks for another spline attached at that
                        // connector's point.
                        int localConnectorIdToLookAt = targetSegment < 0 ? this.part.ConnectorIdForStart : this.part.ConnectorIdForEnd;
                        var connector = creator.FindDefinitionForPart(segmentIndex).Parts.Find(x =>
                        {
                            return (x is RoadDefinitionPartConnector) && ((x as RoadDefinitionPartConnector).LocalConnectorId == localConnectorIdToLookAt);
                        }) as RoadDefinitionPartConnector;
                        if (connector != null)
                        {
                            startIsConnected = connector.IsStartConnector;
                            located = creator.GetPoint(segmentIndex, localConnectorIdToLookAt).point;
                            //need to look in other splines considering this is the connector that's connected elsewhere
                            var allSplines = UnityEngine.Object.FindObjectsOfType<BSpline>();
                            var otherSplineIndex = Array.FindIndex(allSplines, s =>
                            {
                                if (s == spline) return false;//not interested in ones we've already checked, relatively obvious.
                                return s.StartAttachment == located || s.EndAttachment == located;
                            });
                            if (otherSplineIndex >= 0)
                            {

                                spline = allSplines[otherSplineIndex];
                                creator = spline.GetComponent<RoadCreator>();
                                isOtherOnStart = spline.StartAttachment == located;
                                // Entering the other spline at its start means curve 0; entering
                                // at its end means its last curve.
                                targetSegment = spline.StartAttachment == located ? 0 : spline.CurveCount - 1;
                            }
                        }
                    }
                }
                definitionToLookAt = creator.FindDefinitionForPart(targetSegment);
                //XNOR
                sideToObserve = startIsConnected == isOtherOnStart ? (side == RoadDefinitionPart.Side.Left ? RoadDefinitionPart.Side.Right : RoadDefinitionPart.Side.Left) : side;

                for (int i = 0; i < definitionToLookAt.Parts.Count; ++i)
                {
                    var other = definitionToLookAt.Parts[i] as RoadDefinitionPartTerrainGeometry;

                    if (other != null && other.AttachSide == sideToObserve)
                    {
                        // Takes the first terrain part on that side, or only the exact connected
                        // part when checkId is set. It returns at once, and gives null if that
                        // part has no spawned object.
                        if (checkId < 0 || checkId == other.UniqueId)
                        {
                            var otherPart = creator.GetPartInSegment(targetSegment, other.UniqueId);
                            return (otherPart == null) ? null : otherPart.GetComponent<RoadSideTerrain>();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        #endregion

        #region Query
        /// <summary>
        /// Reports whether a spline change calls for a rebuild. The result is true when the change
        /// touches this strip's road curve, the curve before it or the next two, checked by index
        /// on this spline and through the roads of the previous, next and next-next strips, which
        /// may lie on other splines. Road must be a ProceduralRoad here.
        /// </summary>
        public bool IsAffectedBySplineChange(ref BSpline.SplineChangedArgs changeArgs)
        {
            ProceduralRoad prevRoad = PrevSegmentTerrain != null ? PrevSegmentTerrain.Road as ProceduralRoad : null;
            ProceduralRoad nextRoad = NextSegmentTerrain != null ? NextSegmentTerrain.Road as ProceduralRoad : null;
            ProceduralRoad nextNextRoad = (NextSegmentTerrain != null && NextSegmentTerrain.NextSegmentTerrain != null) ? 
                NextSegmentTerrain.NextSegmentTerrain.Road as ProceduralRoad : null;
            var prevAffected = prevRoad != null && changeArgs.IsCurveAffected(prevRoad.WhichCurve);
            var nextAffected = nextRoad != null && changeArgs.IsCurveAffected(nextRoad.WhichCurve);
            var nextNextAffected = nextNextRoad != null && changeArgs.IsCurveAffected(nextNextRoad.WhichCurve);
            var curPrevAffected = changeArgs.IsCurveAffected((this.Road as ProceduralRoad).WhichCurve - 1);
            var curNextAffected = changeArgs.IsCurveAffected((this.Road as ProceduralRoad).WhichCurve + 1);
            var curNextNextAffected = changeArgs.IsCurveAffected((this.Road as ProceduralRoad).WhichCurve + 2);
            return changeArgs.IsCurveAffected((this.Road as ProceduralRoad).WhichCurve) || prevAffected || nextAffected || nextNextAffected || curPrevAffected || curNextAffected || curNextNextAffected;
        }
        #endregion


        #region Evaluation
        /// <summary>
        /// Copies the next strip's current parameters, or this strip's own when there is no next
        /// strip so the far half blends into itself. Returns whether the stored snapshot changed;
        /// the same action is also available from the context menu.
        /// </summary>
        [ContextMenu("Reset Stored Next Terrain Parameters")]
        private bool ResetNextTerrainParameters()
        {
            var stored = nextTerrainParameters;
            if (NextSegmentTerrain != null)
            {
                this.nextTerrainParameters = NextSegmentTerrain.Parameters;
            }
            else
            {
                this.nextTerrainParameters = this.Parameters;
            }
            return !stored.Equals(nextTerrainParameters);
        }
        [ContextMenu("Reset Stored Previous Terrain Parameters")]
        private bool ResetPrevTerrainParameters()
        {
            var stored = previousTerrainParameters;
            if (PrevSegmentTerrain != null)
            {
                previousTerrainParameters = PrevSegmentTerrain.Parameters;
            }
            else
            {
                previousTerrainParameters = this.Parameters;
            }
            return !stored.Equals(previousTerrainParameters);
        }
        #endregion
        #region MonoBehaviour functions

        /// <summary>
        /// Only queues the strip; the mesh is rebuilt later when the update queue calls
        /// DelayUpdate.
        /// </summary>
        private void OnEnable()
        {
            UpdateQueue.Enqueue(this);
        }
        #endregion

        /// <summary>
        /// t runs from 0 to 1 along the strip. The second half blends from this strip's factor
        /// halfway to the next one, and the first half from the midpoint with the previous strip up
        /// to this one's. With own 1 and next 3, t = 1 gives 2, and the next strip, with previous 1
        /// and own 3, also gives 2 at its t = 0.
        /// </summary>
        public float EvaluateNoiseFactor(float t)
        {
            float noiseFactor = NoiseFactor;
            if (t > 0.5)
            {
                noiseFactor = Mathf.Lerp(NoiseFactor, nextTerrainParameters.NoiseFactor, t - 0.5f);
            }
            else
            {
                noiseFactor = Mathf.Lerp(previousTerrainParameters.NoiseFactor, NoiseFactor, t + 0.5f);
            }
            return noiseFactor;
        }
        /// <summary>
        /// Uses the same halfway blending as EvaluateNoiseFactor, applied to the profile curves
        /// evaluated at the normalized distance s.
        /// </summary>
        public float EvaluateBaseElevation(float t, float s)
        {
            float elevation = 0;
            if (t > 0.5f)
            {
                elevation = Mathf.Lerp(Profile.Evaluate(s), nextTerrainParameters.Profile.Evaluate(s), t - 0.5f);
            }
            else
            {
                elevation = Mathf.Lerp(previousTerrainParameters.Profile.Evaluate(s), Profile.Evaluate(s), t + 0.5f);
            }
            return elevation;
        }

        /// <summary>
        /// Each ring has two vertices at every extrusion point, because rings do not share edge
        /// vertices, so 50 points and 10 rings give 1000. Returns 0 when SegmentCount is 0 or the
        /// edge has no points. It builds its own extrusion evaluator, so Road must resolve.
        /// </summary>
        public uint ComputeVertexCount()
        {
            IExtrusionEvaluator ee = this.Road.CreateExtrusionEvaluatorForPart(base.transform, this.part.AttachSide);
            var effectiveVerticalSegmentSize = (uint)Mathf.Min(SegmentCount, SegmentSizes.Length - 1);
            var extrusionVertexCount = ee.PointCount;
            if (SegmentCount == 0 || effectiveVerticalSegmentSize <= 0 || extrusionVertexCount == 0)
            {
                return 0;
            }
            return extrusionVertexCount * effectiveVerticalSegmentSize * 2;
        }

        /// <summary>
        /// Rebuilds the whole mesh: refreshes the neighbour snapshots, reuses or creates the shared
        /// mesh and clears it. It then fills the vertices, one packed blend colour per vertex and
        /// two triangles per ring for each step along the edge. When the vertex count is 0 the mesh
        /// is left empty.
        /// </summary>
        public void UpdateMesh()
        {
            // The blend into the neighbouring strips uses their parameters as they are now.
            ResetPrevTerrainParameters();
            ResetNextTerrainParameters();
            var meshFilter = GetComponent<MeshFilter>();
            // The filter's shared mesh is reused across rebuilds, and a new one is made only when
            // none is assigned.
            var mesh = meshFilter.sharedMesh;
            if (mesh == null)
            {
                meshFilter.sharedMesh = mesh = new Mesh();
            }
            // Clearing first stops old triangles from indexing past a new, possibly shorter vertex
            // array, and leaves the mesh empty on the early return.
            mesh.Clear(true);
            var vertexCount = ComputeVertexCount();
            if (vertexCount == 0)
            {
                return;
            }
            var wire = new WireEvaluator(this);
            var rings = (uint)Mathf.Min(SegmentCount, SegmentSizes.Length - 1);
            var points = (uint)wire.ExtrusionPointCount;
            var vertices = new Vector3[vertexCount];
            var colors = new Color32[vertexCount];
            // Each of the points - 1 steps along the edge gives every ring a quad of two
            // triangles, so 50 points and 10 rings need 49 * 10 * 6 = 2940 indices.
            var triangles = new int[(points - 1) * rings * 6];
            // Every vertex gets this same colour, packed from the default layers, slope threshold,
            // UV scale and foliage density.
            var blend = SlopeBasedColorBitsPacker.Pack(new SlopeBasedColorBitsPackerForDefaultShader().PackTextureIndices(
                DefaultBlendParamters.VerticalLayer, DefaultBlendParamters.HorizontalLayer, DefaultBlendParamters.SlopeThreshold,
                DefaultBlendParamters.UVScale, DefaultBlendParamters.FoliageDensity));
            var left = part.AttachSide == RoadDefinitionPart.Side.Left;
            int k = 0;
            for (uint n = 0; n < points; ++n)
            {
                for (uint s = 0; s < rings; ++s)
                {
                    // Each ring is a strip of its own: at every extrusion point it has its inner
                    // edge (vertex (n * rings + s) * 2) and its outer edge (the next vertex).
                    int v = (int)((n * rings + s) * 2);
                    vertices[v] = wire.GetSegmentOffsetVertex(n, s);
                    vertices[v + 1] = wire.GetSegmentOffsetVertex(n, s + 1);
                    colors[v] = colors[v + 1] = blend;
                    if (n == 0)
                    {
                        continue;
                    }
                    // The same ring at the point before; clockwise seen from above, mirrored on
                    // the left side.
                    int p = v - (int)rings * 2;
                    // With 10 rings, at n = 1 and s = 0 we get v = 20 and p = 0. The right side
                    // emits (0, 20, 1) and (1, 20, 21); the left side emits (0, 1, 20) and (1, 21,
                    // 20).
                    triangles[k++] = p; triangles[k++] = left ? p + 1 : v; triangles[k++] = left ? v : p + 1;
                    triangles[k++] = p + 1; triangles[k++] = left ? v + 1 : v; triangles[k++] = left ? v : v + 1;
                }
            }
            mesh.vertices = vertices;
            mesh.colors32 = colors;
            mesh.triangles = triangles;
            // Normals are averaged per vertex, so with separate vertices for each ring the shading
            // is not smoothed across ring borders.
            mesh.RecalculateNormals();
        }

        /// <summary>
        /// Samples Perlin noise in world X and Z at 0.05 per unit, so strips meeting at one world
        /// point read the same value. Mathf.Lerp clamps the result to 0.8–1.2. At offset 0 the
        /// power term is 0, which gives exactly 0.8.
        /// </summary>
        public float ComputeWorldSpaceNoiseFactor(Vector3 worldSpaceVertex, float noiseFactor, float offset)
        {
            float perlinValue = Mathf.PerlinNoise(worldSpaceVertex.x * 0.05f, worldSpaceVertex.z * 0.05f);
            float noiseStrength = perlinValue * noiseFactor;
            return Mathf.Lerp(0.8f, 1.2f, noiseStrength * Mathf.Pow(offset, 0.1f));
        }

        /// <summary>
        /// Holds per-vertex blend parameters keyed by segment and row, with defaults for vertices
        /// never set. Unity cannot serialize the dictionary, so OnBeforeSerialize flattens it into
        /// storedParameters, and OnAfterDeserialize rebuilds it and drops the array.
        /// </summary>
        [Serializable]
        private class BlendParametersStore : ISerializationCallbackReceiver
        {

            [Serializable]
            private struct VertexIdentity
            {
                public int Segment;
                public int Row;

                public override int GetHashCode()
                {
                    // Packs the low 16 bits of each field, so Segment 3 and Row 7 give 0x00030007.
                    // Larger values can collide in the hash, but Equals still compares the full
                    // fields.
                    return ((Segment & 0xffff) << 16) | (Row & 0xffff);
                }

                //override object.Equals
                public override bool Equals(object obj)
                {
                    var casted = (VertexIdentity)obj;
                    return casted.Row == this.Row && casted.Segment == this.Segment;
                }

            }
            [Serializable]
            private struct PerVertexBlendParameters
            {
                public VertexIdentity Vertex;
                public BlendParameters Parameters;
            }
            [SerializeField]
            private PerVertexBlendParameters[] storedParameters;
            private Dictionary<VertexIdentity, BlendParameters> perVertexBlendParameters =
                new Dictionary<VertexIdentity, BlendParameters>();
            /// <summary>
            /// A missing key falls back to DefaultBlendParamters instead of throwing.
            /// </summary>
            public BlendParameters Get(int segment, int row) {
                BlendParameters rv;
                if (!perVertexBlendParameters.TryGetValue(
                    new VertexIdentity() { Segment = segment, Row = row },
                    out rv))
                {
                    rv = DefaultBlendParamters;
                }
                return rv;
            }

            /// <summary>
            /// Overwrites an existing entry or adds a new one, so each vertex keeps at most one set
            /// of parameters.
            /// </summary>
            public void Set(int segment, int row, BlendParameters parameters)
            {
                
                var indexTuple = new VertexIdentity() { Segment = segment, Row = row };
                if (perVertexBlendParameters.ContainsKey(indexTuple))
                {
                    perVertexBlendParameters[indexTuple] = parameters;
                }
                else
                {
                    perVertexBlendParameters.Add(indexTuple, parameters);
                }
            }

            void ISerializationCallbackReceiver.OnBeforeSerialize()
            {
                storedParameters = new PerVertexBlendParameters[this.perVertexBlendParameters.Count];
                int i = 0;
                foreach (var kvp in this.perVertexBlendParameters)
                {
                    storedParameters[i] = new PerVertexBlendParameters()
                    {
                        Vertex = kvp.Key,
                        Parameters = kvp.Value
                    };
                    ++i;
                }

            }

            /// <summary>
            /// Dictionary.Add throws on a repeated key, so the array must hold each vertex once, as
            /// OnBeforeSerialize writes it.
            /// </summary>
            void ISerializationCallbackReceiver.OnAfterDeserialize()
            {
                this.perVertexBlendParameters.Clear();
                foreach(var entry in storedParameters)
                {
                    this.perVertexBlendParameters.Add(entry.Vertex, entry.Parameters);
                }
                this.storedParameters = null;
            }
        }



        #region MonoBehaviour-context built prefab builder
        #endregion

        /// <summary>
        /// The strip extrudes along the edge of the lane it follows, so the evaluator comes from
        /// Road.
        /// </summary>
        IExtrusionEvaluator IRoadPartGenerator.CreateExtrusionEvaluatorForPart(Transform targetLocalSpace, RoadDefinitionPart.Side whichSide)
        {
            return this.Road.CreateExtrusionEvaluatorForPart(targetLocalSpace, whichSide);
        }

        /// <summary>
        /// Requires an exact type match, so a subclass of RoadDefinitionPartTerrainGeometry is
        /// rejected.
        /// </summary>
        bool IRoadPartGenerator.IsCompatibleWith(RoadDefinitionPart part)
        {
            return (part.GetType() == typeof(RoadDefinitionPartTerrainGeometry));
        }

        void IRoadPartGenerator.Configure(RoadCreator roadCreator, int segmentIndex, RoadDefinitionPart part)
        {
            this.roadCreator = roadCreator;
            this.part = part as RoadDefinitionPartTerrainGeometry;
            this.segmentIndex = segmentIndex;
        }

        /// <summary>
        /// The immediate flag is ignored, and the mesh is always rebuilt at once.
        /// </summary>
        void IRoadPartGenerator.Build(bool immediate)
        {
            UpdateMesh();
        }

        #region IDelayUpdateable
        MonoBehaviour IDelayUpdateable.Behaviour
        {
            get { return this; }
        }

        int IDelayUpdateable.RelativePriority
        {
            get { return 500; }
        }
        #endregion

        #region ISlopeBlendPaintable
        Matrix4x4 ISlopeBlendPaintable.LocalToWorld
        {
            get { return this.transform.localToWorldMatrix; }
        }

        /// <summary>
        /// Mesh.vertices returns a copy, so edits to the returned array do not reach the mesh.
        /// </summary>
        Vector3[] ISlopeBlendPaintable.Vertices
        {
            get { return this.GetComponent<MeshFilter>().sharedMesh.vertices; }
        }

        Bounds ISlopeBlendPaintable.WorldBounds
        {
            get { return this.GetComponent<MeshRenderer>().bounds; }
        }

        /// <summary>
        /// Null when the material's _MainTex is not a Texture2DArray, because the cast uses as.
        /// </summary>
        Texture2DArray ISlopeBlendPaintable.AlbedoArray
        {
            get { return this.GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_MainTex") as Texture2DArray; }
        }

        /// <summary>
        /// Supplies the vertex colours in UpdateMesh and the fallback in BlendParametersStore.Get;
        /// FoliageDensity keeps its default value.
        /// </summary>
        private static readonly BlendParameters DefaultBlendParamters =
            new BlendParameters()
            {
                HorizontalLayer = 0,
                VerticalLayer = 1,
                SlopeThreshold = 0.0f,
                UVScale = 1
            };
        void IDelayUpdateable.DelayUpdate()
        {
            this.UpdateMesh();
        }

        #endregion


        /// <summary>
        /// Places the vertices of one strip. It creates a single extrusion evaluator along the road
        /// edge in the strip's local space. For point n and ring boundary s it pushes the edge
        /// point outward along its normal by the cumulative ring distance, then raises it by the
        /// blended, noise-scaled profile.
        /// </summary>
        public class WireEvaluator
        {
            private RoadSideTerrain mRst;
            private IExtrusionEvaluator ee;

            public WireEvaluator(RoadSideTerrain rst)
            {
                this.mRst = rst;
                ee = rst.Road.CreateExtrusionEvaluatorForPart(rst.transform, rst.part.AttachSide);
            }

            public int ExtrusionPointCount
            {
                get
                {
                    return (int)ee.PointCount;
                }
            }

            public Vector3 GetSegmentOffsetVertex(uint n, uint s)
            {
                var rst = this.mRst;
                // Indices past the end are clamped to the last edge point.
                n = n < ee.PointCount - 1 ? n : ee.PointCount - 1;
                // This is always the full table's 273.5, whatever SegmentCount is, so the profile
                // is normalized over the widest possible strip.
                var hEffectiveSize = RoadSideTerrain.CumulatedSegmentSizes[RoadSideTerrain.CumulatedSegmentSizes.Length - 1];             
                var effectiveVerticalSegmentSize = (uint)Mathf.Min(rst.SegmentCount, RoadSideTerrain.SegmentSizes.Length - 1);
                var extrusionVertexCount = ee.PointCount;
                if (rst.SegmentCount == 0 || effectiveVerticalSegmentSize <= 0 || extrusionVertexCount == 0)
                {
                    return Vector3.zero;
                }
                // Fraction along the edge, 0 at the first point and 1 at the last, which drives
                // the neighbour blends.
                var t = n / ((float)(extrusionVertexCount - 1));
                Vector3 position;
                Vector3 normal;
                ee.Evaluate(n, true, out position, out normal);
                normal.Normalize();
                float noiseFactor = rst.EvaluateNoiseFactor(t);


                // For s = 4 this is 2.5 units out, and sD = 2.5 / 273.5, about 0.009.
                var dist = RoadSideTerrain.CumulatedSegmentSizes[s];
                var sD = dist / hEffectiveSize;

                var extrusionDirection = normal;
                var extrudedVertex = position + (extrusionDirection * dist);

                // Noise is sampled in world space so neighbouring strips agree at shared
                // positions.
                var worldSpaceVertex = rst.transform.localToWorldMatrix.MultiplyPoint(extrudedVertex);

                var offset = 0.0f;
                // Boundaries past the last built ring, meaning the outer rim where s equals the
                // ring count, keep offset 0 and stay at the edge point's height.
                if (s <= effectiveVerticalSegmentSize - 1)
                {
                    offset = rst.EvaluateBaseElevation(t, sD );
                }
                var worldSpaceNoiseFactor = rst.ComputeWorldSpaceNoiseFactor(worldSpaceVertex, noiseFactor, sD);
                offset *= worldSpaceNoiseFactor;

                if (s > effectiveVerticalSegmentSize - 1)
                {
                    offset = 0;
                }
                return extrudedVertex + new Vector3(0.0f, offset, 0.0f);
            }
        }

        /// <summary>
        /// Per-vertex get and set always throw. Painting tools can read this strip's vertices and
        /// bounds but cannot store blend values through it.
        /// </summary>
        void ISlopeBlendPaintable.GetBlendParameters(IEnumerable<int> vertexIndices, ICollection<BlendParameters> outParameters)
        {
            throw new NotImplementedException("Not implemented in runtime");
        }

        void ISlopeBlendPaintable.SetBlendParameters(IEnumerable<int> vertexIndices, IEnumerable<BlendParameters> parameters)
        {
            throw new NotImplementedException("Not implemented in runtime");
        }

        /// <summary>
        /// Treats vertices as rows of ring count + 1 per segment, so with 10 rings index 23 is
        /// segment 2, row 1.
        /// </summary>
        private void VertexIndexToSegmentAndRow(int index, out int segment, out int row)
        {
            int verticalTilesPerSegment = Mathf.Min(SegmentCount, SegmentSizes.Length - 1) + 1;//rows
            row = index % verticalTilesPerSegment;
            segment = index / verticalTilesPerSegment;
        }

        /// <summary>
        /// Painting needs no setup or teardown here.
        /// </summary>
        void ISlopeBlendPaintable.StartPainting()
        {
        }

        void ISlopeBlendPaintable.FinishPainting()
        {
        }
    }
}
