/*
 * Builds the mesh of one lane for one segment of a spline road by stacking extrusion evaluators.
 * The base evaluator comes from the lane part just inside this one, or from the spline itself when
 * there is none. It may be wrapped in an offset and a range restriction, and an outer
 * ExtrusionEvaluator then pushes each point sideways by the lane's width. UpdateMesh samples both
 * edges row by row, fills a grid lifted by the height profile and writes it into the shared mesh.
 * Configure must set part, roadCreator and segmentIndex before any build, and parts further out
 * chain onto this one through CreateExtrusionEvaluatorForPart.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing {

	/// <summary>This class represents a road.</summary>
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	[ExecuteInEditMode]
	[RoadPartGeneratorFor(RoadPartType = typeof(RoadDefinitionPartLaneGeometry))]
	[RoadPartGeneratorFor(RoadPartType = typeof(RoadDefinitionPartRoadMarkingDecal))]
	public class ProceduralRoad : Road, IRoadPartGenerator, DelayedUpdateQueue.IDelayUpdateable {
		[SerializeField] private RoadDefinitionPartLaneGeometry part;
		[SerializeField] private RoadCreator roadCreator;
		[SerializeField] private int segmentIndex;

		public int WhichCurve { get { return segmentIndex; } }
		/// <summary>
		/// Finds the lane part listed just before this one among the definition's parts on the same
		/// side or centerpieces, and returns its generator in this segment. For parts [center, L1,
		/// R1, L2] and this part L2, the filtered list is [center, L1, L2], so L2 is at index 2 and
		/// L1 is returned.
		/// </summary>
		public IRoadPartGenerator Road {
			get {
				// A centerpiece always builds on the spline itself, never on another part.
				if(part.IsCenterpiece) return null;
				var definition = roadCreator.FindDefinitionForPart(segmentIndex);
				var myPartsBefore = new List<RoadDefinitionPartLaneGeometry>(
					definition.Parts.FindAll(delegate(RoadDefinitionPart x) {
						return (x is RoadDefinitionPartLaneGeometry)
							&& ((x as RoadDefinitionPartLaneGeometry).AttachSide == this.part.AttachSide ||
								(x as RoadDefinitionPartLaneGeometry).IsCenterpiece); }
							).ConvertAll(delegate(RoadDefinitionPart x) { return x as RoadDefinitionPartLaneGeometry; }));
				if(myPartsBefore.Count > 0) {
					var ix = myPartsBefore.IndexOf(part) -1;
					// The range check turns both "first in the list" (ix = -1) and "not found"
					// (IndexOf gives -1, so ix = -2) into null.
					var go = (ix < 0 || ix >= myPartsBefore.Count) ? null :
						roadCreator.GetPartInSegment(segmentIndex, myPartsBefore[ix].UniqueId);
					if(go == null) return null;
					else return go.GetComponent<IRoadPartGenerator>();
				} else {
					return null;
				}
			}
		}
		private void OnEnable() {
			// The mesh is not built here; it is rebuilt later when the queue calls DelayUpdate.
			DelayedUpdateQueue.UpdateQueue.Enqueue(this);
		}

		public float SubdivisionV = 1;
		public float SubdivisionU = 1;
		public override int SideCount { get { return 2; } }

		/// <summary>
		/// Wrapping order matters: the offset is applied first and the restriction cuts the offset
		/// result. The offset curves therefore still see t over the whole segment. With
		/// withLocalAdjustments false the bare base is returned, as pass-through parts need.
		/// </summary>
		private IExtrusionEvaluator GenerateBaseExtrusionEvaluator(bool withLocalAdjustments = true) {
			var roadBelow = this.Road;
			IExtrusionEvaluator evaluator = null;
			if(roadBelow != null) {
				evaluator = roadBelow.CreateExtrusionEvaluatorForPart(this.transform, part.AttachSide);
			} else { 
				evaluator = new SplineSpineExtrusionEvaluator(this.transform, GetComponentInParent<BSpline>(),
					WhichCurve, 0, SubdivisionV, this.part.AttachSide);
			}
			if(withLocalAdjustments) {
				var ks = part.ExtrusionOffset.keys;
				// Only the key values are checked, so a curve whose values are all zero adds no
				// wrapper.
				if(!Array.TrueForAll(ks, delegate(Keyframe x) { return x.value == 0; }))
					evaluator = new OffsetExtrusionEvaluator(evaluator, part.ExtrusionOffset, part.ExtrusionOffsetWorldSpaceDetail);
			}
			if(withLocalAdjustments) {
				// Example: with 21 points, StartT 0.25 and EndT 0.75, floor(5.25) = 5 and
				// ceil(15.75) = 16, so the restricted evaluator yields 11 points, source points 5
				// to 15. Clamping keeps lastPoint within PointCount, as the constructor requires.
				if(part.StartT > 0 || part.EndT < 1)
					evaluator = new RestrictedOffsetEvaluator(evaluator,
						(uint)Mathf.Clamp(Mathf.FloorToInt(evaluator.PointCount * part.StartT), 0, evaluator.PointCount),
						(uint)Mathf.Clamp(Mathf.CeilToInt(evaluator.PointCount * part.EndT), 0, evaluator.PointCount));
			}
			return evaluator;
		}

		public void UpdateMesh() {
			// A road marking decal is configured with no lane part; it has no lane mesh here.
			if(part == null) return;
			var inner = GenerateBaseExtrusionEvaluator();
			// The outer edge is the inner edge pushed out by the lane width, both in this object's
			// local space.
			var outer = new ExtrusionEvaluator(this.transform, this, inner, part.AttachSide);
			var rows = inner.PointCount;
			var innerPoints = new Vector3[rows];
			var outerPoints = new Vector3[rows];
			Vector3 direction;
			float widest = 0;
			for(uint i = 0; i < rows; ++i) {
				inner.Evaluate(i, true, out innerPoints[i], out direction);
				outer.Evaluate(i, true, out outerPoints[i], out direction);
				// The widest row sets the column count for every row, so rows stay aligned and can
				// be joined by quads.
				widest = Mathf.Max(widest, Vector3.Distance(innerPoints[i], outerPoints[i]));
			}
			// SubdivisionU is points per unit across the lane, as SubdivisionV is along it; every
			// row gets as many as the widest one needs, spread evenly between its two edges. With
			// exact tesselation the columns stand at the height profile's keys instead, whose last
			// time is the lane's width.
			var keys = part.HeightProfile.keys;
			var profileWidth = part.ExactHeightProfileTesselation ? keys[keys.Length - 1].time : 1;
			// Example: widest 3.2 and SubdivisionU 2 give ceil(6.4) + 1 = 8 columns; the minimum
			// of 2 always keeps both edges.
			var columns = part.ExactHeightProfileTesselation ? keys.Length : Mathf.Max(2, Mathf.CeilToInt(widest * SubdivisionU) + 1);
			var spline = GetComponentInParent<BSpline>();
			// Spline up vectors are in the spline's local space; this matrix maps them into this
			// object's space.
			var splineToLocal = transform.worldToLocalMatrix * spline.transform.localToWorldMatrix;
			var vertices = new Vector3[rows * columns];
			var uvs = new Vector2[rows * columns];
			var triangles = new List<int>();
			// v runs along the inner edge by distance, u from the inner edge (0) to the outer (1).
			float v = 0;
			for(int i = 0; i < rows; ++i) {
				// v grows by the inner edge's length, so a texture tiles by distance rather than
				// by row count.
				if(i > 0) v += Vector3.Distance(innerPoints[i - 1], innerPoints[i]);
				// Each vertex is lifted along the road's up by the height profile at its place
				// across the lane.
				var up = splineToLocal.MultiplyVector(spline.GetLocalUp(((float)i / (rows - 1) + WhichCurve) / spline.CurveCount)).normalized;
				for(int j = 0; j < columns; ++j) {
					var u = part.ExactHeightProfileTesselation ? keys[j].time / profileWidth : (float)j / (columns - 1);
					vertices[i * columns + j] = Vector3.Lerp(innerPoints[i], outerPoints[i], u) + up * part.HeightProfile.Evaluate(u * profileWidth);
					uvs[i * columns + j] = new Vector2(u, v);
					// Each quad joins a vertex to the row and column before it, so the first row
					// and column only add vertices.
					if(i == 0 || j == 0) continue;
					// Clockwise seen from above; outwards is to the left on the left side, so its
					// quads are wound the other way.
					int a = (i - 1) * columns + j - 1, b = a + 1, c = i * columns + j - 1, d = c + 1;
					if(part.AttachSide == RoadDefinitionPart.Side.Left)
						triangles.AddRange(new int[] { a, b, c, b, d, c });
					else triangles.AddRange(new int[] { a, c, b, b, c, d });
				}
			}
			var meshFilter = GetComponent<MeshFilter>();
			// The existing mesh is reused, so each rebuild overwrites it instead of creating a new
			// one per update.
			var mesh = meshFilter.sharedMesh;
			if(mesh == null) meshFilter.sharedMesh = mesh = new Mesh();
			// Clearing first stops the old triangles from indexing past a shorter new vertex array
			// while the vertices are replaced.
			mesh.Clear(true);
			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.triangles = triangles.ToArray();
			// Normals follow the winding chosen above, which is why the two sides wind their quads
			// differently.
			mesh.RecalculateNormals();
		}

		#region From VALTERO.NodeBasedLevelEditing.IRoadPartGenerator
		RoadDefinitionPart IRoadPartGenerator.RepresentedPart { get { return part; } }

		IExtrusionEvaluator IRoadPartGenerator.CreateExtrusionEvaluatorForPart(
			Transform targetLocalSpace, RoadDefinitionPart.Side whichSide) {
			// A pass-through part hands on its unadjusted base, so the part outside it starts
			// where this one starts rather than at its outer edge.
			if(part.PassThrough)
				return GenerateBaseExtrusionEvaluator(false);
			else return new ExtrusionEvaluator(targetLocalSpace, this, GenerateBaseExtrusionEvaluator(), whichSide);
		}

		bool IRoadPartGenerator.IsCompatibleWith(RoadDefinitionPart part) {
			// The type must match exactly; subclasses of the lane part are rejected.
			return part.GetType() == typeof(RoadDefinitionPartLaneGeometry);
		}

		void IRoadPartGenerator.Configure(RoadCreator roadCreator, int segmentIndex, RoadDefinitionPart part) {
			this.segmentIndex = segmentIndex;
			this.roadCreator = roadCreator;
			// For any other part type the cast leaves part null, which UpdateMesh and
			// ExtrusionEvaluator check for.
			this.part = part as RoadDefinitionPartLaneGeometry;
		}

		void IRoadPartGenerator.Build(bool immediate) {
			UpdateMesh();
		}
		#endregion

		#region From DelayedUpdateQueue.IDelayUpdateable
		MonoBehaviour DelayedUpdateQueue.IDelayUpdateable.Behaviour { get { return this; } }

		int DelayedUpdateQueue.IDelayUpdateable.RelativePriority { get { return 1000; } }

		void DelayedUpdateQueue.IDelayUpdateable.DelayUpdate() { UpdateMesh(); }
		#endregion

		/** Represents the extrusion evaluator of a segment. */
		class ExtrusionEvaluator : IExtrusionEvaluator {
			/// <summary>
			/// Pushes the points of the evaluator it wraps sideways by the lane width, and maps
			/// them from that evaluator's space into the target space given to the constructor.
			/// </summary>
			private ProceduralRoad proceduralRoad;
			private RoadDefinitionPart.Side whichSide;
			private IExtrusionEvaluator extendFrom;

			private BSpline spline;
			private Matrix4x4 lmat;
			private Matrix4x4 sourceSpaceToTargetSpace, splineSpaceToLocalSpace;
			private float offset;
			private Vector3 rightStart, rightEnd;
			private OffsetsWidthCalculator calculator;

			public ExtrusionEvaluator(Transform targetLocalSpace, ProceduralRoad proceduralRoad,
				IExtrusionEvaluator extendFrom, RoadDefinitionPart.Side whichSide) {
				this.proceduralRoad = proceduralRoad; this.whichSide = whichSide;
				this.extendFrom = extendFrom;
				// With no lane part the fields stay unset, and Evaluate then returns zero
				// positions without touching them.
				if(proceduralRoad.part == null) return;
				if(extendFrom == null) throw new ArgumentNullException("extendFrom must be not null");
				spline = proceduralRoad.GetComponentInParent<BSpline>();
				var sourceLocalToWorld = extendFrom.LocalToWorld;
				lmat = targetLocalSpace.localToWorldMatrix;
				sourceSpaceToTargetSpace = lmat.inverse * sourceLocalToWorld;
				splineSpaceToLocalSpace = lmat.inverse * spline.transform.localToWorldMatrix;
				// The sign picks the side. A centerpiece moves only half its width, so a Right
				// centerpiece gets 0.5 and a Left lane gets -1.
				offset = (whichSide == RoadDefinitionPart.Side.Left ? -1f : 1f) * (proceduralRoad.part.IsCenterpiece ? 0.5f : 1);
				// The spline's right vector at the segment's start and end; Evaluate blends
				// between them along the segment.
				rightStart = splineSpaceToLocalSpace.MultiplyVector(spline.GetLocalRight((float)proceduralRoad.WhichCurve / spline.CurveCount));
				rightEnd = splineSpaceToLocalSpace.MultiplyVector(spline.GetLocalRight((float)(proceduralRoad.WhichCurve + 1) / spline.CurveCount));
				calculator = new OffsetsWidthCalculator(proceduralRoad.part);
			}

			public uint PointCount { get { return extendFrom.PointCount; } }
			public Matrix4x4 LocalToWorld { get { return lmat; } }

			/** Evaluates a point on the loaded spline, transformed into the target space. */
			public void Evaluate(uint pointIndex, bool outwards,
				out Vector3 position, out Vector3 direction) {
				if(proceduralRoad.part == null) {
					position = Vector3.zero; direction = Vector3.one; return;
				}
				Vector3 sourcePosition, sourceNorm, splineNorm, splineRight, splineTangent, splineBinorm;
				extendFrom.Evaluate(pointIndex, outwards, out sourcePosition, out sourceNorm);
				float width = 0;
				// PointCount must be at least 2, or the division by PointCount - 1 breaks.
				var t = (float)pointIndex / (PointCount - 1);
				calculator.CalculateWidthAndOffset(t, ref width);
				var splineT = (((float)pointIndex / (PointCount - 1)) + proceduralRoad.WhichCurve) / spline.CurveCount;
				splineNorm = splineSpaceToLocalSpace.MultiplyVector(spline.GetLocalUp(splineT));
				splineRight = splineSpaceToLocalSpace.MultiplyVector(spline.GetLocalRight(splineT));
				splineTangent = splineSpaceToLocalSpace.MultiplyVector(spline.GetLocalVelocity(splineT));
				// The sideways axis is the cross product of the spline's up and its tangent,
				// normalized. The point is moved along it by offset times width before conversion
				// into the target space.
				splineBinorm = Vector3.Cross(splineNorm, splineTangent).normalized;
				position = sourcePosition + splineBinorm * this.offset * width;
				// For outward queries the direction is the blended segment right, flattened to the
				// horizontal; otherwise it is the spline's right at this point. Both are flipped
				// on the left so they point away from the spine.
				var dir = Vector3.Lerp(rightStart, rightEnd, (float)pointIndex / (PointCount - 1));
				dir.y = 0f;
				direction = sourceSpaceToTargetSpace.MultiplyVector(
					(outwards ? dir.normalized : splineRight) * (whichSide == RoadDefinitionPart.Side.Left ? -1f : 1f));
				position = sourceSpaceToTargetSpace.MultiplyPoint(
					position);
			}
		}

		class OffsetExtrusionEvaluator : IExtrusionEvaluator {
			private IExtrusionEvaluator extendFrom;
			private AnimationCurve offset, worldSpaceOffset;
			private float[] accumulatedPartLengths;
			private bool hasWorldSpaceOffset;
			private float worldSpaceCurveTimeStretchFactor;

			public OffsetExtrusionEvaluator(IExtrusionEvaluator extendFrom, 
				AnimationCurve offset, AnimationCurve worldSpaceOffset) {
				this.offset = offset;
				this.worldSpaceOffset = worldSpaceOffset;
				this.extendFrom = extendFrom;
				// A world-space curve counts only if some key has a non-zero value or tangent;
				// otherwise no lengths are measured.
				this.hasWorldSpaceOffset = worldSpaceOffset != null && !Array.TrueForAll(worldSpaceOffset.keys,
					delegate (Keyframe k) { return k.value == 0 && k.inTangent == 0 && k.outTangent == 0; });
				if(hasWorldSpaceOffset) {
					// Holds the distance from point 0 along the base, measured with outward
					// queries.
					this.accumulatedPartLengths = new float[extendFrom.PointCount];
					Vector3 pos, pos2, dire;
					extendFrom.Evaluate(0, true, out pos, out dire);
					for(uint i = 1; i < extendFrom.PointCount; ++i) {
						extendFrom.Evaluate(i, true, out pos2, out dire);
						accumulatedPartLengths[i] = accumulatedPartLengths[i-1] + Vector3.Distance(pos, pos2);
						pos = pos2;
					}
					var s = worldSpaceOffset.keys[0].time;
					// The stretch factor makes the segment's total length map to a whole number of
					// the curve's key spans. For length 10 and span 3, times is round(3.33) = 3
					// and the factor is 9 / 10 = 0.9, so the segment's end reads the curve at time
					// 9.
					var l = worldSpaceOffset.keys[worldSpaceOffset.keys.Length-1].time - worldSpaceOffset.keys[0].time;
					var times = Mathf.Round(accumulatedPartLengths[accumulatedPartLengths.Length - 1] / l);
					worldSpaceCurveTimeStretchFactor = (times * l) / accumulatedPartLengths[accumulatedPartLengths.Length - 1];
				}
			}

			public uint PointCount { get { return extendFrom.PointCount; } }
			public Matrix4x4 LocalToWorld { get { return extendFrom.LocalToWorld; } }

			/** Evaluates a point on the loaded spline, transformed into the target space. */
			public void Evaluate(uint pointIndex, bool outwards,
				out Vector3 position, out Vector3 direction) {
				var t = (float)pointIndex / (PointCount - 1);
				// The offset adds the curve read at the normalized t and the world-space curve
				// read at the stretched distance.
				var _offset = offset.Evaluate(t) + (hasWorldSpaceOffset ? worldSpaceOffset.Evaluate(accumulatedPartLengths[pointIndex] * worldSpaceCurveTimeStretchFactor) : 0);
				Vector3 pos, dire;
				// The sign of the offset chooses whether the base returns its outward direction,
				// and the point moves along that direction by the signed offset.
				extendFrom.Evaluate(pointIndex, _offset > 0, out pos, out dire);
				position = pos + dire * _offset;
				direction = dire;
			}
		}

		class RestrictedOffsetEvaluator : IExtrusionEvaluator {
			private IExtrusionEvaluator extendFrom;
			private uint firstPoint, lastPoint;

			public RestrictedOffsetEvaluator(IExtrusionEvaluator extendFrom,
				uint firstPoint, uint lastPoint) {
				// Equal indices are allowed and give an evaluator with zero points.
				if(firstPoint > lastPoint) throw new ArgumentException("The last point index must be greater than the first point");
				if(lastPoint > extendFrom.PointCount) throw new ArgumentException("The last point must be within the range of points of the decorated evaluator");
				this.firstPoint = firstPoint;
				this.lastPoint = lastPoint;
				this.extendFrom = extendFrom;
			}

			public uint PointCount { get { return lastPoint - firstPoint; } }
			public Matrix4x4 LocalToWorld { get { return extendFrom.LocalToWorld; } }

			/** Evaluates a point on the loaded spline, transformed into the target space. */
			public void Evaluate(uint pointIndex, bool outwards,
				out Vector3 position, out Vector3 direction) {
				// Index 0 of this evaluator is firstPoint of the one it wraps.
				extendFrom.Evaluate(pointIndex + firstPoint, outwards, out position, out direction);
			}
		}
	}
}
