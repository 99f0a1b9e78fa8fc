/*
 * Floating, resizable panel that shows thumbnails of the recent bucket items in a grid. Instance
 * creates it once, positioning and sizing it from RecentWidgetConfig, and OnDestroy writes the
 * position and size back. Update checks dirty flags in a fixed order. A panel size change rebuilds
 * the grid cells and their Texture2Ds. A cell-count change or a recent-list change then reassigns
 * items to cells. Rendering repeats each frame until every assigned model is optimized. Handlers
 * for preference and recent-library events only set these flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RecentWidget : MonoBehaviour {
	public static RecentWidget Current = null;
	/// <summary>
	/// Returns the open widget if there is one; otherwise creates it. Example: on a Windows player
	/// with IsNeedToAdjustPos set, config height 300 and screen height 1080, y = 540 - 190 - 150 =
	/// 200, which puts the top edge 190 pixels below the screen top.
	/// </summary>
	public static RecentWidget Instance() {
		if (Current != null) {
			return Current;
		}
		
		GameObject obj = GameObject.Instantiate(Resources.Load("Widgets/RecentWidget")) as GameObject;
		obj.transform.SetParent(UIRoot.list[0].transform);
		obj.transform.localScale = Vector3.one;
		
		Current = obj.GetComponent<RecentWidget>();
		
		RecentWidgetConfig config = Preferences.Instance.RecentWidgetConfig;
		if (config.IsNeedToAdjustPos) {
			if (Application.platform == RuntimePlatform.WindowsPlayer) {
				obj.transform.localPosition = new Vector3(-Screen.width / 2 + config.Width / 2, Screen.height / 2 - 190 - config.Height / 2, 0);
			} else {
				obj.transform.localPosition = new Vector3(-Screen.width / 2 + config.Width / 2, Screen.height / 2 - 160 - config.Height / 2, 0);
			}
		} else {
			obj.transform.localPosition = new Vector3(config.PosX, config.PosY, 0);
		}
		UIWidget widgetComp = obj.GetComponent<UIWidget>();
		// Size is clamped to at least 100 by 140. IsHide and IsNeedToAdjustPos are then cleared,
		// so the next open uses the saved position.
		widgetComp.width = Mathf.Max(config.Width, 100);
		widgetComp.height = Mathf.Max(config.Height, 140);
		Current.m_WidgetWidth = widgetComp.width;
		Current.m_WidgetHeight = widgetComp.height;
		config.IsHide = false;
		config.IsNeedToAdjustPos = false;
		
		return Current;
	}

	// GameObject
	public UIPanel m_ContainerPanel;
	public UIEventListener m_CloseListener;
	public UIGrid m_Grid;
	public UIDragResize m_resizeCorner; 	// diagonal-resizer
	public UIDragResize m_resizeVertical; 	// vertical-resizer
	public UIDragResize m_resizeHorizontal; 	// horizontal-resizer
	/// <summary>
	/// Size applied at creation; stays -1 until Instance sets it.
	/// </summary>
	public int m_WidgetWidth = -1;
	public int m_WidgetHeight = -1;
	
	/// <summary>
	/// One Texture2D per grid cell, at the same index as the grid child; it is the render target
	/// for that cell's thumbnail.
	/// </summary>
	private List<Texture2D> texture2dList = null;
	private int m_NumOfItem = 0;
	private int m_NumPerRow = 0;
	private int m_NumPerColumn = 0;
	/// <summary>
	/// Cell edge in pixels, used for the grid layout, the render textures and OnDragEnd's size
	/// snapping.
	/// </summary>
	private int m_ItemWidth = 80;
	private bool m_IsNeedReConfigTexture = true;
	private bool m_isNeedUpdateList = true;
	private bool m_isNeedRenderList = true;
	/// <summary>
	/// Makes RenderList redraw every assigned cell, not just the cells flagged IsNeedReDraw.
	/// </summary>
	private bool m_isNeedReRenderList = false;
	private int m_PrevPanelWidth = 0;
	private int m_PrevPanelHeight = 0;
	
	// 根据当前panel的大小，设定最多可以显示的item的个数，创建texture2d
	private void ReConfigTexture() {
		// Example: a 410 by 250 panel with 80-pixel cells gives 5 per row and 3 per column, 15
		// cells in all; each direction gets at least 1.
		m_NumPerRow = Mathf.Max(Mathf.FloorToInt(m_ContainerPanel.width / m_ItemWidth), 1);
		m_Grid.maxPerLine = m_NumPerRow;
		m_NumPerColumn = Mathf.Max(Mathf.FloorToInt(m_ContainerPanel.height / m_ItemWidth), 1);

		int numOfItem = m_NumPerRow * m_NumPerColumn;
		// When the count is unchanged, the grid is only relaid out and the cell contents stay as
		// they are.
		if (m_NumOfItem == numOfItem) {
			m_Grid.Reposition();
			return;
		} else {
			m_isNeedUpdateList = true;
		}
		
		if (m_NumOfItem > numOfItem) {
			// Shrinking removes the surplus from the end; index numOfItem is removed on each pass
			// because the list shifts down. DestroyImmediate lets GetChild see the next surplus
			// child on the following pass.
			for (int i = numOfItem; i < m_NumOfItem; i ++ ) {
				GameObject.Destroy(texture2dList[numOfItem]);
				texture2dList.RemoveAt(numOfItem);
				GameObject.DestroyImmediate(m_Grid.GetChild(numOfItem).gameObject);
			}
		} else {
			// Growing instantiates one cell prefab and one Texture2D for each new slot, and names
			// the cell by its index.
			for (int i = m_NumOfItem; i < numOfItem; i ++ ) {
				GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Texture_Recent"));
				obj.transform.SetParent(m_Grid.transform);
				obj.name = "" + i;
				UITexture texture = obj.GetComponent<UITexture>();
				texture.mainTexture = null;
				obj.transform.localScale = Vector3.one;
				obj.transform.position = Vector3.zero;		// 目的是激活udui文件中的anchor.updateanchor方法
				
				texture.depth = 1;
				UIWidget label2dWidget = texture.GetComponent<UIWidget>();
				label2dWidget.width = m_ItemWidth;
				label2dWidget.height = m_ItemWidth;
				label2dWidget.BroadcastMessage("UpdateAnchors");
				
				texture2dList.Add(new Texture2D(m_ItemWidth, m_ItemWidth));
			}
		}

		m_Grid.Reposition();
		m_NumOfItem = numOfItem;
	}
	
	// 更新m_Grid中缩略图
	private void UpdateList() {
		List<BucketItem> bucketItemList = BucketLibrary.Instance.Recent.AllBucketItemList;
		List<Transform> childList = m_Grid.GetChildList();
		// render all cells
		for (int i = 0; i < bucketItemList.Count && i < m_NumOfItem; i ++ ) {
			BrickTexture_Recent comp = childList[i].GetComponent<BrickTexture_Recent>();
			comp.BucketItem = bucketItemList[i];
		}
	}
	
	// 刷新，使用Texture2d的Api才能使得之前的Texture被释放掉
	private bool RenderList() {
		GameObject obj = null;
		UITexture texture;
		BucketItem bucketItem;
		BrickTexture_Recent brickTexture;
		DragDropBrick dd;
		Texture2D tex;
		List<Transform> childList = m_Grid.GetChildList();
		bool isAllRendered = true;
		for (int i = 0; i < m_NumOfItem; i ++ ) {
			obj = childList[i].gameObject;
			brickTexture = obj.GetComponent<BrickTexture_Recent>();
			texture = obj.GetComponent<UITexture>();
			bucketItem = brickTexture.BucketItem;

			dd = obj.GetComponent<DragDropBrick>();
			tex = texture2dList[i];

			if (bucketItem == null) {
				texture.mainTexture = null;
				dd.BucketItem = null;
			} else {
				// Cells not flagged for redraw are skipped unless a full re-render was requested.
				if (!brickTexture.IsNeedReDraw && !m_isNeedReRenderList) continue;
				dd.BucketItem = null;
				// A model that is not yet optimized is left as it is and reported back, so Update
				// calls RenderList again next frame.
				if (!ModelLibrary.Instance.IsModelOptimized(bucketItem.ModelFileName)) {
					isAllRendered = false;
					continue;
				}
					
				if (dd.BucketItem == null) {
					LDrawPart baseData = new LDrawPart(); 
					baseData.PartName = bucketItem.ModelFileName; 
                    // Color code 16 is drawn in the current building palette color.
                    if (bucketItem.ColorCode == 16) {
						baseData.ColorCode = BLStudio.Instance.BuildingPaletteColor.Value.LDrawColorCode;
					} else {
						baseData.ColorCode = bucketItem.ColorCode;
					}

					baseData.Model = ModelLibrary.Instance.GetModelForFileName(bucketItem.ModelFileName, false);
					RenderTextureWorld.current.RenderGameWorldToRenderTexture(
						baseData, null, tex, true, null, false, 1.2f);
				}
				
				texture.mainTexture = tex;
				obj.name = bucketItem.ModelFileName;
				dd.BucketItem = bucketItem;
				// Reassigning the item re-syncs the pin button; the redraw flag this sets is
				// cleared on the next line.
				brickTexture.BucketItem = bucketItem;
				brickTexture.IsNeedReDraw = false;
			}
		}
		
		// Cleared even when some models were not ready; later passes retry only the cells whose
		// IsNeedReDraw is still set.
		m_isNeedReRenderList = false;
		return isAllRendered;
	}
	
	void Update() {
		// The panel size is polled every frame, and any change triggers a grid rebuild.
		if (m_PrevPanelWidth != (int)m_ContainerPanel.width || m_PrevPanelHeight != (int)m_ContainerPanel.height) {
			m_PrevPanelWidth = (int)m_ContainerPanel.width;
			m_PrevPanelHeight = (int)m_ContainerPanel.height;
			m_IsNeedReConfigTexture = true;
		}
		
		if (m_IsNeedReConfigTexture) {
			m_IsNeedReConfigTexture = false;
			UIDragResize[] dragResizers = GetComponentsInChildren<UIDragResize>();
			// reset the maximum value for draging 
			foreach (UIDragResize dragResize in dragResizers) {
				// These limits stop a resize from extending past the bottom and right screen
				// edges. They are measured from the widget's current center and half size.
				dragResize.maxHeight = (int)(Screen.height / 2 + transform.localPosition.y + GetComponent<UIWidget>().height / 2);
				dragResize.maxWidth = (int)(Screen.width / 2 - transform.localPosition.x + GetComponent<UIWidget>().width / 2);
			}
			
			ReConfigTexture();
		} 
		
		if (m_isNeedUpdateList) {
			m_isNeedUpdateList = false;
			UpdateList();
			m_isNeedRenderList = true;
		}
		
		// render if needed
		if (m_isNeedRenderList && RenderList()) {
			m_isNeedRenderList = false;
		}
	}
	
	public void Close() {
		Preferences.Instance.RecentWidgetConfig.IsHide = true;
		GameObject.Destroy(gameObject);
	}

	/// 
	///   EventHandler
	/// 
	private void HandleRecentPaletteChanged() {
		m_isNeedUpdateList = true;
	}
	
	/// <summary>
	/// Shared by outline-edge and rendering-quality changes; the values are ignored and every
	/// thumbnail is redrawn.
	/// </summary>
	private void HandleOutlineEdgeChanged<T>(T oldValue, T newValue) {
		m_isNeedReRenderList = true;
		m_isNeedRenderList = true;
	}
	
	/// <summary>
	/// Shrinks the widget to fit the screen, then shifts it back inside the screen edges. Example:
	/// with screen width 1000, a 400-wide widget at x = 400 has its right edge at 600 &gt; 500, so
	/// it moves left by 100.
	/// </summary>
	private void HandleScreenSizeChanged() {
		UIWidget widget = transform.GetComponent<UIWidget>();
		int screenWidth = Mathf.Min(Screen.width, widget.width);
		int screenHeight = Mathf.Min(Screen.height, widget.height);
		widget.width = screenWidth;
		widget.height = screenHeight;
		
		int adjustX = 0;
		int adjustY = 0;
		
		Vector3 pos = transform.localPosition;
		if (pos.x - screenWidth / 2 < -Screen.width / 2) {
			adjustX = -Screen.width / 2 - (int)(pos.x - screenWidth / 2);
		} else if (pos.x + screenWidth / 2 > Screen.width / 2) {
			adjustX = Screen.width / 2 - (int)(pos.x + screenWidth / 2);
		}
		
		if (pos.y - screenHeight / 2 < - Screen.height / 2) {
			adjustY = -Screen.height / 2 - (int)(pos.y - screenHeight / 2);
		} else if (pos.y + screenHeight / 2 > Screen.height / 2) {
			adjustY = Screen.height / 2 - (int)(pos.y + screenHeight / 2);
		}
		
		if (adjustX != 0 || adjustY != 0) {
			transform.localPosition += new Vector3(adjustX, adjustY, 0);
		}
		
		// Here the drag limits are set to the full screen size rather than derived from the
		// position.
		UIDragResize[] dragResizers = GetComponentsInChildren<UIDragResize>();
		foreach (UIDragResize dragResize in dragResizers) {
			dragResize.maxHeight = Screen.height;
			dragResize.maxWidth = Screen.width;
		}
		
		transform.Find("Panel").BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
	}

	/// 
	///    Initial
	/// 
	private void initEventHandler() {
		m_CloseListener.onClick += delegate(GameObject obj) {
			Close();
		};

		Preferences.Instance.onScreenSizeChanged += HandleScreenSizeChanged;
		Preferences.Instance.Appearance.OutlineEdge.ValueChanged += HandleOutlineEdgeChanged;	// 注意：这里只用了HandleOutlineEdgeChanged，表示redraw所有render
		Preferences.Instance.Appearance.RenderingQuality.ValueChanged += HandleOutlineEdgeChanged;
		BucketLibrary.Instance.Recent.onChange += HandleRecentPaletteChanged;
		m_resizeCorner.GetComponent<UIEventListener>().onDragEnd += OnDragEnd;
		m_resizeVertical.GetComponent<UIEventListener>().onDragEnd += OnDragEnd;
		m_resizeHorizontal.GetComponent<UIEventListener>().onDragEnd += OnDragEnd;
	}
	
	/// <summary>
	/// Reached by the UpdateAnchors broadcast, as sent from OnDragEnd, and schedules a grid rebuild
	/// on the next Update.
	/// </summary>
	private void UpdateAnchors() {
		m_IsNeedReConfigTexture = true;
	}
	
	/// <summary>
	/// The texture list must exist before the first Update calls ReConfigTexture; Start runs this
	/// before any Update.
	/// </summary>
	private void init() {
		texture2dList = new List<Texture2D>();
		HandleScreenSizeChanged();
	}
	
	/// <summary>
	/// Saves position and size so Instance can restore them, and unsubscribes from the preference
	/// and library events.
	/// </summary>
	private void OnDestroy() {
		RecentWidgetConfig config = Preferences.Instance.RecentWidgetConfig;
		config.PosX = (int)transform.localPosition.x;
		config.PosY = (int)transform.localPosition.y;
		config.Width = transform.GetComponent<UIWidget>().width;
		config.Height = transform.GetComponent<UIWidget>().height;
		Preferences.Instance.RecentWidgetConfig = config;
		BucketLibrary.Instance.Recent.onChange -= HandleRecentPaletteChanged;
		Preferences.Instance.onScreenSizeChanged -= HandleScreenSizeChanged;
		Preferences.Instance.Appearance.OutlineEdge.ValueChanged -= HandleOutlineEdgeChanged;
		Preferences.Instance.Appearance.RenderingQuality.ValueChanged -= HandleOutlineEdgeChanged;
		Current = null;
	}
	
	void Start () {
		initEventHandler();
		init();
	}
	
	/// <summary>
	/// Snaps the size to whole cells after a resize drag. Example: 5 per row and 3 per column give
	/// 20 + 400 + 2 = 422 wide and 60 + 240 + 2 = 302 high.
	/// </summary>
	private void OnDragEnd(GameObject go) {
		UIWidget widget = GetComponent<UIWidget>();
		int margin = 2;
		int oldWidth = widget.width;
		int oldHeight = widget.height;
		int width = 20 + m_ItemWidth * m_NumPerRow + margin;
		int height = 20 + 40 + m_ItemWidth * m_NumPerColumn + margin;
		widget.width = width;
		widget.height = height;
		
		Transform trans = widget.transform;
		trans.localPosition += new Vector3((width - oldWidth) * widget.pivotOffset.x, -(height - oldHeight) * widget.pivotOffset.y, 0);
		
		widget.BroadcastMessage("UpdateAnchors");
	}
}
