/*
 * Gathers texture infos keyed by child-index paths into a model's part tree, packs them side by
 * side into one atlas texture, and writes matching UVs into the model's meshes. OptimizeMode
 * drives the main path: LoadAtlas builds the atlas once through RearrangeAtlas, then the model's
 * mesh tree is collected, AssignUV stamps UVs into it, and AssignArrayToModel flattens it back
 * into the model. The atlas is built only while m_atlasTexture is null, so every AddInfo call must
 * come before the first LoadAtlas. Materials are cached per color code, cloned from two lazily
 * loaded static base materials, with the atlas bound as _PrintTex. Static helpers clone model
 * trees for the web path and serialize the atlas plus mesh geometry as text lines.
 */
using UnityEngine;
using Studio.Common;
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Text;
using System.Xml.Serialization;

public class LDrawTextureAtlas
{
	public LDrawTextureAtlas()
	{
		// Keys are int[] instances, which the dictionary compares by reference, so AddInfo finds a
		// matching path by a linear EqualPath scan rather than by lookup.
		m_pathToInfoDic = new Dictionary<int[], List<LDrawTextureInfo>>();
		m_atlasTexture = null;
		m_materialDic = new Dictionary<int, Material>();
		m_materialDicForIns = new Dictionary<int, Material>();
	}

	public Texture2D AtlasTexture { get { return m_atlasTexture; } }

	/// <summary>
	/// Loaded once and shared by every atlas instance; GetMaterial and GetMaterialForIns clone it
	/// rather than changing it.
	/// </summary>
	static private Material BaseMaterialOpaque
	{
		get
		{
			if( s_baseMaterialOpaque == null )
			{
				s_baseMaterialOpaque = GameObject.Instantiate( Resources.Load("Materials/TextureOpaque") ) as Material;
			}
			return s_baseMaterialOpaque;
		}
	}

	static private Material BaseMaterialTransparent
	{
		get
		{
			if( s_baseMaterialTransparent == null )
			{
				s_baseMaterialTransparent = GameObject.Instantiate( Resources.Load("Materials/TextureTransparent") ) as Material;
			}
			return s_baseMaterialTransparent;
		}
	}

	/// <summary>
	/// Later AddInfo calls are not picked up once the texture exists, because the rebuild runs only
	/// while it is null.
	/// </summary>
	public bool LoadAtlas()
	{
		if( m_atlasTexture == null )
		{
			RearrangeAtlas();
		}
		return (m_atlasTexture != null);
	}

	public void Initialize( LDrawModel model )
	{
	}

	/// <summary>
	/// A null path becomes the sentinel {-1}, which GetTargetMeshInfoFromPath maps to the root mesh
	/// info. Equal paths share one list in insertion order; adding {0,2} and then a new {0,2} array
	/// appends both infos under the first array instance.
	/// </summary>
	public void AddInfo( int[] newPath, LDrawTextureInfo newInfo )
	{
		if (newPath == null)
			newPath = new int[] { -1 };

		List<LDrawTextureInfo> infoList = null;
		foreach (KeyValuePair<int[], List<LDrawTextureInfo>> elem in m_pathToInfoDic)
		{
			int[] path = elem.Key;
			if (EqualPath(newPath, path))
			{
				infoList = elem.Value;
				break;
			}
		}

		if (infoList == null)
		{
			infoList = new List<LDrawTextureInfo>();
			m_pathToInfoDic.Add(newPath, infoList);
		}

		infoList.Add(newInfo);
	}

	public static bool EqualPath(int[] a, int[] b)
	{
		if (a.Length != b.Length)
			return false;

		for (int i = 0; i < a.Length; i++)
		{
			if (a[i] != b[i])
				return false;
		}

		return true;
	}

