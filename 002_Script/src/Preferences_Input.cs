/*
 * Edits keyboard shortcuts on a working copy of the shortcut manager's bindings. initializeData
 * copies the key-to-command map and builds a reverse map, and generateContents builds one
 * collapsible section per family with a row per command. The public CheckIsValid, UpdateShortcut
 * and RemoveShortcut methods, reachable through the static Current, edit the copy. Each edit
 * updates both maps, the row text and the set of changed commands. When the window reports OK,
 * HandleApplyChanges passes the whole key map to the manager if anything changed, and a warning
 * link scrolls to a command involved in a key conflict.
 */
using System.Collections.Generic;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;

public class Preferences_Input : MonoBehaviour {
	[SerializeField]
	private PreferencesWindow preferencesWindow;

	public UIEventListener m_clickableAreaEventListenerOnWarningMsg;
	public UISprite m_clickableAreaSpriteOnWarningMsg;
	public UnityEngine.Transform m_flowlayoutTr;

	private Dictionary<KeyboardShortcutItemT, KeyboardShortcutItem> m_shortcutItemTypeToItem =
		new Dictionary<KeyboardShortcutItemT, KeyboardShortcutItem>();

	/// <summary>
	/// Working copy of key string to command; HandleApplyChanges hands this map to the manager.
	/// </summary>
	private Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic;

	/// <summary>
	/// Reverse of the key map, command to key string, with an empty string for a command that lost
	/// its key.
	/// </summary>
	private Dictionary<KeyboardShortcutItemT, string> m_shortcutItemToKeyStringDic =
		new Dictionary<KeyboardShortcutItemT, string>();

	private Dictionary<string, List<KeyboardShortcutItemT>> m_cachedShortCutFamilyNametoShortcutItemListDic;

	private List<KeyboardShortCutFamilyItem>
		m_FamiltyItemList = new
			List<KeyboardShortCutFamilyItem>();

	private Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>>
		m_familyItemToShortItemListDic =
			new Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>>();

	public UILabel m_messageLabel;
	/// <summary>
	/// Commands edited since opening; HandleApplyChanges does nothing while this set is empty.
	/// </summary>
	private HashSet<KeyboardShortcutItemT> m_updatedShortcutItemTSet = new HashSet<KeyboardShortcutItemT>();
	public static Preferences_Input Current;
	public UIScrollView m_ScrollView;
	public SBButton m_setToDefaultButton;
	/// <summary>
	/// Command that most recently lost or kept its key in a conflict; the warning link scrolls to
	/// its row.
	/// </summary>
	private KeyboardShortcutItemT m_lastlyOverwritedCommand;
	public UILabel m_warningLabel;

	private void Start() {
		if (preferencesWindow == null) {
			preferencesWindow = GetComponentInParent<PreferencesWindow>();
		}
		initializeData();
		generateContents();
		initEventListener();
		Current = this;
		m_messageLabel.gameObject.SetActive(false);
	}

	public bool CheckIsValid(
		KeyboardShortcutItemT item, string newKeyString) {
		KeyboardShortcutItemT existedItem;
		// A key is free when no command owns it or when it already belongs to this same command,
		// so re-entering the current key counts as valid.
		if (m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out existedItem) && existedItem != item) {
			return false;
		}

