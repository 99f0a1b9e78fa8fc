/*
 * Preferences dialog loaded from a resource and parented under the overlay panel, with a draggable
 * title bar. Okay invokes the static onOkay callback and then destroys the window. Close destroys
 * the window at once when IsChanged is false; otherwise it asks whether to save and calls onOkay
 * or onCancel before destroying. Current points at the live instance from Start until OnDestroy.
 */
using UnityEngine;

public class PreferencesWindow : MonoBehaviour {
	public static VoidDelegate onOkay;
	public static VoidDelegate onCancel;
	public bool IsChanged { get; set; }

	// singleton
	public static PreferencesWindow Current = null;

	public delegate void VoidDelegate();

	///
	///  Instance
	///
	public static PreferencesWindow Instantiate() {
		GameObject _dialog = (GameObject)GameObject.Instantiate(Resources.Load("PreferencesWindow"));
		_dialog.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
		_dialog.transform.localScale = Vector3.one;
		_dialog.transform.localPosition = Vector3.zero;
		// Dragging by the title is kept inside the first UIRoot's panel, using the whole dialog
		// widget as the bounds.
		UIDragObject _dragObj = _dialog.transform.Find("Title").GetComponent<UIDragObject>();
		_dragObj.restrictWithinPanel = true;
		_dragObj.contentRect = _dialog.GetComponent<UIWidget>();
		_dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

		return _dialog.GetComponent<PreferencesWindow>();
	}

	public void OnHandleOkay() {
		if (onOkay != null) onOkay();
		
		GameObject.Destroy(gameObject);
	}

	public void OnHandleClose() {
		if (!IsChanged) {
			GameObject.Destroy(gameObject);
			return;
		}
		
		SaveNoCancelMessageDialog dialog = SaveNoCancelMessageDialog.Instantiate();
		dialog.Text = "Do you want to save any changes?";
		// The window stays open until the user answers, and both answers close it.
		dialog.onSubmit += (bool isSave) => {
			if (isSave) {
				if (onOkay != null) onOkay();
			} else {
				if (onCancel != null) onCancel();
			}
			
			GameObject.Destroy(gameObject);
		};
	}

	private void initEventListener() {
		EventDelegate.Add(transform.Find("Title").Find("CloseButton").GetComponent<UIButton>().onClick, OnHandleClose);
		EventDelegate.Add(transform.Find("Contents").Find("Okay").GetComponent<UIButton>().onClick, OnHandleOkay);
	}

	void Start() {
		initEventListener();

		Current = this;
	}

	void OnDestroy() {
		IsChanged = false;
		Current = null;
	}
}
