/*
 * Drop-down listing the camera presets from RenderManager, built in Start and moved under the
 * overlay depth panel when that panel exists. Each entry shows a preset name. An entry is checked
 * when it matches the saved preset name, or the default name when none is saved. Entries other
 * than the current and the default presets get a trash button. That button asks for confirmation,
 * then removes the preset and saves the presets.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class RenderImage_CameraConfig_PopUp : MonoBehaviour {
	private SBPopUpList popUpList;
	private UIFlow flowLayout;
	private Transform trsBackGnd;
	private Transform trsBorder;
	private UIPanel uiPanel;
	private string m_currentValue;
	public GameObject m_menuItemPrefab;
	void Start () {
		init();
		
		var missionPanel = GameObject.Find("PanelForOverlayDepth1");
		if (missionPanel != null) {
			transform.SetParent(missionPanel.transform);
		}
	}
	private void getComponents() {
		popUpList = GetComponent<SBPopUpList>();

		Transform trsScrollView = transform.Find("Scroll View");
		flowLayout = trsScrollView.Find("FlowLayout").GetComponent<UIFlow>();
		trsBackGnd = transform.Find("background");
		trsBorder = transform.Find("border");

		// A null saved name is treated as the default preset, so the default entry gets the check.
		m_currentValue = RenderPref.Instance.Eyesight_Camera_PresetName;
		
		if (m_currentValue == null) {
			m_currentValue = RenderPref.Eyesight_DefaultPresetName;
		}
	}
	
	public void init() {
		
		getComponents ();
		
		// The background, the border and every item share the popup list's width.
		trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
		trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
		
		createMenuItems(popUpList.mWidth);

	}
	
	private void createMenuItems(int width) {
		GameObject menuItemInstance = null;
		var rendererConfigDic = RenderManager.Instance.m_RendererConfigDic_Camera;
        foreach (KeyValuePair<string,RenderCameraConfig> kvp in rendererConfigDic)
        {
			menuItemInstance = GameObject.Instantiate(m_menuItemPrefab) as GameObject;
			Ins_MenuItem_Style menuItem = menuItemInstance.GetComponent<Ins_MenuItem_Style>();
			string itemKey = kvp.Key;
			UILabel label = menuItemInstance.transform.Find("name").GetComponent<UILabel>();
			label.text = itemKey;
			menuItem.OriginalText = itemKey;
			menuItem.mValue = itemKey;
			menuItemInstance.name = itemKey;
			bool isSelected = itemKey.Equals(m_currentValue);
			if(isSelected){
				menuItem.showCheck(true);
			}else{
				menuItem.showCheck(false);
			}
			
			menuItemInstance.GetComponent<UIWidget>().width = width;
			menuItem.UpdateDepth(250);

			// The selected and default presets get no trash button and cannot be deleted from
			// here.
			if (isSelected || itemKey.Equals(RenderPref.Eyesight_DefaultPresetName)) {
				menuItem.IsShowSubMenu = false;
			} else {
				menuItem.IsShowSubMenu = true;
				// 订阅删除的listener
				EventDelegate.Add(menuItem.m_Button_Trash.onClick, delegate() {
					YesNoWindow window = YesNoWindow.Instantiate(string.Empty,string.Empty,string.Empty,string.Empty,false,1,0);
					window.YesText = "Delete";
					window.NoText = "Cancel";
					window.Title = "Delete Style";
					window.Text = "Are you sure you want to delete \"" + menuItem.OriginalText + "\"";
					window.onSubmit = delegate(bool ret) {
						if (ret) {
							RenderManager.Instance.m_RendererConfigDic_Camera.Remove(menuItem.mValue);
							RenderManager.Instance.SavePresets();
						}
					};

					// The popup is destroyed as soon as the confirm window opens; the deletion
					// itself runs later in the window's callback.
					GameObject.Destroy(gameObject);
				});
			}
			// Items are added in the dictionary's enumeration order, and the flow layout is
			// repositioned after each one.
			popUpList.addMenuItem(menuItemInstance);
			flowLayout.Reposition();
        }
		// The popup list is initialized only after all items are added.
		popUpList.init ();
	}
	
	void OnDestroy() {
	}
}