		return true;
	}

	public bool RemoveShortcut(KeyboardShortcutItemT item, string prevKeyString) {
		if (string.IsNullOrEmpty(prevKeyString)) {
			return true;
		}

		m_messageLabel.gameObject.SetActive(false);
		m_warningLabel.gameObject.SetActive(false);
		m_keyStringToShortcutItemDic.Remove(prevKeyString);
		m_shortcutItemToKeyStringDic[item] = "";
		m_shortcutItemTypeToItem[item].UpdateKeyString("");
		m_updatedShortcutItemTSet.Add(item);
		if (this.preferencesWindow != null) {
			preferencesWindow.IsChanged = true;
		}

		return true;
	}

	public bool UpdateShortcut(KeyboardShortcutItemT item, string prevKeyString, string newKeyString) {
		// prevKeyString must not be null here, because Equals is called on it; an empty string
		// means the command had no key.
		if (prevKeyString.Equals(newKeyString)) {
			return true;
		}

		m_messageLabel.gameObject.SetActive(false);
		var originalShortcutCommand = KeyboardShortcutItemT.None;
		if (m_keyStringToShortcutItemDic.ContainsKey(newKeyString)) {
			originalShortcutCommand = m_keyStringToShortcutItemDic[newKeyString];
		}

		// A key held by a static shortcut cannot be taken: the edit is refused, the warning names
		// the owner and the link area is hidden.
		if (originalShortcutCommand.IsStaticShortcut() && originalShortcutCommand != KeyboardShortcutItemT.None) {
			m_warningLabel.gameObject.SetActive(true);
			m_warningLabel.text = "The shortcut is in use by " + originalShortcutCommand + ". Please try other key.";
			m_warningLabel.UpdateNGUIText();
			m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive(false);
			m_lastlyOverwritedCommand = originalShortcutCommand;
			return false;
		}
		else {
			// not static shortcut but overwrited
			// or 
			// no overwrite happend
			if (!string.IsNullOrEmpty(prevKeyString)) {
				// The command's old key is released so that key no longer maps to this command.
				m_keyStringToShortcutItemDic.Remove(prevKeyString);
			}

			// The previous owner loses its key. Its reverse entry is cleared here, the forward
			// entry for the key is overwritten just below, and HandleShortcutOverwrited blanks its
			// row.
			if (originalShortcutCommand != KeyboardShortcutItemT.None) {
				originalShortcutCommand = m_keyStringToShortcutItemDic[newKeyString];
				m_shortcutItemToKeyStringDic[originalShortcutCommand] = "";
				m_updatedShortcutItemTSet.Add(originalShortcutCommand);
			}

			m_keyStringToShortcutItemDic[newKeyString] = item;
			m_shortcutItemToKeyStringDic[item] = newKeyString;

			m_updatedShortcutItemTSet.Add(item);
			HandleShortcutOverwrited(item, newKeyString, originalShortcutCommand);

			if (preferencesWindow != null) {
				preferencesWindow.IsChanged = true;
			}

			return true;
		}
	}

	private void initializeData() {
		m_cachedShortCutFamilyNametoShortcutItemListDic = KeyboardShortCutManager.current
			.FamilyNameToCustomShortcutItemListDic;
		// The key map is copied entry by entry, so edits stay local until OK.
		m_keyStringToShortcutItemDic = new
			Dictionary<string, KeyboardShortcutItemT>();
		foreach (var item in KeyboardShortCutManager.current.KeyStringToShortcutItemDic
			) {
			m_keyStringToShortcutItemDic.Add(item.Key, item.Value);
		}

		m_shortcutItemToKeyStringDic = new
			Dictionary<KeyboardShortcutItemT, string>();
		// When several keys map to one command, only the first one enumerated becomes its reverse
		// entry.
		foreach (var item in m_keyStringToShortcutItemDic) {
			if (!m_shortcutItemToKeyStringDic.ContainsKey(item.Value)) {
				m_shortcutItemToKeyStringDic[item.Value] = item.Key;
			}
		}
	}

	private void generateContents() {
		NGUITools.DestroyChildren(m_flowlayoutTr);
		m_FamiltyItemList.Clear();
		m_familyItemToShortItemListDic.Clear();
		var headerItem = Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutHeaderItem") as
			GameObject);
		headerItem.transform.SetParent(m_flowlayoutTr);
		headerItem.transform.localScale = Vector3.one;

		int currentHeight = 0;
		// Each family's height starts at its header height and grows by each row's height, so a
		// row's Y_Pos is its offset inside the family. For example, with a 40-high header and
		// 30-high rows, the rows sit at 40, 70 and 100, and TotalHeight is 130.
		foreach (var item in m_cachedShortCutFamilyNametoShortcutItemListDic) {
			currentHeight = 0;
			var itemFamilyItem = KeyboardShortCutFamilyItem.Instance(item.Key);
			itemFamilyItem.transform.SetParent(m_flowlayoutTr);
			itemFamilyItem.transform.localScale = Vector3.one;
			itemFamilyItem.GetComponent<CollapsableWidget>().onFinishTween += HandleChildCollapsableWidgetTween;
			currentHeight += itemFamilyItem.GetComponent<UIWidget>().height;
			List<KeyboardShortcutItem> itemList = new List<KeyboardShortcutItem>();
			m_familyItemToShortItemListDic.Add(itemFamilyItem, itemList);
			foreach (var shortcutItemTypeT in item.Value) {
				KeyboardShortcutItem keyItem = itemFamilyItem.AddItem(shortcutItemTypeT,
					m_shortcutItemToKeyStringDic.ContainsKey(shortcutItemTypeT)
						? m_shortcutItemToKeyStringDic[shortcutItemTypeT]
						: "");
				// Add throws if a command appears in more than one family list, so each command
				// must be listed only once.
				m_shortcutItemTypeToItem.Add(shortcutItemTypeT, keyItem);
				itemList.Add(keyItem);
				keyItem.Y_Pos = currentHeight;
				currentHeight += keyItem.GetComponent<UIWidget>().height;
			}

			itemFamilyItem.GetComponent<CollapsableWidget>().updateOriginalHeight();
			itemFamilyItem.TotalHeight = currentHeight;
			m_FamiltyItemList.Add(itemFamilyItem);
		}

		HandleChildCollapsableWidgetTween(false);
		m_ScrollView.ResetPosition();
	}

	private void HandleChildCollapsableWidgetTween(bool isCollapsed) {
		m_flowlayoutTr.GetComponent<UIFlow>().Reposition();
		m_ScrollView.InvalidateBounds();
		m_ScrollView.UpdateScrollbars();
	}

	private void HandleShortcutOverwrited(KeyboardShortcutItemT command, string shortcut,
		KeyboardShortcutItemT oldCommand) {
		if (oldCommand != KeyboardShortcutItemT.None) {
			m_shortcutItemTypeToItem[oldCommand].UpdateKeyString("");
			m_warningLabel.gameObject.SetActive(true);
			m_warningLabel.text = "The shortcut was in use by " + oldCommand + " and is now assigned to " +
			                      command;
			m_warningLabel.UpdateNGUIText();
			// Sizes the clickable area to the printed width of the old command name, measured from
			// its left anchor.
			m_clickableAreaSpriteOnWarningMsg.rightAnchor.absolute =
				m_clickableAreaSpriteOnWarningMsg.leftAnchor.absolute +
				(int) NGUIText.CalculatePrintedSize(oldCommand.ToString(), false).x;
			m_lastlyOverwritedCommand = oldCommand;
			m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive(true);
		}
		else {
			m_warningLabel.gameObject.SetActive(false);
		}
	}

	private void HandleApplyChanges() {
		if (m_updatedShortcutItemTSet.Count == 0) {
			return;
		}

		KeyboardShortCutManager.current.UpdateShortcut(m_keyStringToShortcutItemDic);
	}

	private void HandleClickOverwritedCommand(GameObject obj) {
		// Builds a pixel offset from the starting 32, the height of every family before the target
		// and the row's own Y_Pos. A collapsed family counts only its header height, an expanded
		// one its TotalHeight. For example, one expanded family of 200 before a row at 60 gives
		// 292.
		var desY = 32;
		for (int i = 0; i < m_FamiltyItemList.Count; i++) {
			var familyItem = m_FamiltyItemList[i];
			var widget = familyItem.GetComponent<CollapsableWidget>();
			// If the target's family is collapsed, it is expanded and the layout refreshed before
			// scrolling, so the row is visible.
			if (m_familyItemToShortItemListDic[familyItem].Contains(m_shortcutItemTypeToItem[m_lastlyOverwritedCommand])) {
				desY += m_shortcutItemTypeToItem[m_lastlyOverwritedCommand].Y_Pos;
				if (widget.isCollapsed) {
					widget.expand();
					HandleChildCollapsableWidgetTween(false);
				}
				break;
			}

			if (widget.isCollapsed) {
				desY += familyItem.GetComponent<UIWidget>().height;
			}
			else {
				desY += familyItem.TotalHeight;
			}
		}
		// Converts the offset to the scroll bar's 0 to 1 range by dividing by the scrollable
		// distance; for example, with content 1000 high and a 400-high panel, 292 / 600 gives
		// about 0.49.
		m_ScrollView.verticalScrollBar.Set((float) desY / (m_flowlayoutTr.GetComponent<UIFlow>().height - m_ScrollView.GetComponent<UIPanel>().height), true);
	}

	private void initEventListener() {
		// Rebuilds both maps from the manager's defaults, refreshes every row and marks every
		// command as updated, so OK applies the full default set.
		EventDelegate.Add(m_setToDefaultButton.onClick, new EventDelegate.Callback(() => {
			m_keyStringToShortcutItemDic = new
				Dictionary<string, KeyboardShortcutItemT>();
			m_shortcutItemToKeyStringDic = new
				Dictionary<KeyboardShortcutItemT, string>();
			m_messageLabel.gameObject.SetActive(true);
			m_warningLabel.gameObject.SetActive(false);
			foreach (var item in KeyboardShortCutManager.current.DefaultKeyStringToShortcutItemDic
				) {
				m_keyStringToShortcutItemDic[item.Key] = item.Value;
				// Here a later key for the same command overwrites an earlier one, unlike in
				// initializeData.
				m_shortcutItemToKeyStringDic[item.Value] = item.Key;
			}

			foreach (var item in m_shortcutItemTypeToItem.Keys) {
				if (m_shortcutItemToKeyStringDic.ContainsKey(item))
					m_shortcutItemTypeToItem[item].UpdateKeyString(m_shortcutItemToKeyStringDic[item]);
				else
					m_shortcutItemTypeToItem[item].UpdateKeyString("");
				m_updatedShortcutItemTSet.Add(item);
			}

			if (preferencesWindow != null) {
				preferencesWindow.IsChanged = true;
			}
		}));

		m_clickableAreaEventListenerOnWarningMsg.onClick += HandleClickOverwritedCommand;
		m_clickableAreaEventListenerOnWarningMsg.onHover += (obj, isOver) => {
			if (isOver) {
				if (MouseCursorManager.Current != null) {
					MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Link);
				}
			}
			else {
				MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
			}
		};
		PreferencesWindow.onOkay += HandleApplyChanges;
	}

	/// <summary>
	/// Clears the static reference and the static event subscription so neither keeps pointing at
	/// this destroyed component.
	/// </summary>
	private void OnDestroy() {
		Current = null;
		PreferencesWindow.onOkay -= HandleApplyChanges;
	}
}