	/// <summary>
	/// Packs every info in a single horizontal strip: width is the sum of the widths and height is
	/// the tallest one. Infos of 64x32 and 128x16 give a 192x32 atlas, with the first placed at x 0
	/// and the second at x 64.
	/// </summary>
	private void RearrangeAtlas()
	{
		int atlasWidth = 0;
		int atlasHeight = 0;

		foreach (KeyValuePair<int[], List<LDrawTextureInfo>> elem in m_pathToInfoDic)
		{
			List<LDrawTextureInfo> infoList = elem.Value;
			foreach (LDrawTextureInfo textureInfo in infoList)
			{
				int width, height;
				textureInfo.CalculateTotalTextureSize(out width, out height);
				atlasWidth += width;
				atlasHeight = Mathf.Max(atlasHeight, height);
			}
		}

		m_atlasTexture = new Texture2D(atlasWidth, atlasHeight);
		// The two loops only count off atlasWidth*atlasHeight entries, so cells not covered by any
		// info stay transparent.
		Color[] pixels = new Color[atlasWidth * atlasHeight];
		int j = 0;
		for (int i = 0; i < atlasWidth; ++i)
		{
			for (int k = 0; k < atlasHeight; ++k)
			{
				pixels[j++] = Color.clear;
			}
		}

		int currentX = 0;
		// Never advanced, so every info is written at y 0.
		int currentY = 0;
		foreach (KeyValuePair<int[], List<LDrawTextureInfo>> elem in m_pathToInfoDic)
		{
			List<LDrawTextureInfo> infoList = elem.Value;
			foreach (LDrawTextureInfo textureInfo in infoList)
			{
				int width, height;
				// This must give the same size as the first pass, or the x offsets would no longer
				// match the computed atlas width.
				textureInfo.CalculateTotalTextureSize(out width, out height);
				textureInfo.ApplyToAtlas(pixels, currentX, currentY, atlasWidth, atlasHeight);
				currentX += width;
			}
		}

		m_atlasTexture.SetPixels(pixels);
		m_atlasTexture.wrapMode = TextureWrapMode.Repeat;
		// Uploads the pixels and generates mipmaps; without Apply, SetPixels would not reach the
		// GPU.
		m_atlasTexture.Apply(true);
	}

	/// <summary>
	/// The mesh tree is rebuilt from the model on every call, then AssignUV writes into it before
	/// AssignArrayToModel replaces the model's meshes with the result.
	/// </summary>
	public void OptimizeMode( LDrawModel model, bool useMainPool )
	{
		LoadAtlas();

		LDrawTextureMeshInfo rootMeshInfo = LDrawTextureMeshInfo.CollectModelMeshInfo(model, useMainPool);
		AssignUV(rootMeshInfo, useMainPool);
		AssignArrayToModel(model, rootMeshInfo);
	}

	private void AssignUV( LDrawTextureMeshInfo rootMeshInfo, bool useMainPool )
	{
		HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet = new HashSet<LDrawTextureMeshInfo>();

		// Sorting by descending length handles deeper paths before shallower ones, so a Flatten on
		// an ancestor runs only after its descendants have received UVs. Ties come in no fixed
		// order.
		List<int[]> keyList = new List<int[]>(this.m_pathToInfoDic.Keys);
		keyList.Sort( (int[] x, int[] y) => { return y.Length - x.Length; } );

		foreach (int[] path in keyList)
		{
			List<LDrawTextureInfo> infoList = m_pathToInfoDic[path];

			Matrix4x4 matrix;
			bool isInverted;
			LDrawTextureMeshInfo targetMeshInfo = GetTargetMeshInfoFromPath(path, rootMeshInfo, out matrix, out isInverted);
			// Paths that no longer resolve in the tree are skipped without error.
			if (targetMeshInfo == null)
				continue;

			foreach (LDrawTextureInfo textureInfo in infoList)
			{
				if (!textureInfo.m_isForUVMapped)
					targetMeshInfo.Flatten();

				// Matrix is the product of the node matrices along the path, so the info's
				// projection lines up with the target part.
				textureInfo.InitMatrixWithTargetPartMatrix(matrix);
				textureInfo.AssignUVToMeshInfo(targetMeshInfo, isInverted, textureAssignedUVMappedMeshInfoSet, useMainPool);
			}
		}

		// The set holds the mesh infos that got texture UVs. Any other mesh info that still
		// carries UVs has them cleared below.
		RemoveUVMapsFromMeshInfoNotInSet(rootMeshInfo, textureAssignedUVMappedMeshInfoSet);
	}

	/// <summary>
	/// Recurses over the whole tree. A UV of (-1,-1) marks a vertex as untextured, and
	/// writeAtlasModelToBuilder tests for that negative value.
	/// </summary>
	private void RemoveUVMapsFromMeshInfoNotInSet(LDrawTextureMeshInfo meshInfo, HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet)
	{
		if (meshInfo.hasUV == true && textureAssignedUVMappedMeshInfoSet.Contains(meshInfo) == false)
		{
			foreach (Vertex vertex in meshInfo.vertexList)
			{
				if (vertex.textureUV.x < 0f || vertex.textureUV.y < 0f)
					continue;

				vertex.textureUV = -1.0f * Vector2.one;
			}
		}

		foreach (LDrawTextureMeshInfo childMeshInfo in meshInfo.childList)
		{
			RemoveUVMapsFromMeshInfoNotInSet(childMeshInfo, textureAssignedUVMappedMeshInfoSet);
		}
	}

