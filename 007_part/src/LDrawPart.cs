/*
 * Represents one placed part line of an LDraw file: a colour, a 4x4 transform and a reference to
 * the LDrawModel it instances, read by initWithLine and written back by writeToBuilder. The model
 * is looked up lazily through ModelLibrary by part name and the useLOD1 flag. When that model is a
 * saved sub-model, the part subscribes to its modified and renamed events so it can drop its
 * caches and look the model up again. Connectivity, stud and hole lists are built on first read
 * and reset whenever the model is replaced or looked up again. Bounds corners and bound vertices
 * are cached against the transform and reset whenever it changes. Transform, model, selection and
 * enabled changes are announced through per-instance delegates, and model changes also through the
 * static onModelModified_s.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Script.Physics;
using Studio.Application.Services;
using Studio.Connectivity;
using Studio.DataModel.Info;

public class LDrawPart : LDrawPrimitive, ICollapsable
{
	public delegate void LDrawPartDelegate(LDrawPart part);

	/// <summary>
	/// Raised after Position or TransformMatrix is assigned, once the transform-dependent caches
	/// have been cleared.
	/// </summary>
	public LDrawPrimitive.VoidDelegate onTransformChanged;

	/// <summary>
	/// Raised by the Model setter and by HandleModelModified before the model reference is
	/// replaced, so listeners can still see the old model.
	/// </summary>
	public LDrawPartDelegate onPrepareModelModified;

	public LDrawPartDelegate onModelModified;

	// Raised for every part whose model changed, after the part's own onModelModified.
	public static LDrawPartDelegate onModelModified_s;

	/// <summary>
	/// Raised after a subscribed sub-model is renamed, once PartName already holds the model's new
	/// file name.
	/// </summary>
	public LDrawPartDelegate onModelRenamed;

	/// <summary>
	/// Raised on every IsEnabled assignment, even when the value is unchanged.
	/// </summary>
	public LDrawPartDelegate onEnableStateChanged;

	/// <summary>
	/// Raised only when IsSelected actually changes value.
	/// </summary>
	public LDrawPartDelegate onSelectionStateChanged;

	/// <summary>
	/// Null means not looked up yet; reading Model triggers the lookup through revalCache.
	/// </summary>
	private LDrawModel model;

	private Matrix4x4 transform;

	private string partName;

	/// <summary>
	/// The model's eight box corners mapped through transform; null means not computed yet or
	/// invalidated.
	/// </summary>
	private Vector3[] cachedBoundsVertices;

	/// <summary>
	/// Built on the first read of ConnectivityList; null means it must be rebuilt, and the stud and
	/// hole lists below are derived from it.
	/// </summary>
	private List<IConnectivity> connectivityList;

	private List<MatrixItem> studMatrixItemList;

	private List<MatrixItem> holeMatrixItemList;

	protected bool isInverted;

	private bool isSelected;

	private bool isEnabled = true;

	/// <summary>
	/// Starts true and becomes false when initWithLine succeeds.
	/// </summary>
	private bool mIsRemoved = true;

	public bool useLOD1;

	/// <summary>
	/// Both corner flags are always set together, because one getBounds call fills both corners.
	/// </summary>
	public bool isValidCachedLeftTopNearCorner;

	private Vector3 cachedLeftTopNearCorner;

	private bool isValidCachedRightBottomFarCorner;

	private Vector3 cachedRightBottomFarCorner;

	/// <summary>
	/// Determinant of the matrix's 3x3 block, set by initWithLine; a negative value means the
	/// matrix mirrors geometry. It stays 1 for parts not read from a line.
	/// </summary>
	public float Det = 1f;

	/// <summary>
	/// Creates an empty part that owns a fresh model, is subscribed to it and is marked as removed.
	/// </summary>
	public LDrawPart()
	{
		transform = Matrix4x4.identity;
		model = new LDrawModel();
		model.SubscribeForSubModel(this);
		IsRemoved = true;
	}

	public LDrawPart(string partName)
	{
		transform = Matrix4x4.identity;
		this.partName = partName;
		// The lookup never asks for LOD1; going through the Model setter wires sub-model events
		// and clears the caches.
		Model = ModelLibrary.Instance.GetModelForFileName(partName, false);
	}

	/// <summary>
	/// Sub-models are duplicated only when asked to, and generated-mesh models always are, so edits
	/// to the copy do not reach the original's other users. registerToLoadedFile goes to the
	/// duplicated model, as LDrawModel's copy takes it.
	/// </summary>
	public LDrawPart(LDrawPart original, bool makeANewModel = false, LDrawFile targetFile = null, bool registerToLoadedFile = true)
		: this()
	{
		colorCode = original.ColorCode;
		PartName = original.PartName;
		ParentStep = original.ParentStep;
		useLOD1 = original.useLOD1;
		if (original.Model != null && ((original.Model.IsSavedAsSubModel && makeANewModel) || original.model.IsModelForGeneratedMesh))
		{
			Model = new LDrawModel(targetFile, original.model, registerToLoadedFile: registerToLoadedFile);
			model.SubscribeForSubModel(this);
			// The part name follows the duplicated model's file name, since the copy may be
			// registered under a different name than the original.
			partName = model.FileName;
		}
		else
		{
			Model = original.Model;
		}
		// Assigned to the field directly, so copying does not raise onTransformChanged.
		transform = original.TransformMatrix;
	}

	public bool IsRemoved
	{
		get
		{
			return mIsRemoved;
		}
		set
		{
			mIsRemoved = value;
			// Clearing the flag always cascades to a saved sub-model's parts. Setting it cascades
			// only when the model has no part assigned in the world, so a sub-model still in use
			// elsewhere keeps its parts live.
			if (Model != null && Model.IsSavedAsSubModel && (!mIsRemoved || !model.IsHaveAssignedPartInWorld))
			{
				foreach (LDrawPart subLDrawParts in model.SubLDrawPartsList)
				{
					subLDrawParts.IsRemoved = mIsRemoved;
				}
			}
		}
	}

	public bool IsEnabled
	{
		get
		{
			return isEnabled;
		}
		set
		{
			isEnabled = value;
			if (onEnableStateChanged != null)
			{
				onEnableStateChanged(this);
			}
		}
	}

	public bool IsSelected
	{
		get
		{
			return isSelected;
		}
		set
		{
			if (isSelected != value)
			{
				isSelected = value;
				if (onSelectionStateChanged != null)
				{
					onSelectionStateChanged(this);
				}
			}
		}
	}

	public List<IConnectivity> ConnectivityList
	{
		get
		{
			// Built once per model. User-level sub-models and models with an original file name
			// gather connectivity from their sub-parts recursively; other models copy the database
			// entries for their file name.
			if (Model != null && connectivityList == null)
			{
				if (model.IsUserLevelSubModel || !string.IsNullOrEmpty(model.OriginalFilename))
				{
					if (model.IsFlexedFlexibleBrick)
					{
						FlexibleBrickManager.Instance.generateConnectivityForFlexibleBrick(this);
					}
					connectivityList = new List<IConnectivity>();
					foreach (LDrawStep step in model.Steps)
					{
						foreach (LDrawPrimitive subPrimitive in step.SubPrimitives)
						{
							if (!(subPrimitive is LDrawPart))
							{
								continue;
							}
							List<IConnectivity> connectivityList2 = (subPrimitive as LDrawPart).ConnectivityList;
							if (connectivityList2 == null)
							{
								continue;
							}
							foreach (IConnectivity item in connectivityList2)
							{
								IConnectivity connectivity = Connectivity.copy(item);
								connectivity.ParentPart = this;
								// The sub-part's transform is pre-multiplied so each copy is
								// expressed in this part's model space; e.g. a connection at a
								// sub-part's origin, with the sub-part translated by (20,0,0),
								// ends at (20,0,0) here.
								connectivity.TransformMatrix = (subPrimitive as LDrawPart).TransformMatrix * connectivity.TransformMatrix;
								connectivity.updateConnectivityOrientationInfo();
								this.connectivityList.Add(connectivity);
							}
						}
					}
					// For a flexed 3 mm hose that has control points, the gathered list is also
					// stored on the model.
					if (model.IsFlexedFlexibleBrick && Model.PartInfo.FlexiblePartType == FlexiblePartType.Hose_3mm && Model.ControlPointPositionForFlexiblePart != null)
					{
						model.ControlPointConnForFlexiblePart = connectivityList;
					}
				}
				else if (ConnectivityDatabaseService.Instance.IsPhysicsForModelLoaded(Model.FileName))
				{
					if (model.ConnectivityList == null)
					{
						// The database list is cached on the shared model, so later parts of the
						// same model copy it without another query.
						model.ConnectivityList = ConnectivityDatabaseService.Instance.GetPhysicsListForModel(Model.FileName);
					}
					connectivityList = new List<IConnectivity>();
					if (model.ConnectivityList != null)
					{
						foreach (IConnectivity item2 in model.ConnectivityList)
						{
							IConnectivity connectivity2 = Connectivity.copy(item2);
							connectivity2.ParentPart = this;
							// Only database-built entries set OriginalParentPart; the recursive
							// branch above does not.
							connectivity2.OriginalParentPart = this;
							connectivity2.updateConnectivityOrientationInfo();
							connectivityList.Add(connectivity2);
						}
					}
				}
			}
			return connectivityList;
		}
		set
		{
			connectivityList = value;
		}
	}

	public List<LDrawPart> AllSubBricks
	{
		get
		{
			if (Model == null)
			{
				return null;
			}
			return model.SubLDrawPartsList;
		}
	}

	public List<MatrixItem> StudMatrixItemList
	{
		get
		{
			// Collects every cell of every stud matrix whose Altitude is neither -1 nor 0,
			// refreshing each cell's orientation first.
			if (studMatrixItemList == null && ConnectivityList != null)
			{
				studMatrixItemList = new List<MatrixItem>();
				foreach (IConnectivity connectivity in ConnectivityList)
				{
					if (connectivity.ConnType != PhysicalT.Stud)
					{
						continue;
					}
					Stud stud = connectivity as Stud;
					for (int i = 0; i < stud.MatrixItems.GetLength(0); i++)
					{
						for (int j = 0; j < stud.MatrixItems.GetLength(1); j++)
						{
							if (stud.MatrixItems[i, j].Altitude != -1 && stud.MatrixItems[i, j].Altitude != 0)
							{
								stud.MatrixItems[i, j].updateConnectivityOrientationInfo();
								studMatrixItemList.Add(stud.MatrixItems[i, j]);
							}
						}
					}
				}
			}
			// When there is no connectivity, an empty list is returned and kept, so it is not
			// rebuilt until the field is reset.
			if (studMatrixItemList == null)
			{
				studMatrixItemList = new List<MatrixItem>();
			}
			return studMatrixItemList;
		}
		set
		{
			studMatrixItemList = value;
		}
	}

	public List<MatrixItem> HoleMatrixItemList
	{
		get
		{
			if (holeMatrixItemList == null && ConnectivityList != null)
			{
				holeMatrixItemList = new List<MatrixItem>();
				foreach (IConnectivity connectivity in ConnectivityList)
				{
					if (connectivity.ConnType != PhysicalT.Hole)
					{
						continue;
					}
					Hole hole = connectivity as Hole;
					// Unlike studs, the outer ring of each hole matrix is skipped; e.g. a 4x4
					// matrix contributes only cells with both indices in 1..2.
					for (int i = 1; i < hole.MatrixItems.GetLength(0) - 1; i++)
					{
						for (int j = 1; j < hole.MatrixItems.GetLength(1) - 1; j++)
						{
							if (hole.MatrixItems[i, j].Altitude != -1 && hole.MatrixItems[i, j].Altitude != 0)
							{
								hole.MatrixItems[i, j].updateConnectivityOrientationInfo();
								holeMatrixItemList.Add(hole.MatrixItems[i, j]);
							}
						}
					}
				}
			}
			if (holeMatrixItemList == null)
			{
				holeMatrixItemList = new List<MatrixItem>();
			}
			return holeMatrixItemList;
		}
		set
		{
			holeMatrixItemList = value;
		}
	}

	public bool IsInverted
	{
		get
		{
			return isInverted;
		}
		set
		{
			isInverted = value;
		}
	}

	public bool IsInvertedByFlag
	{
		get
		{
			// True when the inversion flag disagrees with the matrix handedness. E.g. a mirrored
			// line (Det -1) read by initWithLine toggles isInverted to true, so this gives false;
			// one further invert() makes it true.
			return !(IsInverted == (Det < 0f));
		}
	}

	public string PartName
	{
		get
		{
			return partName;
		}
		set
		{
			partName = value;
		}
	}

	/// <summary>
	/// Replaces the model without unsubscribing, subscribing, clearing caches or raising any event.
	/// </summary>
	public LDrawModel ModelWONotification
	{
		set
		{
			model = value;
		}
	}

	public LDrawModel Model
	{
		get
		{
			// A null model triggers a library lookup by partName; if that model is not loaded, the
			// result stays null.
			if (model == null)
			{
				revalCache();
			}
			return model;
		}
		set
		{
			if (onPrepareModelModified != null)
			{
				onPrepareModelModified(this);
			}
			// Event handlers move from the old sub-model to the new one, so the part stops
			// reacting to a model it no longer uses.
			if (model != null && model.IsSavedAsSubModel)
			{
				EventDelegate.Remove(model.onModelModified, HandleModelModified);
				EventDelegate.Remove(model.onModelRenamed, HandleModelRenamed);
				model.UnsubscribeSubModel(this);
			}
			model = value;
			if (model != null && model.IsSavedAsSubModel)
			{
				EventDelegate.Add(model.onModelModified, HandleModelModified);
				EventDelegate.Add(model.onModelRenamed, HandleModelRenamed);
				model.SubscribeForSubModel(this);
			}
			// Model-derived caches are dropped before listeners run, so handlers that read
			// ConnectivityList see the new model's data.
			cachedBoundsVertices = null;
			connectivityList = null;
			studMatrixItemList = null;
			holeMatrixItemList = null;
			if (onModelModified != null)
			{
				onModelModified(this);
			}
			onModelModified_s?.Invoke(this);
		}
	}

	public Vector3 Position
	{
		get
		{
			return (Vector3)transform.GetColumn(3);
		}
		set
		{
			// Only the translation column is written; rotation and scale are kept.
			transform.m03 = value.x;
			transform.m13 = value.y;
			transform.m23 = value.z;
			clearTransformRelatedCache();
			if (onTransformChanged != null)
			{
				onTransformChanged();
			}
		}
	}

	public Quaternion Rotation
	{
		get
		{
			return Matrix4x4Utility.getQuaternionFromTransformMatrix(transform);
		}
	}

	public Vector3 Scale
	{
		get
		{
			// Each axis scale is the length of that basis column; e.g. a column (0,2,0) gives 2.
			return new Vector3(transform.GetColumn(0).magnitude, transform.GetColumn(1).magnitude, transform.GetColumn(2).magnitude);
		}
	}

	public Matrix4x4 TransformMatrix
	{
		get
		{
			return transform;
		}
		set
		{
			transform = value;
			clearTransformRelatedCache();
			if (onTransformChanged != null)
			{
				onTransformChanged();
			}
		}
	}

	/// <summary>
	/// Invalidates only what depends on the transform; model-derived lists are left as they are.
	/// </summary>
	private void clearTransformRelatedCache()
	{
		cachedBoundsVertices = null;
		isValidCachedLeftTopNearCorner = false;
		isValidCachedRightBottomFarCorner = false;
	}

	public override bool initWithLine(string line)
	{
		return initWithLine(line, true);
	}

	/// <summary>
	/// With withCache false the model stays null until Model is first read. The line must have
	/// every matrix field and at least one name field.
	/// </summary>
	public bool initWithLine(string line, bool withCache = true)
	{
		if (line == null)
		{
			return false;
		}
		// Field 0 is the line type and field 1 the colour.
		int fieldIndex = 1;
		string[] fields = line.Split(' ');
		colorCode = StudioColor.parseColorCodeFromString(fields[fieldIndex++]);
		// A line starting with 10 carries a hidden flag after the colour plus one more field,
		// which is skipped.
		if (line.StartsWith("10"))
		{
			bool.TryParse(fields[fieldIndex++], out isHided);
			fieldIndex++;
		}
		Matrix4x4 matrix = default(Matrix4x4);
		// Positions go through parseFloat and are rounded to 0.00001, while matrix entries use
		// plain float.Parse.
		matrix.m03 = parseFloat(fields[fieldIndex++]);
		matrix.m13 = parseFloat(fields[fieldIndex++]);
		// Z is negated, as is every matrix entry pairing z with x or y, which mirrors the z axis;
		// writeToBuilder negates the same entries on output.
		matrix.m23 = 0f - parseFloat(fields[fieldIndex++]);
		matrix.m00 = float.Parse(fields[fieldIndex++], System.Globalization.CultureInfo.InvariantCulture);
		matrix.m01 = float.Parse(fields[fieldIndex++], System.Globalization.CultureInfo.InvariantCulture);
		matrix.m02 = 0f - float.Parse(fields[fieldIndex++], System.Globalization.CultureInfo.InvariantCulture);
		matrix.m10 = float.Parse(fields[fieldIndex++], System.Globalization.CultureInfo.InvariantCulture);
		matrix.m11 = float.Parse(fields[fieldIndex++], System.Globalization.CultureInfo.InvariantCulture);
		matrix.m12 = 0f - float.Parse(fields[fieldIndex++], System.Globalization.CultureInfo.InvariantCulture);
		matrix.m20 = 0f - float.Parse(fields[fieldIndex++], System.Globalization.CultureInfo.InvariantCulture);
		matrix.m21 = 0f - float.Parse(fields[fieldIndex++], System.Globalization.CultureInfo.InvariantCulture);
		matrix.m22 = float.Parse(fields[fieldIndex++], System.Globalization.CultureInfo.InvariantCulture);
		matrix.m30 = 0f;
		matrix.m31 = 0f;
		matrix.m32 = 0f;
		matrix.m33 = 1f;
		transform = matrix;
		partName = string.Empty;
		// All remaining fields are joined with spaces, so names containing spaces survive, and
		// backslashes become slashes; e.g. "sub\a" and "b.dat" give "sub/a b.dat".
		for (int i = fieldIndex; i < fields.Length; i++)
		{
			partName = partName + fields[i].Replace('\\', '/') + " ";
		}
		partName = partName.Substring(0, partName.Length - 1);
		// Determinant of the 3x3 block by the rule of Sarrus; e.g. the identity gives 1, and
		// negating m00 of it gives -1.
		Det = matrix.m00 * matrix.m11 * matrix.m22 + matrix.m01 * matrix.m12 * matrix.m20 + matrix.m02 * matrix.m10 * matrix.m21 - matrix.m02 * matrix.m11 * matrix.m20 - matrix.m01 * matrix.m10 * matrix.m22 - matrix.m00 * matrix.m12 * matrix.m21;
		if (Det < 0f)
		{
			// The flag is toggled rather than set, so an earlier invert() and a mirroring matrix
			// cancel out.
			isInverted = !isInverted;
		}
		if (withCache)
		{
			// revalCache nulls any model already present, such as the default constructor's fresh
			// one, so Model looks it up again on next read.
			revalCache();
		}
		else
		{
			model = null;
		}
		// Written to the field directly, so the IsRemoved cascade to sub-parts does not run.
		mIsRemoved = false;
		return true;
	}

	/// <summary>
	/// Handles a change to the subscribed sub-model. It clears the reference, lets revalCache fetch
	/// the model again and clear every cache, and notifies listeners. If this part sits in a saved
	/// sub-model, that model is marked modified too, so changes climb through nested sub-models.
	/// </summary>
	private void HandleModelModified()
	{
		if (onPrepareModelModified != null)
		{
			onPrepareModelModified(this);
		}
		model = null;
		revalCache();
		if (onModelModified != null)
		{
			onModelModified(this);
		}
		onModelModified_s?.Invoke(this);
		if (ParentStep != null && ParentStep.ParentModel != null && ParentStep.ParentModel.IsSavedAsSubModel)
		{
			ParentStep.ParentModel.notifyModified();
		}
	}

	private void HandleModelRenamed()
	{
		if (model != null)
		{
			partName = model.FileName;
		}
		if (onModelRenamed != null)
		{
			onModelRenamed(this);
		}
	}

	/// <summary>
	/// Clears all caches. Only when model is null and the library has partName loaded for the
	/// current useLOD1 is the model fetched and, if it is a saved sub-model, subscribed to; in
	/// every other case model ends null.
	/// </summary>
	private void revalCache()
	{
		connectivityList = null;
		studMatrixItemList = null;
		holeMatrixItemList = null;
		clearTransformRelatedCache();
		if (model == null && ModelLibrary.Instance.isModelLoaded(partName, useLOD1))
		{
			model = ModelLibrary.Instance.GetModelForFileName(partName, useLOD1);
			if (model != null && model.IsSavedAsSubModel)
			{
				EventDelegate.Add(model.onModelModified, HandleModelModified);
				EventDelegate.Add(model.onModelRenamed, HandleModelRenamed);
				model.SubscribeForSubModel(this);
			}
		}
		else
		{
			model = null;
		}
	}

	public override void invert()
	{
		// Only the flag changes; the matrix stays as it is, and the effect shows in
		// IsInvertedByFlag and writeToBuilder.
		isInverted = !isInverted;
	}

	public Vector3[] getBoundsVertices()
	{
		if (cachedBoundsVertices == null)
		{
			// A null result is not cached, so the computation is retried on each call until the
			// model is ready.
			cachedBoundsVertices = getBoundsVertices(transform);
		}
		return cachedBoundsVertices;
	}

	/// <summary>
	/// As getBoundsVertices, but a sub-model's box holds only its visible parts.
	/// </summary>
	public Vector3[] GetBoundsVerticesOfVisibleOnly(Matrix4x4 newTransform)
	{
		if (Model == null || !Model.IsFullyLoaded)
		{
			return null;
		}
		if (!Model.IsRenderedAsSubModel)
		{
			return getBoundsVertices(newTransform);
		}
		Vector3[] boundVertices = model.GetBoundVerticesOfVisibleOnly();
		Vector3[] array = new Vector3[8];
		for (int i = 0; i < boundVertices.Length; i++)
		{
			array[i] = newTransform.MultiplyPoint(boundVertices[i]);
		}
		return array;
	}

	/// <summary>
	/// Midpoint of the cached world box; e.g. min (0,0,0) and max (20,24,20) give (10,12,10).
	/// </summary>
	public Vector3 getCenter()
	{
		Vector3 leftTopNearCorner = getLeftTopNearCorner();
		Vector3 rightBottomFarCorner = getRightBottomFarCorner();
		return (leftTopNearCorner + rightBottomFarCorner) / 2f;
	}

	public Vector3 getBottomCenter()
	{
		Vector3 leftTopNearCorner = getLeftTopNearCorner();
		Vector3 rightBottomFarCorner = getRightBottomFarCorner();
		Vector3 result = (leftTopNearCorner + rightBottomFarCorner) / 2f;
		// For that same box the result is (10,24,10): the y of the max corner.
		result.y = rightBottomFarCorner.y;
		return result;
	}

	public Vector3 getLeftTopNearCorner()
	{
		if (Model == null)
		{
			return Vector3.zero;
		}
		// Either cached corner getter fills both corners from one getBounds call under the current
		// transform.
		if (!isValidCachedLeftTopNearCorner)
		{
			Bounds bounds = model.getBounds(transform);
			cachedLeftTopNearCorner = bounds.min;
			cachedRightBottomFarCorner = bounds.max;
			isValidCachedLeftTopNearCorner = true;
			isValidCachedRightBottomFarCorner = true;
		}
		return cachedLeftTopNearCorner;
	}

	/// <summary>
	/// Uncached variant for a trial transform; the part's cached corners are left alone.
	/// </summary>
	public Vector3 getLeftTopNearCorner(Matrix4x4 newTransform)
	{
		if (Model == null)
		{
			return Vector3.zero;
		}
		return model.getBounds(newTransform).min;
	}

	public Vector3 getRightBottomFarCorner()
	{
		if (Model == null)
		{
			return Vector3.zero;
		}
		if (!isValidCachedRightBottomFarCorner)
		{
			Bounds bounds = model.getBounds(transform);
			cachedLeftTopNearCorner = bounds.min;
			cachedRightBottomFarCorner = bounds.max;
			isValidCachedLeftTopNearCorner = true;
			isValidCachedRightBottomFarCorner = true;
		}
		return cachedRightBottomFarCorner;
	}

	public Vector3 getRightBottomFarCorner(Matrix4x4 newTransform)
	{
		if (model == null)
		{
			return Vector3.zero;
		}
		return model.getBounds(newTransform).max;
	}

	/// <summary>
	/// Returns null when the model is missing, not fully loaded, or neither rendered as a sub-model
	/// nor optimized; otherwise maps the model's box corners through newTransform.
	/// </summary>
	public Vector3[] getBoundsVertices(Matrix4x4 newTransform)
	{
		if (Model == null)
		{
			return null;
		}
		if (!Model.IsFullyLoaded)
		{
			return null;
		}
		if (!Model.IsRenderedAsSubModel && !Model.IsOptimized)
		{
			return null;
		}
		Vector3[] boundVertices = model.getBoundVertices();
		Vector3[] array = new Vector3[8];
		for (int i = 0; i < boundVertices.Length; i++)
		{
			array[i] = newTransform.MultiplyPoint(boundVertices[i]);
		}
		return array;
	}

	/// <summary>
	/// Recurses through nested user-level sub-models and assigns the colour to each leaf part,
	/// raising its onColorChanged; the sub-model parts themselves keep their own colour.
	/// </summary>
	public void forceUpdateSubPartsColor(int colorCode)
	{
		if (Model == null || !Model.IsUserLevelSubModel)
		{
			return;
		}
		foreach (LDrawPart subLDrawParts in Model.SubLDrawPartsList)
		{
			if (subLDrawParts.Model != null && subLDrawParts.Model.IsUserLevelSubModel)
			{
				subLDrawParts.forceUpdateSubPartsColor(colorCode);
			}
			else
			{
				subLDrawParts.ColorCode = colorCode;
			}
		}
	}

	public override void writeToBuilder(bool withBLId, System.Text.StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
	{
		string colorText = string.Empty + colorCode;
		string fileName = partName.ToLower();
		// withBLId takes the colour and file name from the colour library and PartIdInfoManager;
		// otherwise the lowercased name is replaced through nameConversionDic when it has an
		// entry.
		if (withBLId)
		{
			colorText = string.Empty + IColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode);
			fileName = PartIdInfoManager.Instance.GetEmbeddingFileName(Model);
		}
		else
		{
			string value;
			if (nameConversionDic != null && nameConversionDic.TryGetValue(fileName, out value))
			{
				fileName = value;
			}
		}
		// Negative codes are direct colours, written as "0x2" followed by the RGB hex value, in
		// place of any PriviNex ID.
		if (colorCode < 0)
		{
			colorText = "0x2" + IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).toRGBHexString(false, false);
		}
		if (IsInvertedByFlag)
		{
			// Emitted when the flag and the matrix handedness disagree.
			stringBuilder.Append("0 BFC INVERTNEXT\r\n");
		}
		Matrix4x4 transformMatrix = TransformMatrix;
		// The old format writes a type-1 line. The new format writes type 10 with the hidden flag
		// and a 0 in the field initWithLine skips. Positions are rounded to 0.00001, and every
		// number is printed with six decimals in the invariant culture.
		if (oldVersion)
		{
			stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "1 {0} {1:f6} {2:f6} {3:f6} {4:f6} {5:f6} {6:f6} {7:f6} {8:f6} {9:f6} {10:f6} {11:f6} {12:f6} {13}", colorText, roundFloat(transformMatrix.m03), roundFloat(transformMatrix.m13), roundFloat(0f - transformMatrix.m23), transformMatrix.m00, transformMatrix.m01, 0f - transformMatrix.m02, transformMatrix.m10, transformMatrix.m11, 0f - transformMatrix.m12, 0f - transformMatrix.m20, 0f - transformMatrix.m21, transformMatrix.m22, fileName);
		}
		else
		{
			stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "10 {0} {1} {2} {3:f6} {4:f6} {5:f6} {6:f6} {7:f6} {8:f6} {9:f6} {10:f6} {11:f6} {12:f6} {13:f6} {14:f6} {15}", colorText, IsHided, 0, roundFloat(transformMatrix.m03), roundFloat(transformMatrix.m13), roundFloat(0f - transformMatrix.m23), transformMatrix.m00, transformMatrix.m01, 0f - transformMatrix.m02, transformMatrix.m10, transformMatrix.m11, 0f - transformMatrix.m12, 0f - transformMatrix.m20, 0f - transformMatrix.m21, transformMatrix.m22, fileName);
		}
	}

	public string generateKey()
	{
		if (Model == null)
		{
			return string.Empty;
		}
		// Modified flexible or assembly bricks are keyed by their original file name, so variants
		// of one brick share a key; otherwise e.g. "part.dat" in colour 4 gives "part.dat_4".
		if (Model.IsModifiedFlexibleOrAssemblyBrick)
		{
			return model.OriginalFilename + "_" + colorCode;
		}
		return partName + "_" + colorCode;
	}
}
