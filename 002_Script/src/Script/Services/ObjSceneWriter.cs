/*
 * Exports the active model as a Wavefront OBJ file with a matching MTL file, spreading the work
 * across frames with UniTask.Yield. It first walks the part tree breadth-first through a queue.
 * Every mesh is flattened into world-space vertex, normal and UV lists, with triangles grouped
 * into one sub-mesh per LDraw color code. Each queued part carries its parent's composed transform
 * and resolved color, so nested sub-models and divided parts inherit both. The collected data is
 * then written out, and progress is reported only at the yield points.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Script.Services
{
	public class ObjSceneWriter : IObjSceneWriter
	{
		private readonly ILoadedFileService _loadedFileService;
		private readonly IColorLibrary _colorLibrary;
		/// <summary>
		/// Parts handled per frame during collection. The counter starts here and the code yields
		/// when it reaches zero, so it yields after every 100th part.
		/// </summary>
		private const int k_MaxPartsProcessedPerFrame = 100;
		/// <summary>
		/// Output lines written between frame yields while writing the OBJ file.
		/// </summary>
		private const int k_MaxLinesWrittenPerFrame = 10000;

		public ObjSceneWriter(ILoadedFileService loadedFileService, IColorLibrary colorLibrary)
		{
			_loadedFileService = loadedFileService;
			_colorLibrary = colorLibrary;
		}

		public async UniTask WriteSceneAsObjAsync(string objPath, Matrix4x4 transform,
			IProgress<BasicProgressData>? progress = null)
		{
			// A Scale(-1,1,1) applied after a 180° turn about X sends a point (1, 2, 3) to (-1,
			// -2, -3). This is applied on top of the caller's transform for every vertex.
			var conversion = Matrix4x4.Scale(new Vector3(-1, 1, 1)) * Matrix4x4.Rotate(Quaternion.Euler(180, 0, 0));
			var objData = await CollectSceneData(conversion * transform, progress);
			await WriteObjData(objPath, objData, progress);
		}

		private async UniTask<ObjData> CollectSceneData(Matrix4x4 transform,
			IProgress<BasicProgressData>? progress)
		{
			var objData = new ObjData();
			var subMeshes = new Dictionary<int, ObjSubMesh>();
			var vertexList = new List<Vector3>();
			var normalList = new List<Vector3>();
			var uvList = new List<Vector2>();
			var colorList = new List<Color>();
			var indexList = new List<int>();

			// Seeds the queue with every top-level part. Each one starts from the export transform
			// and has color 0 as its inherited color.
			var steps = _loadedFileService.LoadedFile.ActiveModel.Steps;
			var partQueue =
				new Queue<QueuedPart>(steps
					.SelectMany(s => s.SubParts)
					.Select(p => new QueuedPart { Part = p, ParentTransform = transform, ParentColor = 0 }));
			var maxProcessPerFrame = k_MaxPartsProcessedPerFrame;
			var completed = 0;
			// TotalBricks is only the progress denominator. Completed counts every dequeued item,
			// including children enqueued during the loop.
			var total = _loadedFileService.LoadedFile.ActiveModel.TotalBricks;
			// Items are appended while the queue drains, because AddPartToObjData enqueues
			// children. The loop ends only when no queued part adds more.
			while (partQueue.TryDequeue(out var item))
			{
				AddPartToObjData(item, vertexList, normalList, uvList, colorList, indexList, objData, subMeshes,
					partQueue);
				++completed;
				if (--maxProcessPerFrame > 0)
					continue;
				await UniTask.Yield();
				maxProcessPerFrame = k_MaxPartsProcessedPerFrame;
				progress?.Report(new BasicProgressData(total, completed, "Collecting model data"));
			}

			return objData;
		}

		private void AddPartToObjData(QueuedPart item, List<Vector3> vertexList, List<Vector3> normalList,
			List<Vector2> uvList,
			List<Color> colorList, List<int> indexList, ObjData objData, Dictionary<int, ObjSubMesh> subMeshes,
			Queue<QueuedPart> partQueue)
		{
			// A part without a model contributes no geometry and enqueues no children.
			if (item.Part.Model == null)
				return;

			var transform = item.ParentTransform * item.Part.TransformMatrix;
			// LDraw color 16 means inherit. For example, a code-16 brick inside a sub-model
			// resolved to 4 is recorded as 4.
			var partColor = item.Part.ColorCode == 16 ? item.ParentColor : item.Part.ColorCode;

			//Extract a vertex-index array from the given vertex array
			void AddVertexArray(Mesh mesh, int[]? colorIds)
			{
				// Unity's overloaded bool check skips null or destroyed meshes.
				if (!mesh)
					return;

				// These scratch lists are shared by every call and reused, so they are cleared
				// before each mesh refills them.
				vertexList.Clear();
				normalList.Clear();
				uvList.Clear();
				colorList.Clear();

				mesh.GetVertices(vertexList);
				mesh.GetNormals(normalList);
				mesh.GetUVs(0, uvList);
				mesh.GetColors(colorList);
				// Index offset for this mesh: with 500 vertices already stored, its local index 2
				// becomes 502.
				var vertexCount = objData.Vertices.Count;
				for (var i = 0; i < vertexList.Count; i++)
				{
					objData.Vertices.Add(transform.MultiplyPoint(vertexList[i]));
					// Missing normals and UVs are padded with zero. This keeps all three lists the
					// same length, so one index addresses a vertex's position, normal and UV
					// alike.
					if (i < normalList.Count)
					{
						objData.Normals.Add(transform.MultiplyVector(normalList[i]));
					}
					else
					{
						objData.Normals.Add(Vector3.zero);
					}

					if (i < uvList.Count)
					{
						objData.UVs.Add(uvList[i]);
					}
					else
					{
						objData.UVs.Add(Vector2.zero);
					}
				}

				indexList.Clear();
				// Only sub-mesh 0 of each Unity mesh is read.
				mesh.GetTriangles(indexList, 0);
				for (var i = 0; i < indexList.Count; i += 3)
				{
					var i0 = indexList[i + 0];
					var i1 = indexList[i + 1];
					var i2 = indexList[i + 2];
					var color = partColor;
					// When the mesh has vertex colors, the triangle takes the color of its first
					// vertex, overriding the part color.
					if (colorList.Count > i0)
					{
						Color unityColor = colorList[i0];
						// Lookups from Unity color to LDraw code are cached in a static dictionary
						// that all writer instances share. The key is the exact Color value.
						if (!s_ColorToLDraw.TryGetValue(unityColor, out var complimentaryColor))
						{
							complimentaryColor = _colorLibrary.GetLDrawCodeForColor(unityColor);
							s_ColorToLDraw[unityColor] = complimentaryColor;
						}

						color = complimentaryColor;
					}

					// There is one sub-mesh per LDraw code across the whole scene, and its
					// material name is the code as text.
					if (!subMeshes.TryGetValue(color, out var subMesh))
					{
						subMesh = new ObjSubMesh { MaterialName = color.ToString(), ColorId = color };
						subMeshes[color] = subMesh;
						objData.SubsMeshes.Add(subMesh);
					}

					// Indices are stored as i2, i1, i0, which reverses each triangle's winding
					// relative to the Unity mesh.
					subMesh.Triangles.Add(i2 + vertexCount);
					subMesh.Triangles.Add(i1 + vertexCount);
					subMesh.Triangles.Add(i0 + vertexCount);
				}
			}

			// Optimized models add their face and colored-face meshes directly, then queue their
			// dividing-vertex sub-parts with this part's transform and color. Models rendered as
			// sub-models add no mesh of their own and only queue the parts of every step. A model
			// that matches neither case adds nothing.
			if (item.Part.Model.IsOptimized)
			{
				AddVertexArray(item.Part.Model.MeshForFace, null);
				AddVertexArray(item.Part.Model.MeshForColoredFace, item.Part.Model.m_colorArray_coloredface);
				if (item.Part.Model.subPartsForDividingVertex != null)
				{
					foreach (var p in item.Part.Model.subPartsForDividingVertex)
					{
						partQueue.Enqueue(new QueuedPart
						{
							Part = p,
							ParentTransform = transform,
							ParentColor = partColor
						});
					}
				}
			}
			else if (item.Part.Model.IsRenderedAsSubModel)
			{
				foreach (var step in item.Part.Model.Steps)
				{
					foreach (var p in step.SubParts)
					{
						partQueue.Enqueue(new QueuedPart { Part = p, ParentTransform = transform, ParentColor = partColor });
					}
				}
			}
		}

		private async UniTask WriteObjData(string objPath, ObjData objData, IProgress<BasicProgressData>? progress)
		{
			var modelName = Path.GetFileNameWithoutExtension(objPath);
			// Both writers are disposed, and so flushed, when the method returns.
			using var objWriter = new StreamWriter(objPath);
			using var mtlWriter = new StreamWriter(Path.ChangeExtension(objPath, ".mtl"));
			// Writes one MTL material per sub-mesh, using the library color for its LDraw code,
			// converted to linear, as the diffuse Kd. Invariant formatting keeps decimal points
			// regardless of locale.
			foreach (var subMesh in objData.SubsMeshes)
			{
				var unityColor = _colorLibrary.GetColorForLDrawCode(subMesh.ColorId);
				var linear = unityColor.linear;
				mtlWriter.WriteLine("newmtl " + subMesh.MaterialName);
				mtlWriter.WriteLine(FormattableString.Invariant($"Kd {linear.r} {linear.g} {linear.b}"));
			}

			objWriter.WriteLine($"mtllib {modelName}.mtl");

			// Progress counts the v, vn and vt lines plus one per face line. The mtllib and usemtl
			// lines are not counted.
			var total =
				objData.Vertices.Count + objData.Normals.Count + objData.UVs.Count +
				objData.SubsMeshes.Sum(subMesh => subMesh.Triangles.Count) / 3;
			var completed = 0;
			// The per-frame budget carries over between the four loops, so a yield can fall
			// anywhere across them.
			var maxProcessedPerFrame = k_MaxLinesWrittenPerFrame;
			foreach (var vertex in objData.Vertices)
			{
				objWriter.WriteLine(FormattableString.Invariant($"v {vertex.x} {vertex.y} {vertex.z}"));
				++completed;
				if (--maxProcessedPerFrame > 0)
					continue;
				await UniTask.Yield();
				maxProcessedPerFrame = k_MaxLinesWrittenPerFrame;
				progress?.Report(new BasicProgressData(total, completed, "Writing model data"));
			}

			foreach (var normal in objData.Normals)
			{
				objWriter.WriteLine(FormattableString.Invariant($"vn {normal.x} {normal.y} {normal.z}"));
				++completed;
				if (--maxProcessedPerFrame > 0)
					continue;
				await UniTask.Yield();
				maxProcessedPerFrame = k_MaxLinesWrittenPerFrame;
				progress?.Report(new BasicProgressData(total, completed, "Writing model data"));
			}

			foreach (var uv in objData.UVs)
			{
				objWriter.WriteLine(FormattableString.Invariant($"vt {uv.x} {uv.y}"));
				++completed;
				if (--maxProcessedPerFrame > 0)
					continue;
				await UniTask.Yield();
				maxProcessedPerFrame = k_MaxLinesWrittenPerFrame;
				progress?.Report(new BasicProgressData(total, completed, "Writing model data"));
			}

			foreach (var subMesh in objData.SubsMeshes)
			{
				objWriter.WriteLine("usemtl " + subMesh.MaterialName);
				for (var i = 0; i < subMesh.Triangles.Count; i += 3)
				{
					// OBJ indices are 1-based. Because the three lists were filled in lockstep,
					// the same index serves for v, vt and vn.
					var i0 = subMesh.Triangles[i + 0] + 1;
					var i1 = subMesh.Triangles[i + 1] + 1;
					var i2 = subMesh.Triangles[i + 2] + 1;
					objWriter.
						WriteLine(
							$"f {i0}/{i0}/{i0} {i1}/{i1}/{i1} {i2}/{i2}/{i2}");
					++completed;
					if (--maxProcessedPerFrame > 0)
						continue;
					await UniTask.Yield();
					maxProcessedPerFrame = k_MaxLinesWrittenPerFrame;
					progress?.Report(new BasicProgressData(total, completed, "Writing model data"));
				}
			}
		}

		/// <summary>
		/// A pending part, together with the transform and resolved color it inherits from its
		/// parent.
		/// </summary>
		private struct QueuedPart
		{
			public LDrawPart Part;
			public Matrix4x4 ParentTransform;
			public int ParentColor;
		}

		/// <summary>
		/// The flattened scene: parallel per-vertex lists, plus triangle index lists grouped by
		/// color.
		/// </summary>
		private class ObjData
		{
			public readonly List<Vector3> Vertices = new();
			public readonly List<Vector3> Normals = new();
			public readonly List<Vector2> UVs = new();
			public readonly List<ObjSubMesh> SubsMeshes = new();
		}

		private class ObjSubMesh
		{
			public string MaterialName = null!;
			public int ColorId;
			public readonly List<int> Triangles = new();
		}

		private static readonly Dictionary<Color, int> s_ColorToLDraw = new();
	}
}