	/// <summary>
	/// Walks childList by each index from the root, multiplying matrices parent first and toggling
	/// isInverted at each inverted node, so two inversions cancel. For path {1,0} the result is
	/// root.childList[1].childList[0] with matrix M1*M10.
	/// </summary>
	private LDrawTextureMeshInfo GetTargetMeshInfoFromPath( int[] path, LDrawTextureMeshInfo rootMeshInfo, out Matrix4x4 matrix, out bool isInverted )
	{
		matrix = Matrix4x4.identity;
		isInverted = false;

		if (path.Length == 1 && path[0] == -1)
			return rootMeshInfo;

		LDrawTextureMeshInfo currentMeshInfo = rootMeshInfo;
		foreach (int i in path)
		{
			// An index past the end of a child list makes the whole path unresolvable.
			if (currentMeshInfo == null || currentMeshInfo.childList.Count <= i)
				return null;

			currentMeshInfo = currentMeshInfo.childList[i];
			matrix = matrix * currentMeshInfo.matrix;
			if (currentMeshInfo.isInverted == true)
				isInverted = !isInverted;
		}

		return currentMeshInfo;
	}

	private void AssignArrayToModel( LDrawModel model, LDrawTextureMeshInfo rootMeshInfo )
	{
		List<LDrawTextureMeshInfo> dividedMeshInfoList = null;

		// Pushes identity down from the root so each node's accumulated matrix and inversion are
		// applied before flattening.
		rootMeshInfo.ApplyMatrixAndIsInverted(Matrix4x4.identity, false);
		LDrawTextureMeshInfo flattenMeshInfo = rootMeshInfo.Flatten(out dividedMeshInfoList);
		flattenMeshInfo.AssignToModel(model);

		// Flatten may split geometry into extra lists; each one gets its own dividing part created
		// on the model.
		if (dividedMeshInfoList != null)
		{
			foreach (LDrawTextureMeshInfo meshInfo in dividedMeshInfoList)
			{
				LDrawPart dividedPart = model.CreateDividingPart();
				meshInfo.AssignToModel(dividedPart.Model);
			}
		}
	}

