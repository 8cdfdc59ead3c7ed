/*
 * Holds a serializable mesh in plain arrays that implement IMesh, so mesh data can be built and
 * stored without a Unity Mesh. All triangle indices live in one flat array, and each SubMesh
 * records where its slice starts and how many indices it has. SetTriangles rebuilds that flat
 * array whenever a submesh changes. Apart from bindposes, the array properties copy on get and on
 * set, though the public fields can still be reached directly. Blend shapes are looked up by name
 * and hold lists of frames with cloned delta arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Geometry
{
	[Serializable]
	public class SoftwareMesh : IMesh
	{
		[Serializable]
		public struct SubMesh
		{
			/// <summary>
			/// firstIndex is an offset into triangles, and count is a number of indices, not of
			/// triangles.
			/// </summary>
			public int firstIndex;

			public int count;
		}

		[Serializable]
		public class BlendShapeFrame
		{
			public float weight;

			public Vector3[] vertexDelta;

			public Vector3[] normalDelta;

			public Vector3[] tangentDelta;
		}

		[Serializable]
		public class BlendShape
		{
			public string name;

			public List<BlendShapeFrame> frames = new List<BlendShapeFrame>();
		}

		public Bounds bounds;

		public Matrix4x4[] bindposes = new Matrix4x4[0];

		public BoneWeight[] boneWeights = new BoneWeight[0];

		public Color32[] colors32 = new Color32[0];

		public Vector3[] normals = new Vector3[0];

		public Vector4[] tangents = new Vector4[0];

		public int[] triangles = new int[0];

		public Vector2[] uv = new Vector2[0];

		public Vector2[] uv2 = new Vector2[0];

		public Vector2[] uv3 = new Vector2[0];

		public Vector2[] uv4 = new Vector2[0];

		public Vector3[] vertices = new Vector3[0];

		/// <summary>
		/// The list position is the shape index used by the IMesh blend-shape methods.
		/// </summary>
		public List<BlendShape> blendshapes = new List<BlendShape>();

		public List<SubMesh> submeshes = new List<SubMesh>();

		Matrix4x4[] IMesh.bindposes
		{
			get
			{
				return bindposes;
			}
			set
			{
				bindposes = value;
			}
		}

		int IMesh.blendShapeCount
		{
			get
			{
				return blendshapes.Count;
			}
		}

		BoneWeight[] IMesh.boneWeights
		{
			get
			{
				return boneWeights.Clone() as BoneWeight[];
			}
			set
			{
				Replace(ref boneWeights, value);
			}
		}

		Bounds IMesh.bounds
		{
			get
			{
				return bounds;
			}
			set
			{
				bounds = value;
			}
		}

		Color[] IMesh.colors
		{
			get
			{
				// Each Color32 converts to Color, so channels go from 0..255 to 0..1. The setter
				// converts back, which rounds values to steps of 1/255.
				Color[] array = new Color[colors32.Length];
				for (int i = 0; i < colors32.Length; i++)
				{
					array[i] = colors32[i];
				}
				return array;
			}
			set
			{
				Array.Resize(ref colors32, value.Length);
				for (int i = 0; i < value.Length; i++)
				{
					colors32[i] = value[i];
				}
			}
		}

		Color32[] IMesh.colors32
		{
			get
			{
				return colors32.Clone() as Color32[];
			}
			set
			{
				// Unlike Replace, this stores a fresh clone; a null value throws here.
				colors32 = value.Clone() as Color32[];
			}
		}

		bool IMesh.isReadable
		{
			get
			{
				return true;
			}
		}

		Vector3[] IMesh.normals
		{
			get
			{
				return normals.Clone() as Vector3[];
			}
			set
			{
				Replace(ref normals, value);
			}
		}

		int IMesh.subMeshCount
		{
			get
			{
				return submeshes.Count;
			}
			set
			{
				// Growing appends empty submeshes with no indices. Shrinking drops trailing
				// submeshes, but their indices stay in triangles until the next SetTriangles
				// rebuilds the array.
				if (submeshes.Count < value)
				{
					while (submeshes.Count < value)
					{
						submeshes.Add(new SubMesh
						{
							firstIndex = 0,
							count = 0
						});
					}
				}
				else
				{
					while (submeshes.Count > value)
					{
						submeshes.RemoveAt(submeshes.Count - 1);
					}
				}
			}
		}

		Vector4[] IMesh.tangents
		{
			get
			{
				return tangents.Clone() as Vector4[];
			}
			set
			{
				Replace(ref tangents, value);
			}
		}

		int[] IMesh.triangles
		{
			get
			{
				return triangles.Clone() as int[];
			}
			set
			{
				Replace(ref triangles, value);
			}
		}

		Vector2[] IMesh.uv
		{
			get
			{
				return uv.Clone() as Vector2[];
			}
			set
			{
				Replace(ref uv, value);
			}
		}

		Vector2[] IMesh.uv2
		{
			get
			{
				return uv2.Clone() as Vector2[];
			}
			set
			{
				Replace(ref uv2, value);
			}
		}

		Vector2[] IMesh.uv3
		{
			get
			{
				return uv3.Clone() as Vector2[];
			}
			set
			{
				Replace(ref uv3, value);
			}
		}

		Vector2[] IMesh.uv4
		{
			get
			{
				return uv4.Clone() as Vector2[];
			}
			set
			{
				Replace(ref uv4, value);
			}
		}

		int IMesh.vertexCount
		{
			get
			{
				return vertices.Length;
			}
		}

		int IMesh.maxSupportedVertexCount
		{
			get
			{
				return int.MaxValue;
			}
		}

		Vector3[] IMesh.vertices
		{
			get
			{
				return vertices.Clone() as Vector3[];
			}
			set
			{
				Replace(ref vertices, value);
			}
		}

		/// <summary>
		/// Copies source into target. A null source empties target; otherwise target is resized to
		/// the source length and overwritten, so the caller's array is never stored.
		/// </summary>
		private static void Replace<T>(ref T[] target, T[] source)
		{
			if (source == null)
			{
				Clear(ref target);
				return;
			}
			if (target != null)
			{
				Array.Resize(ref target, source.Length);
			}
			else
			{
				target = new T[source.Length];
			}
			Array.Copy(source, target, source.Length);
		}

		/// <summary>
		/// Resizing to 0 leaves an empty array rather than null, so getters still return arrays.
		/// </summary>
		private static void Clear<T>(ref T[] target)
		{
			Array.Resize(ref target, 0);
		}

		/// <summary>
		/// Only the geometry, UV and triangle arrays are emptied. Bounds, bindposes, bone weights,
		/// colors, submesh records and blend shapes keep their values.
		/// </summary>
		void IMesh.Clear()
		{
			Clear(ref vertices);
			Clear(ref normals);
			Clear(ref tangents);
			Clear(ref uv);
			Clear(ref uv2);
			Clear(ref uv3);
			Clear(ref uv4);
			Clear(ref triangles);
		}

		void IMesh.AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			// A frame for an existing name is appended to that shape, and a new name adds a shape
			// at the end of the list. The deltas are cloned, so the caller may reuse its buffers.
			BlendShape blendShape = blendshapes.Find((BlendShape x) => x.name == shapeName);
			if (blendShape == null)
			{
				blendShape = new BlendShape
				{
					name = shapeName
				};
				blendshapes.Add(blendShape);
			}
			blendShape.frames.Add(new BlendShapeFrame
			{
				weight = frameWeight,
				vertexDelta = (deltaVertices.Clone() as Vector3[]),
				normalDelta = (deltaNormals.Clone() as Vector3[]),
				tangentDelta = (deltaTangents.Clone() as Vector3[])
			});
		}

		void IMesh.ClearBlendShapes()
		{
			blendshapes.Clear();
		}

		int IMesh.GetBlendShapeFrameCount(int shapeIndex)
		{
			return blendshapes[shapeIndex].frames.Count;
		}

		void IMesh.GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			BlendShapeFrame blendShapeFrame = blendshapes[shapeIndex].frames[frameIndex];
			// Copies as many elements as each destination holds, so a destination must not be
			// longer than the stored delta; a shorter one receives only the first elements.
			Array.Copy(blendShapeFrame.vertexDelta, deltaVertices, deltaVertices.Length);
			Array.Copy(blendShapeFrame.normalDelta, deltaNormals, deltaNormals.Length);
			Array.Copy(blendShapeFrame.tangentDelta, deltaTangents, deltaTangents.Length);
		}

		float IMesh.GetBlendShapeFrameWeight(int shapeIndex, int frameIndex)
		{
			return blendshapes[shapeIndex].frames[frameIndex].weight;
		}

		int IMesh.GetBlendShapeIndex(string blendShapeName)
		{
			// Returns -1 when no shape has that name.
			return blendshapes.FindIndex((BlendShape x) => x.name == blendShapeName);
		}

		string IMesh.GetBlendShapeName(int shapeIndex)
		{
			return blendshapes[shapeIndex].name;
		}

		int[] IMesh.GetTriangles(int submesh)
		{
			SubMesh subMesh = submeshes[submesh];
			int[] array = new int[subMesh.count];
			// Returns a copy of this submesh's slice of the flat triangle array.
			Array.Copy(triangles, subMesh.firstIndex, array, 0, subMesh.count);
			return array;
		}

		void IMesh.SetTriangles(int[] submeshTriangles, int submesh)
		{
			// Setting a submesh past the current count first appends empty submeshes up to that
			// index.
			while (submeshes.Count <= submesh)
			{
				submeshes.Add(new SubMesh
				{
					firstIndex = 0,
					count = 0
				});
			}
			int keptIndexCount = 0;
			for (int i = 0; i < submeshes.Count; i++)
			{
				if (i == submesh)
				{
					// The target submesh is zeroed first, so keptIndexCount sums only the other
					// submeshes.
					submeshes[i] = new SubMesh
					{
						count = 0,
						firstIndex = 0
					};
				}
				keptIndexCount += submeshes[i].count;
			}
			// Example: submeshes hold 6 and 3 indices, and submesh 0 is replaced with 9 indices.
			// The kept count is 3, the new array has 12 slots, submesh 1 moves to start 0, and
			// submesh 0 goes to start 3. The rewritten submesh always ends up last.
			int[] array = new int[keptIndexCount + submeshTriangles.Length];
			int writeIndex = 0;
			for (int j = 0; j < submeshes.Count; j++)
			{
				// Empty submeshes are skipped and keep their old firstIndex.
				if (submeshes[j].count > 0)
				{
					Array.Copy(triangles, submeshes[j].firstIndex, array, writeIndex, submeshes[j].count);
					submeshes[j] = new SubMesh
					{
						count = submeshes[j].count,
						firstIndex = writeIndex
					};
					writeIndex += submeshes[j].count;
				}
			}
			Array.Copy(submeshTriangles, 0, array, writeIndex, submeshTriangles.Length);
			submeshes[submesh] = new SubMesh
			{
				count = submeshTriangles.Length,
				firstIndex = writeIndex
			};
			// The old array is swapped out only after every slice has been copied from it.
			triangles = array;
		}
	}
}
