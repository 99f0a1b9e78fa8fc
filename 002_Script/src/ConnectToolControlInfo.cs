/*
 * Draws on-screen markers for the connection points of the brick under the pointer while the
 * connect tool is active, and records the marker nearest the pointer as the snap tool's source or
 * target. Start fills two 2x2 textures with the normal and highlighted app colours and uses them
 * as the box styles. Each OnGUI pass reads the snap tool's second-click flag: before the first
 * click it lists points on the selected brick, after it only points on an unselected brick that
 * can connect to the stored source. Every candidate is projected to screen and drawn as a box, and
 * the closest box is written back as From or To connectivity and offset, then redrawn highlighted.
 */
using UnityEngine;
using System.Collections.Generic;
using Studio.Connectivity;

public class ConnectToolControlInfo : MonoBehaviour 
{	
	/// <summary>
	/// Box style for ordinary markers; its background texture is assigned in Start.
	/// </summary>
	GUIStyle guiStyle = new GUIStyle();
	GUIStyle guiStyle_highlight = new GUIStyle();
	
	/// <summary>
	/// Marker side in pixels; boxHalfSize must stay half of it so that a box, shifted 5 left and 5
	/// up, is centred on its projected point.
	/// </summary>
	int boxSize = 10;
	int boxHalfSize = 5;
	
	void Start()
	{
		// A 2x2 texture filled with one colour stretches into a flat box background.
		Texture2D texture = new Texture2D(2, 2);
		Texture2D texture_h = new Texture2D(2, 2);
		
		var cc = Studio.Application.Services.IColorLibrary.Instance.GetAppColor(Studio.DataModel.Info.AppColor.Normal);
		var cc_h = Studio.Application.Services.IColorLibrary.Instance.GetAppColor(Studio.DataModel.Info.AppColor.Normal_on);
		
		for (int y = 0; y < texture.height; ++y) 
		{
			for (int x = 0; x < texture.width; ++x) 
			{
				texture.SetPixel(x, y, cc);
				texture_h.SetPixel(x, y, cc_h);
			}
		}
		// Apply uploads the SetPixel changes; without it the textures keep their initial pixels.
		texture.Apply();
		texture_h.Apply();
		
		guiStyle.normal.background = texture;
		guiStyle_highlight.normal.background = texture_h;
	}
	