	/// <summary>
	/// Cached by color code alone, so later calls with the same code return the first material and
	/// ignore srcMaterial. A source whose _DstBlend is OneMinusSrcAlpha gets the transparent base.
	/// </summary>
	public Material GetMaterial( int colorCode, Material srcMaterial )
	{
		Material mat;

		if (m_materialDic.TryGetValue(colorCode, out mat))
			return mat;

		if (srcMaterial.GetInt("_DstBlend") == (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha)
        {
			mat = GameObject.Instantiate<Material>(BaseMaterialTransparent);
			CopyMaterialTransparent(mat, srcMaterial);
        }
        else
        {
			mat = GameObject.Instantiate<Material>(BaseMaterialOpaque);
			CopyMaterialOpaque(mat, srcMaterial);
		}

		mat.color = srcMaterial.color;
		mat.SetTexture("_PrintTex", m_atlasTexture);
		// Add cannot hit a duplicate key here because TryGetValue returned early for any cached
		// code.
		m_materialDic.Add(colorCode, mat);

		return mat;
	}

	/// <summary>
	/// Same construction as GetMaterial but kept in a separate cache, so each color code can have
	/// two distinct material instances.
	/// </summary>
	public Material GetMaterialForIns( int colorCode, Material srcMaterial )
	{
		Material mat;
		if (m_materialDicForIns.TryGetValue(colorCode, out mat))
			return mat;

		if (srcMaterial.GetInt("_DstBlend") == (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha)
		{
			mat = GameObject.Instantiate<Material>(BaseMaterialTransparent);
			CopyMaterialTransparent(mat, srcMaterial);
		}
		else
		{
			mat = GameObject.Instantiate<Material>(BaseMaterialOpaque);
			CopyMaterialOpaque(mat, srcMaterial);
		}

		mat.color = srcMaterial.color;
		mat.SetTexture("_PrintTex", m_atlasTexture);
		m_materialDicForIns[colorCode] = mat;

		return mat;
	}

	/// <summary>
	/// Only the main texture with its offset and scale carries over to the transparent clone.
	/// </summary>
	private void CopyMaterialTransparent( Material dstMaterial, Material srcMaterial )
	{
		CopyTextureFromMaterial(dstMaterial, srcMaterial, "_MainTex");
	}

	private void CopyMaterialOpaque( Material dstMaterial, Material srcMaterial )
	{
		dstMaterial.SetFloat("_Mode", srcMaterial.GetFloat("_Mode"));
		dstMaterial.SetInt("_SrcBlend", srcMaterial.GetInt("_SrcBlend"));
		dstMaterial.SetInt("_DstBlend", srcMaterial.GetInt("_DstBlend"));
		// Depth writes are forced on whatever the source uses.
		dstMaterial.SetInt("_ZWrite", 1);
		dstMaterial.renderQueue = srcMaterial.renderQueue;

		// GetMaterial and GetMaterialForIns reach this method only when _DstBlend is not
		// OneMinusSrcAlpha, so from them this keyword is always disabled.
		bool bAlphaTest = srcMaterial.GetInt("_DstBlend") == (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha;
		SetKeyword(dstMaterial, "_ALPHABLEND_ON", bAlphaTest);
		// Unity objects convert to true when non-null, so each keyword follows whether the source
		// has that map assigned.
		SetKeyword(dstMaterial, "_NORMALMAP", srcMaterial.GetTexture("_BumpMap") || srcMaterial.GetTexture("_DetailNormalMap"));
		SetKeyword(dstMaterial, "_METALLICGLOSSMAP", srcMaterial.GetTexture("_MetallicGlossMap"));
		SetKeyword(dstMaterial, "_PARALLAXMAP", srcMaterial.GetTexture("_ParallaxMap"));
		SetKeyword(dstMaterial, "_DETAIL_MULX2", srcMaterial.GetTexture("_DetailAlbedoMap") || srcMaterial.GetTexture("_DetailNormalMap"));
		// Emission turns on when any color channel exceeds 0.1/255, so near-black emission counts
		// as off.
		bool emission = srcMaterial.GetColor("_EmissionColor").maxColorComponent > (0.1f / 255.0f);
		SetKeyword(dstMaterial, "_EMISSION", emission);

		CopyTextureFromMaterial(dstMaterial, srcMaterial, "_MainTex");
		dstMaterial.SetFloat("_Cutoff", srcMaterial.GetFloat("_Cutoff"));

		dstMaterial.SetFloat("_Glossiness", srcMaterial.GetFloat("_Glossiness"));
		dstMaterial.SetFloat("_Metallic", srcMaterial.GetFloat("_Metallic"));
		CopyTextureFromMaterial(dstMaterial, srcMaterial, "_MetallicGlossMap");

		dstMaterial.SetFloat("_BumpScale", srcMaterial.GetFloat("_BumpScale"));
		CopyTextureFromMaterial(dstMaterial, srcMaterial, "_BumpMap");

		dstMaterial.SetFloat("_Parallax", srcMaterial.GetFloat("_Parallax"));
		CopyTextureFromMaterial(dstMaterial, srcMaterial, "_ParallaxMap");

		dstMaterial.SetFloat("_OcclusionStrength", srcMaterial.GetFloat("_OcclusionStrength"));
		CopyTextureFromMaterial(dstMaterial, srcMaterial, "_OcclusionMap");

		dstMaterial.SetColor("_EmissionColor", srcMaterial.GetColor("_EmissionColor"));
		CopyTextureFromMaterial(dstMaterial, srcMaterial, "_EmissionMap");

		// Details
		CopyTextureFromMaterial(dstMaterial, srcMaterial, "_DetailMask");
		CopyTextureFromMaterial(dstMaterial, srcMaterial, "_DetailAlbedoMap");
		dstMaterial.SetFloat("_DetailNormalMapScale", srcMaterial.GetFloat("_DetailNormalMapScale"));
		CopyTextureFromMaterial(dstMaterial, srcMaterial, "_DetailNormalMap");

		// Global IlluminationFlags
		dstMaterial.globalIlluminationFlags = srcMaterial.globalIlluminationFlags;
	}

	private void SetKeyword(Material dstMaterial, string keyword, bool state)
	{
		if (state)
			dstMaterial.EnableKeyword(keyword);
		else
			dstMaterial.DisableKeyword(keyword);
	}

	/// <summary>
	/// Copies the texture together with its offset and scale for one property name.
	/// </summary>
	private void CopyTextureFromMaterial(Material dstMaterial, Material srcMaterial, string keyword)
	{
		dstMaterial.SetTexture(keyword, srcMaterial.GetTexture(keyword));
		dstMaterial.SetTextureOffset(keyword, srcMaterial.GetTextureOffset(keyword));
		dstMaterial.SetTextureScale(keyword, srcMaterial.GetTextureScale(keyword));
	}

	// ==========================================================================================
	// FOR WEB VERSION
	// ==========================================================================================
	static public void ReplaceModelWithAtlasForWeb(HashSet<LDrawModel> atlasModelSet, HashSet<LDrawModel> modelSet)
	{
		// At quality 2 or higher the atlas models are passed through unchanged; below that each
		// one is replaced by a reloaded clone.
		if (Preferences.Instance.Appearance.RenderingQuality.Value >= 2)
        {
			foreach (LDrawModel model in atlasModelSet)
				modelSet.Add(model);

			return;
		}

		Dictionary<string, LDrawModel> nameToModel = new Dictionary<string, LDrawModel>();
		foreach(LDrawModel model in atlasModelSet)
        {
			// One name map is shared by every model, so a submodel referenced from several roots
			// is cloned only once.
			LDrawModel newModel = ReloadAllDescendent(model, nameToModel);
			newModel.optimize(false);
			// The three mesh properties are read only for what their getters do; the values are
			// discarded.
			Mesh mesh = newModel.MeshForFace;
			mesh = newModel.MeshForEdge;
			mesh = newModel.MeshForColoredFace;
			modelSet.Add(newModel);
		}
	}

	/// <summary>
	/// Copies metadata by assignment, so Atlas and PartInfo stay shared with the source. Lines,
	/// triangles, quads and parts are copied through their copy constructors; other primitive types
	/// are dropped.
	/// </summary>
	static private LDrawModel CloneModel(LDrawModel model)
	{
		LDrawModel newModel = new LDrawModel();
		newModel.FileName = model.FileName;
		newModel.OriginalFilename = model.OriginalFilename;
		newModel.Description = model.Description;
		newModel.ModelName = model.ModelName;
		newModel.ModelNameWOExt = model.ModelNameWOExt;
		newModel.Author = model.Author;
		newModel.CustomBLItemNo = model.CustomBLItemNo;
		newModel.IsCustomModelInIO = model.IsCustomModelInIO;
		newModel.IsCustomModel = model.IsCustomModel;
		newModel.ModelType = model.ModelType;
		newModel.Atlas = model.Atlas;
		newModel.PartInfo = model.PartInfo;
		newModel.IsAlternative = model.IsAlternative;
		newModel.IsBLItem = model.IsBLItem;
		newModel.IsUsingSubBrickControl = model.IsUsingSubBrickControl;
		newModel.isSubModel = model.isSubModel;
		newModel.IsModelForGeneratedMesh = model.IsModelForGeneratedMesh;
		newModel.IsModelForGeneratedString = model.IsModelForGeneratedString;
		newModel.IsValidAssignPart = model.IsValidAssignPart;
		newModel.IsParsed = model.IsParsed;

		foreach (LDrawStep step in model.Steps)
		{
			LDrawStep newStep = new LDrawStep();
			newModel.addStep(newStep);

			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				if (primitive is LDrawLine)
					newStep.addSubPrimitive(new LDrawLine(primitive as LDrawLine), true);
				else if (primitive is LDrawTriangle)
					newStep.addSubPrimitive(new LDrawTriangle(primitive as LDrawTriangle), true);
				else if (primitive is LDrawQuad)
					newStep.addSubPrimitive(new LDrawQuad(primitive as LDrawQuad), true);
				else if (primitive is LDrawPart)
					newStep.addSubPrimitive(new LDrawPart(primitive as LDrawPart, false, null), true);
			}
		}

		return newModel;
	}

	static private LDrawModel ReloadAllDescendent(LDrawModel model, Dictionary<string, LDrawModel> nameToModel)
	{
		if (model == null)
			return null;

		// Lowercasing the bare file name makes the cache key ignore case and directory.
		string key = LDrawPathLibrary.extractFileNameFromPath(model.FileName).ToLower();

		LDrawModel prevModel;
		if (nameToModel.TryGetValue(key, out prevModel))
			return prevModel;

		LDrawModel newModel = CloneModel(LDrawFile.GetModelForWeb(model));
		// Registered before recursing, so a model that reaches itself again gets the clone in
		// progress instead of recursing forever.
		nameToModel.Add(key, newModel);
		foreach (LDrawStep step in newModel.Steps)
		{
			foreach (LDrawPrimitive prim in step.SubPrimitives)
			{
				if (prim is LDrawPart)
				{
					LDrawPart part = prim as LDrawPart;
					part.Model = ReloadAllDescendent(part.Model, nameToModel);
				}
			}
		}
		return newModel;
	}

	/// <summary>
	/// Emits a "0 PE_TEX_INFO" line with the atlas as Base64 PNG, then one type-3 line per face
	/// triangle and one type-2 line per edge, all with color -1 and three decimals in invariant
	/// culture. Nothing is written while no atlas exists.
	/// </summary>
	public void writeAtlasModelToBuilder(LDrawModel model, StringBuilder stringBuilder)
	{
		if (m_atlasTexture == null)
			return;

		var bytes = m_atlasTexture.EncodeToPNG();
		string strTextureBase64 = System.Convert.ToBase64String(bytes);
		stringBuilder.AppendFormat("{0} {1}\r\n", "0 PE_TEX_INFO", strTextureBase64);

		if (model.meshForFace != null)
		{
			Vector3[] vertices = model.meshForFace.vertices;
			int[] triangles = model.MeshForFace.triangles;
			// Texture UVs are read from the second UV channel, where the atlas coordinates are
			// stored.
			Vector2[] uvList = model.MeshForFace.uv2;

			for (int i = 0; i < triangles.Length; i += 3)
			{
				int a = triangles[i];
				int b = triangles[i + 1];
				int c = triangles[i + 2];
				Vector3 vertexA = vertices[a];
				Vector3 vertexB = vertices[b];
				Vector3 vertexC = vertices[c];
				// Each Vector2 widens to a Vector3 with z 0; only x and y are written.
				Vector3 uvA = uvList[a];
				Vector3 uvB = uvList[b];
				Vector3 uvC = uvList[c];

				// A negative component on any corner writes the triangle without UVs, which
				// matches the (-1,-1) marker.
				if (uvA.x < 0 || uvA.y < 0 || uvB.x < 0 || uvB.y < 0 || uvC.x < 0 || uvC.y < 0)
				{
					// Vertices go out in C, B, A order with z negated; mirroring z flips
					// handedness, and reversing the order keeps the facing consistent.
					stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3} {10:f3}\r\n",
						"3", -1,
						vertexC.x, vertexC.y, -vertexC.z,
						vertexB.x, vertexB.y, -vertexB.z,
						vertexA.x, vertexA.y, -vertexA.z);
				}
				else
				{
					stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3} {10:f3} {11:f3} {12:f3} {13:f3} {14:f3} {15:f3} {16:f3}\r\n",
						"3", -1,
						vertexC.x, vertexC.y, -vertexC.z,
						vertexB.x, vertexB.y, -vertexB.z,
						vertexA.x, vertexA.y, -vertexA.z,
						uvC.x, uvC.y, uvB.x, uvB.y, uvA.x, uvA.y);
				}
			}
		}
		if (model.meshForEdge != null)
		{
			Vector3[] vertices = model.meshForEdge.vertices;
			// Indices of submesh 0 are read in pairs, one pair per edge line.
			int[] lines = model.meshForEdge.GetIndices(0);
			for (int i = 0; i < lines.Length; i += 2)
			{
				int a = lines[i];
				int b = lines[i + 1];
				Vector3 vertexA = vertices[a];
				Vector3 vertexB = vertices[b];

				stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3}\r\n",
					"2", -1,
					vertexA.x, vertexA.y, -vertexA.z,
					vertexB.x, vertexB.y, -vertexB.z);
			}
		}
	}

	/// <summary>
	/// Path to the infos placed on that part; filled by AddInfo and read by RearrangeAtlas and
	/// AssignUV.
	/// </summary>
	private Dictionary<int[], List<LDrawTextureInfo>> m_pathToInfoDic;
	private Texture2D m_atlasTexture;
	/// <summary>
	/// Cache for GetMaterial, keyed by color code.
	/// </summary>
	private Dictionary<int, Material> m_materialDic;
	/// <summary>
	/// Cache for GetMaterialForIns, kept separate from the one above.
	/// </summary>
	private Dictionary<int, Material> m_materialDicForIns;

	private static Material s_baseMaterialOpaque = null;
	private static Material s_baseMaterialTransparent = null;
}
