/*
 * Turns any IShapeOffsetProvider into a compact ShapeOffsets by dropping offsets that are near
 * zero. Each channel's vertex, normal and tangent ranges are split into runs of non-zero offsets.
 * Each of those three splits runs as a separate job on a JobNetwork. ComputeOffsetsFrom queues
 * three jobs per channel, waits until all have finished, and then gathers the results in channel
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VALTERO.Parallelism;

namespace VALTERO.Geometry
{
	public static class ShapeOffsetsFromBlendShapes
	{
		private class ComputationJob : IJob
		{
			public IList<IShapeOffsetRange> SourceRange;

			public ShapeOffsets.ShapeOffsetRange[] ComputedRange;

			public bool IsWorkDone { get; private set; }

			public ComputationJob()
			{
				IsWorkDone = false;
			}

			public void Work(int workerThreadId)
			{
				try
				{
					// Each source range is split into runs, and the runs are flattened into one
					// array. The selector copies each run's offsets into a new array once more.
					ComputedRange = SourceRange.SelectMany(ShapeOffsetsFromBlendShapes.ComputeCondensedRangesFrom, (IShapeOffsetRange a, ShapeOffsets.ShapeOffsetRange x) => new ShapeOffsets.ShapeOffsetRange
					{
						FirstIndex = x.FirstIndex,
						Offsets = x.Offsets.ToArray()
					}).ToArray();
				}
				finally
				{
					// This is set in finally, so the flag still turns true if the split throws;
					// ComputedRange then stays null.
					IsWorkDone = true;
				}
			}

			public override string ToString()
			{
				return "VertexOffsetComputationJob";
			}
		}

		private class PerChannelJobs
		{
			public ComputationJob VertexJob;

			public ComputationJob NormalsJob;

			public ComputationJob TangentsJob;
		}

		public static ShapeOffsets ComputeOffsetsFrom(IJobSystem jobSystem, IShapeOffsetProvider provider)
		{
			ShapeOffsets shapeOffsets = new ShapeOffsets
			{
				shapeOffsets = new List<ShapeOffsets.ShapeOffset>()
			};
			List<PerChannelJobs> list = new List<PerChannelJobs>();
			JobNetwork jobNetwork = new JobNetwork(jobSystem);
			for (int i = 0; i < provider.ChannelCount; i++)
			{
				IList<IShapeOffsetRange> vertices;
				IList<IShapeOffsetRange> normals;
				IList<IShapeOffsetRange> tangents;
				// GetDelta runs on the calling thread; only the condensing work runs inside the
				// jobs.
				provider.GetDelta(i, out vertices, out normals, out tangents);
				PerChannelJobs item = new PerChannelJobs
				{
					VertexJob = new ComputationJob
					{
						SourceRange = vertices
					},
					NormalsJob = new ComputationJob
					{
						SourceRange = normals
					},
					TangentsJob = new ComputationJob
					{
						SourceRange = tangents
					}
				};
				jobNetwork.AddJob(item.VertexJob);
				jobNetwork.AddJob(item.NormalsJob);
				jobNetwork.AddJob(item.TangentsJob);
				list.Add(item);
			}
			// Results are read only after every job is done, because ComputedRange is written on
			// worker threads.
			jobNetwork.WaitAllFinished();
			// Index j follows the order in which the jobs were queued, so output channel j comes
			// from provider channel j.
			for (int j = 0; j < provider.ChannelCount; j++)
			{
				PerChannelJobs perChannelJobs = list[j];
				shapeOffsets.shapeOffsets.Add(new ShapeOffsets.ShapeOffset
				{
					Vertices = perChannelJobs.VertexJob.ComputedRange,
					Normals = perChannelJobs.NormalsJob.ComputedRange,
					Tangents = perChannelJobs.TangentsJob.ComputedRange
				});
			}
			return shapeOffsets;
		}

		/// <summary>
		/// Mathf.Approximately is applied per component, so tiny non-zero values also count as
		/// zero.
		/// </summary>
		private static bool CanIgnore(Vector3 v)
		{
			return Mathf.Approximately(v.x, 0f) && Mathf.Approximately(v.y, 0f) && Mathf.Approximately(v.z, 0f);
		}

		/// <summary>
		/// With FirstIndex 100 and offsets [0, a, b, 0, c], this yields a run at 101 holding [a, b]
		/// and then a run at 104 holding [c]. An empty or all-zero source yields nothing.
		/// </summary>
		private static IEnumerable<ShapeOffsets.ShapeOffsetRange> ComputeCondensedRangesFrom(IShapeOffsetRange sourceRange)
		{
			int currentFirstIndex = 0;
			List<Vector3> offsetBacklog = new List<Vector3>();
			// Starting at true makes the first non-zero offset open a new run.
			bool ignoredPrevious = true;
			for (int i = 0; i < sourceRange.Offsets.Count; i++)
			{
				Vector3 current = sourceRange.Offsets[i];
				bool canIgnore = CanIgnore(current);
				if (canIgnore)
				{
					if (!ignoredPrevious)
					{
						yield return new ShapeOffsets.ShapeOffsetRange
						{
							FirstIndex = currentFirstIndex,
							Offsets = offsetBacklog.ToArray()
						};
						offsetBacklog.Clear();
					}
					ignoredPrevious = true;
				}
				else
				{
					if (ignoredPrevious)
					{
						// Run starts are shifted by the source range's FirstIndex, so they stay in
						// mesh-index terms.
						currentFirstIndex = i + sourceRange.FirstIndex;
					}
					offsetBacklog.Add(current);
					ignoredPrevious = false;
				}
			}
			// Emits the run that is still open when the input ends on non-zero offsets.
			if (!ignoredPrevious)
			{
				yield return new ShapeOffsets.ShapeOffsetRange
				{
					FirstIndex = currentFirstIndex,
					Offsets = offsetBacklog.ToArray()
				};
			}
		}
	}
}