	// 0,0 (x,y) is top-left in GUI coordinates, but bottom-left in screen coordinates.
	void OnGUI()
	{
		// The pointer position used for nearest-marker tests is the last raycast hit on the brick
		// control projected to screen, not the raw cursor.
		var rawCamera = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
		var mouseInViewport = (Vector2)rawCamera.WorldToScreenPoint( ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos );
		
		// re orient y
		mouseInViewport = new Vector2(mouseInViewport.x , Screen.height - mouseInViewport.y);
		
		// While a submodel or assembly is being edited, connection positions are mapped through
		// combinedMatrix before projection.
		var isEditingSubmodelOrAssembly = SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly;
		var combinedMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
		
		// In any other tool mode nothing is drawn and the snap tool is left untouched.
		if(Preferences.Instance.BLStudioConfig.ToolMode == ToolModeT.ConnectTool)
		{
			// pointing stud
			Vector2 pointingConn = Vector2.zero;
			// float.MaxValue means no visible marker yet; a smaller value after the loops means
			// pointingConn holds the nearest box.
			float minimalToDistance = float.MaxValue;
			
			// First click picks the source point on a selected brick; second click picks the
			// target on another brick.
			if(!ToolBar_SnapTool.Current.IsSecondClick)
			{
				// select first point
                var part = SelectionManager.Instance.PointingBrickInfo.PointingBrick;
                if(part != null && part.IsSelected)
				{
					List<IConnectivity> pairConn = new List<IConnectivity>();
					
					foreach (Connectivity sc in part.ConnectivityList) 
					{	
						// Only connections belonging to the pointed sub-part are taken, unless the
						// model is a modified flexible or assembly brick, which takes all of them.
						if(sc.OriginalParentPart == SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel ||
						   part.Model.IsModifiedFlexibleOrAssemblyBrick)
						{
							// skip hole
							if(sc.Length != 0)
								pairConn.Add(sc);
						}
					}
					foreach (MatrixItem sc in part.StudMatrixItemList) 
					{
						if(sc.OriginalParentPart == SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel||
						   part.Model.IsModifiedFlexibleOrAssemblyBrick)
						{
							// Only stud cells whose row and column are both odd are taken; (1,1)
							// and (1,3) qualify, (0,1) and (2,2) do not.
							if((sc.ColumnIndex % 2 == 1) && (sc.RowIndex % 2 == 1))
								pairConn.Add(sc);
						}
					}
					foreach (MatrixItem sc in part.HoleMatrixItemList) 
					{
						if(sc.OriginalParentPart == SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel||
						   part.Model.IsModifiedFlexibleOrAssemblyBrick)
						{
							pairConn.Add(sc);
						}
					}
					
					foreach (var sc in pairConn) 
					{
						// Refreshes Position, DirectionVector and Length before they are read
						// below.
						sc.updateConnectivityOrientationInfo();
						
						// A connection with length is drawn as a row of boxes along its axis; one
						// without length gets a single box at its position.
						if(sc.Length != 0)
						{
							Vector3 worldToScreenFrom;
							Vector3 worldToScreenTo;
							
							if(!isEditingSubmodelOrAssembly)
							{
								// from
								worldToScreenFrom = rawCamera.WorldToScreenPoint(sc.Position);
								
								// to
								worldToScreenTo = rawCamera.WorldToScreenPoint(sc.Position + (sc.DirectionVector * sc.Length * -1f));
							}
							else
							{
								// from
								worldToScreenFrom = rawCamera.WorldToScreenPoint(
									combinedMatrix.MultiplyPoint3x4(sc.Position)
								);
								
								// to
								worldToScreenTo = rawCamera.WorldToScreenPoint(
									combinedMatrix.MultiplyPoint3x4(sc.Position + (sc.DirectionVector * sc.Length * -1f))
								);
							}
							
							// The segment runs from Position back along DirectionVector for Length
							// world units.
							var fromToTo = worldToScreenTo - worldToScreenFrom;
							
							// paint box for every GridType
							var num = Vector2.Distance(worldToScreenFrom, worldToScreenTo);
							
							// Steps along the projected segment in screen pixels by the medium
							// grid unit; with a 45-pixel segment and a step of 20, boxes land at
							// 0, 20 and 40.
							for(var i = 0;i <= num; i += GridExtensions.UnitValueXZ(Studio.Connectivity.GridType.Medium))
							{
								// Interpolates at fraction i/num of the screen segment, keeping
								// the depth component for the conversion back to world space.
								var posForGUI = (Vector2)(worldToScreenFrom + ((i * fromToTo) / num));
								
								// pixelRect uses screen coordinates with a bottom-left origin, so
								// the test must come before the flip to GUI coordinates.
								if(rawCamera.pixelRect.Contains(posForGUI))
								{
									posForGUI = new Vector2(posForGUI.x - boxHalfSize, Screen.height - posForGUI.y - boxHalfSize);
									
									GUI.Box(new Rect(posForGUI, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle);
									
									// Distance is measured to the box's top-left corner, with both
									// points in GUI coordinates.
									if( (mouseInViewport - posForGUI).magnitude < minimalToDistance)
									{
										pointingConn = posForGUI;
										minimalToDistance = (mouseInViewport - posForGUI).magnitude;
										
										ToolBar_SnapTool.Current.FromConnectivity = sc;
										// FromOffset is the world vector from the connection's
										// Position to the sampled point; ScreenToWorldPoint reuses
										// the projected depth to land back on the segment.
										ToolBar_SnapTool.Current.FromOffset = rawCamera.ScreenToWorldPoint(
											worldToScreenFrom + ((i * fromToTo) / num)
										) - sc.Position;
									}
								}
							}
						}
						else
						{
							// Declared as Vector2, so the projection's depth is dropped; only the
							// segment case needs it.
							Vector2 worldToScreenFrom;
							
							if(!isEditingSubmodelOrAssembly)
							{
								// from
								worldToScreenFrom = rawCamera.WorldToScreenPoint(sc.Position);
							}
							else
							{
								// from
								worldToScreenFrom = rawCamera.WorldToScreenPoint(
									combinedMatrix.MultiplyPoint3x4(sc.Position)
								);
							}
							
							if(rawCamera.pixelRect.Contains(worldToScreenFrom))
							{
								worldToScreenFrom = new Vector2(worldToScreenFrom.x - boxHalfSize, Screen.height - worldToScreenFrom.y - boxHalfSize);
								
								GUI.Box(new Rect(worldToScreenFrom, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle);
								
								if( (mouseInViewport - worldToScreenFrom).magnitude < minimalToDistance)
								{
									pointingConn = worldToScreenFrom;
									minimalToDistance = (mouseInViewport - worldToScreenFrom).magnitude;
									
									ToolBar_SnapTool.Current.FromConnectivity = sc;
									// A single-point connection snaps at its own position, so no
									// offset.
									ToolBar_SnapTool.Current.FromOffset = Vector3.zero;
								}
							}
						}
					}
					
					// Redraws the nearest marker on top in the highlight style.
					if(minimalToDistance != float.MaxValue)
					{
						GUI.Box(new Rect(pointingConn, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle_highlight);
					}
				}
			}
			else
			{
				// select second point
				// first
				var highlightboxGUI = (Vector2)rawCamera.WorldToScreenPoint(
					ToolBar_SnapTool.Current.FromConnectivity.Position + ToolBar_SnapTool.Current.FromOffset
				);;
				
				// Second click: the stored source point is redrawn highlighted so it stays visible
				// while a target is picked.
				highlightboxGUI = new Vector2(highlightboxGUI.x - boxHalfSize, Screen.height - highlightboxGUI.y - boxHalfSize);
				
				GUI.Box(new Rect(highlightboxGUI, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle_highlight);
				
				
                var part = SelectionManager.Instance.PointingBrickInfo.PointingBrick;
                // Targets must lie on a brick that is not selected.
                if (part != null && part.IsSelected == false)
				{
					List<IConnectivity> pairConn = new List<IConnectivity>();
					
					foreach (Connectivity sc in part.ConnectivityList) 
					{	
						if(sc.OriginalParentPart == SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel ||
						   part.Model.IsModifiedFlexibleOrAssemblyBrick)
						{
							// Only connections that isConnectable accepts for the stored source
							// are listed; this pass has no hole skip and no odd-index stud filter.
							if(sc.isConnectable(ToolBar_SnapTool.Current.FromConnectivity))
								pairConn.Add(sc);
						}
					}
					
					foreach (MatrixItem sc in part.StudMatrixItemList) 
					{
						if(sc.OriginalParentPart == SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel ||
						   part.Model.IsModifiedFlexibleOrAssemblyBrick)
						{
							if(sc.isConnectable(ToolBar_SnapTool.Current.FromConnectivity))
								pairConn.Add(sc);
						}
					}
					foreach (MatrixItem sc in part.HoleMatrixItemList) 
					{
						if(sc.OriginalParentPart == SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel ||
						   part.Model.IsModifiedFlexibleOrAssemblyBrick)
						{
							if(sc.isConnectable(ToolBar_SnapTool.Current.FromConnectivity))
								pairConn.Add(sc);
						}
					}
					
					foreach (var sc in pairConn) 
					{
						// Same drawing and nearest search as the first pass, but results go to the
						// To fields.
						sc.updateConnectivityOrientationInfo();
						
						if(sc.Length != 0)
						{
							Vector3 worldToScreenFrom;
							Vector3 worldToScreenTo;
							
							if(!isEditingSubmodelOrAssembly)
							{
								// from
								worldToScreenFrom = rawCamera.WorldToScreenPoint(sc.Position);
								
								// to
								worldToScreenTo = rawCamera.WorldToScreenPoint(sc.Position + (sc.DirectionVector * sc.Length * -1f));
							}
							else
							{
								// from
								worldToScreenFrom = rawCamera.WorldToScreenPoint(
									combinedMatrix.MultiplyPoint3x4(sc.Position)
								);
								
								// to
								worldToScreenTo = rawCamera.WorldToScreenPoint(
									combinedMatrix.MultiplyPoint3x4(sc.Position + (sc.DirectionVector * sc.Length * -1f))
								);
							}
							
							var fromToTo = worldToScreenTo - worldToScreenFrom;
							
							// paint box for every GridType
							var num = Vector2.Distance(worldToScreenFrom, worldToScreenTo);
							// Same pixel stepping as for the source segments.
							for(var i = 0;i <= num; i += GridExtensions.UnitValueXZ(Studio.Connectivity.GridType.Medium))
							{
								var posForGUI = (Vector2)(worldToScreenFrom + ((i * fromToTo) / num));
								
								if(rawCamera.pixelRect.Contains(posForGUI))
								{
									posForGUI = new Vector2(posForGUI.x - boxHalfSize, Screen.height - posForGUI.y - boxHalfSize);
									
									GUI.Box(new Rect(posForGUI, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle);
									
									if( (mouseInViewport - posForGUI).magnitude < minimalToDistance)
									{
										pointingConn = posForGUI;
										minimalToDistance = (mouseInViewport - posForGUI).magnitude;
										
										// ToOffset is measured from the target connection's
										// Position, like FromOffset.
										ToolBar_SnapTool.Current.ToConnectivity = sc;
										ToolBar_SnapTool.Current.ToOffset = rawCamera.ScreenToWorldPoint(
											worldToScreenFrom + ((i * fromToTo) / num)
										) - sc.Position;
									}
								}
							}
						}
						else
						{
							Vector2 worldToScreenFrom;
							
							if(!isEditingSubmodelOrAssembly)
							{
								// from
								worldToScreenFrom = rawCamera.WorldToScreenPoint(sc.Position);
							}
							else
							{
								// from
								worldToScreenFrom = rawCamera.WorldToScreenPoint(
									combinedMatrix.MultiplyPoint3x4(sc.Position)
								);
							}
							
							if(rawCamera.pixelRect.Contains(worldToScreenFrom))
							{
								worldToScreenFrom = new Vector2(worldToScreenFrom.x - boxHalfSize, Screen.height - worldToScreenFrom.y - boxHalfSize);
								
								GUI.Box(new Rect(worldToScreenFrom, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle);
								
								if( (mouseInViewport - worldToScreenFrom).magnitude < minimalToDistance)
								{
									pointingConn = worldToScreenFrom;
									minimalToDistance = (mouseInViewport - worldToScreenFrom).magnitude;
									
									ToolBar_SnapTool.Current.ToConnectivity = sc;
									// A single-point target snaps at its own position.
									ToolBar_SnapTool.Current.ToOffset = Vector3.zero;
								}
							}
						}
					}
					
					// Highlights the nearest target candidate, if any was visible.
					if(minimalToDistance != float.MaxValue)
					{
						GUI.Box(new Rect(pointingConn, new Vector2(boxSize, boxSize)), GUIContent.none, guiStyle_highlight);
					}
				}
			}
		}
	}
}
