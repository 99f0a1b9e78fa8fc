/*
 * Edits keyboard shortcuts in a preferences panel and leaves the shortcut manager untouched until
 * the window's Okay. Start copies the manager's key-to-command map into
 * m_keyStringToShortcutItemDic and builds a reverse command-to-key map. It then creates one
 * collapsible family row per family, with a row per command. UpdateShortcut, RemoveShortcut and
 * the set-to-default button edit both maps together, refresh the affected rows, record changed
 * commands and flag the window as changed; HandleApplyChanges then passes the working map to the
 * manager. When a binding takes a key from another command, a warning names that command, and
 * clicking the name scrolls to its row.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.DataModel.Preferences.DataTypes;

public class Ins_Preferences_Input : MonoBehaviour
{
    public static Ins_Preferences_Input Current;
    private List<KeyboardShortCutFamilyItem> m_FamiltyItemList = new List<KeyboardShortCutFamilyItem>();

    /// <summary>
    /// Lets HandleClickOverwritedCommand find which family block holds a given row.
    /// </summary>
    private Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>> m_familyItemToShortItemListDic = new Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>>();
    private Dictionary<string, List<KeyboardShortcutItemT>> m_cachedShortCutFamilyNametoShortcutItemListDic;

    public UIEventListener m_clickableAreaEventListenerOnWarningMsg;
    public UISprite m_clickableAreaSpriteOnWarningMsg;
    public Transform m_flowlayoutTr;

    /// <summary>
    /// This dictionary stores the shortcuts and their associated KeyboardShortcutItemT commands
    /// This is so that when a shortcut is overwritten we are able to make the dictionary know that the KeyboardShortcutItemT is no longer associated with any shortcuts
    /// </summary>
    private Dictionary<KeyboardShortcutItemT, string> m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
    /// <summary>
    /// Working copy of the key-to-command bindings; set-to-default replaces it wholesale, and it is
    /// handed to the manager on Okay.
    /// </summary>
    private Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic;
    /// <summary>
    /// Row for each command, filled in generateContents; RemoveShortcut, HandleShortcutOverwrited
    /// and the scroll code index it directly, so a command without a row throws
    /// KeyNotFoundException there.
    /// </summary>
    private Dictionary<KeyboardShortcutItemT, KeyboardShortcutItem> m_shortcutItemTypeToItem = new Dictionary<KeyboardShortcutItemT, KeyboardShortcutItem>();
    /// <summary>
    /// Only its emptiness is checked, in HandleApplyChanges, to skip applying when nothing was
    /// edited.
    /// </summary>
    private HashSet<KeyboardShortcutItemT> m_updatedShortcutItemTSet = new HashSet<KeyboardShortcutItemT>();
    /// <summary>
    /// Command named in the current warning and the scroll target of the warning's clickable area.
    /// </summary>
    private KeyboardShortcutItemT m_lastlyOverwritedCommand;

    public UILabel m_messageLabel;
    public UIScrollView m_ScrollView;
    public SBButton m_setToDefaultButton;
    public UILabel m_warningLabel;

    public bool CheckIsValid(KeyboardShortcutItemT item, string newKeyString)
    {
        KeyboardShortcutItemT keyboardShortcutItemT;
        // Returns false only when the key is bound to a different command; an unbound key, or one
        // already bound to item, is accepted.
        if (m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out keyboardShortcutItemT))
            if (keyboardShortcutItemT != item)
            {
                return false;
            }
        return true;
    }

    public bool RemoveShortcut(KeyboardShortcutItemT item, string prevKeyString)
    {
        // Nothing was bound, so there is nothing to clear and the window is not marked changed.
        if (string.IsNullOrEmpty(prevKeyString))
            return true;
 
        m_messageLabel.gameObject.SetActive(false);
        m_warningLabel.gameObject.SetActive(false);

        // remove data in both way
        m_keyStringToShortcutItemDic.Remove(prevKeyString);
        // The reverse entry is set to an empty string rather than removed; an empty string means
        // unbound throughout this class.
        m_shortcutItemToKeyStringDic[item] = "";

        // update ui
        m_shortcutItemTypeToItem[item].UpdateKeyString("");
        m_updatedShortcutItemTSet.Add(item);

        if (PreferencesWindow.Current != null)
            PreferencesWindow.Current.IsChanged = true;

        return true;
    }

    public bool UpdateShortcut(KeyboardShortcutItemT item, string prevKeyString, string newKeyString)
    {
        // Rebinding the same key changes nothing and does not mark the window changed.
        if (prevKeyString.Equals(newKeyString))
            return true;

        m_messageLabel.gameObject.SetActive(false);

        // default(KeyboardShortcutItemT) serves as "no command" throughout this class.
        KeyboardShortcutItemT overwritedCommand = default(KeyboardShortcutItemT);
        if (m_keyStringToShortcutItemDic.ContainsKey(newKeyString))
            overwritedCommand = m_keyStringToShortcutItemDic[newKeyString];

        // A static shortcut cannot lose its key: the warning names it, its clickable area is
        // hidden, and false is returned before either map is touched.
        if (overwritedCommand.IsStaticShortcut() && overwritedCommand != default(KeyboardShortcutItemT))
        {
            m_warningLabel.gameObject.SetActive(true);
            m_warningLabel.text = string.Format("The shortcut is in use by {0}. Please try other key.", overwritedCommand);
            m_warningLabel.UpdateNGUIText();
            m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive(false);

            m_lastlyOverwritedCommand = overwritedCommand;

            return false;
        }

        if (!string.IsNullOrEmpty(prevKeyString))
            m_keyStringToShortcutItemDic.Remove(prevKeyString);

        // Example: A holds "Ctrl+S" and B holds "Ctrl+D"; UpdateShortcut(A, "Ctrl+S", "Ctrl+D")
        // drops "Ctrl+S", blanks B's key, maps "Ctrl+D" to A and A to "Ctrl+D", and marks both
        // commands as updated.
        if (overwritedCommand != default(KeyboardShortcutItemT))
        {
            overwritedCommand = m_keyStringToShortcutItemDic[newKeyString];
            m_shortcutItemToKeyStringDic[overwritedCommand] = "";
            m_updatedShortcutItemTSet.Add(overwritedCommand);
        }

        // update the two dictionaries
        m_keyStringToShortcutItemDic[newKeyString] = item;
        m_shortcutItemToKeyStringDic[item] = newKeyString;
        m_updatedShortcutItemTSet.Add(item);

        // update warning msg
        HandleShortcutOverwrited(item, newKeyString, overwritedCommand);

        if (PreferencesWindow.Current != null)
            PreferencesWindow.Current.IsChanged = true;
        
        return true;
    }

    private void initializeData()
    {
        // Kept by reference and only read to lay out the families.
        m_cachedShortCutFamilyNametoShortcutItemListDic = Ins_KeyboardShortCutManager.current.FamilyNameToCustomShortcutItemListDic;

        m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
        // Entries are copied into a new dictionary so edits stay local until HandleApplyChanges.
        foreach (var item in Ins_KeyboardShortCutManager.current.KeyStringToShortcutItemDic)
        {
            m_keyStringToShortcutItemDic.Add(item.Key, item.Value);
        }

        m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
        foreach (var item in m_keyStringToShortcutItemDic)
        {
            // If a command has several keys, the reverse map keeps only the first one enumerated.
            if(!m_shortcutItemToKeyStringDic.ContainsKey(item.Value))
                m_shortcutItemToKeyStringDic[item.Value] = item.Key;
        }
    }

    private void generateContents()
    {
        // Earlier rows are destroyed before the list is rebuilt.
        NGUITools.DestroyChildren(m_flowlayoutTr);

        m_FamiltyItemList.Clear();
        m_familyItemToShortItemListDic.Clear();

        //header Item
        GameObject obj = Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutHeaderItem")) as GameObject;
        obj.transform.SetParent(m_flowlayoutTr);
        obj.transform.localScale = Vector3.one;

        
        int currentHeight = 0;
        // populate family item
        foreach (var item in m_cachedShortCutFamilyNametoShortcutItemListDic)
        {
            // For each family, currentHeight starts at the family header's height, and each row's
            // Y_Pos is its offset inside the family block. With a 30-unit header and 20-unit rows,
            // Y_Pos is 30, 50 and 70, and TotalHeight ends at 90.
            currentHeight = 0;
            KeyboardShortCutFamilyItem ins = KeyboardShortCutFamilyItem.Instance(item.Key);
            ins.transform.SetParent(m_flowlayoutTr);
            ins.transform.localScale = Vector3.one;
            ins.GetComponent<CollapsableWidget>().onFinishTween += HandleChildCollapsableWidgetTween;
            //update Y_POS
            currentHeight += ins.GetComponent<UIWidget>().height;

            //populate shortcut item
            List<KeyboardShortcutItem> shortItemList = new List<KeyboardShortcutItem>();
            m_familyItemToShortItemListDic.Add(ins, shortItemList);
            foreach (var shortcutItemT in item.Value)
            {
                KeyboardShortcutItem t_shortCutItem = ins.AddItem(shortcutItemT, m_shortcutItemToKeyStringDic.ContainsKey(shortcutItemT) ? m_shortcutItemToKeyStringDic[shortcutItemT] : "");
                // Add throws if the same command is listed in more than one family.
                m_shortcutItemTypeToItem.Add(shortcutItemT, t_shortCutItem);
                shortItemList.Add(t_shortCutItem);
                    
                t_shortCutItem.Y_Pos = currentHeight;
                //update the item's Y_Pos
                currentHeight += t_shortCutItem.GetComponent<UIWidget>().height;
            }

            ins.GetComponent<CollapsableWidget>().updateOriginalHeight();
            ins.TotalHeight = currentHeight;
            m_FamiltyItemList.Add(ins);
        }

        // Lays out the new rows and scrollbars once before the scroll view is reset.
        HandleChildCollapsableWidgetTween(false);
        m_ScrollView.ResetPosition();
    }

    /// <summary>
    /// isCollapsed is not used; whenever a collapse or expand tween ends, the flow is re-laid out
    /// and the scroll bounds are recomputed.
    /// </summary>
    private void HandleChildCollapsableWidgetTween(bool isCollapsed)
    {
        // reposition the UIFlow to make everything still
        m_flowlayoutTr.GetComponent<UIFlow>().Reposition();
        m_ScrollView.InvalidateBounds();
        m_ScrollView.UpdateScrollbars();
    }

    private void HandleShortcutOverwrited(KeyboardShortcutItemT command, string shortcut, KeyboardShortcutItemT oldCommand)
    {
        if (oldCommand != default(KeyboardShortcutItemT) && m_shortcutItemTypeToItem.ContainsKey(oldCommand))
        {
            m_shortcutItemTypeToItem[oldCommand].UpdateKeyString("");    

            m_warningLabel.gameObject.SetActive(true);
            m_warningLabel.text = string.Format("The shortcut was in use by {0} and is now assigned to {1}", oldCommand, command);
            // UpdateNGUIText loads this label's settings into NGUIText, so CalculatePrintedSize
            // below measures with the same font.
            m_warningLabel.UpdateNGUIText();
            // The clickable sprite's width is set to the printed width of the old command's name.
            m_clickableAreaSpriteOnWarningMsg.rightAnchor.absolute = m_clickableAreaSpriteOnWarningMsg.leftAnchor.absolute + (int)NGUIText.CalculatePrintedSize(oldCommand.ToString(), false).x;
            // Remembered as the scroll target for HandleClickOverwritedCommand.
            m_lastlyOverwritedCommand = oldCommand;
            m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive(true);
        }
        else
        {
            // No command lost its key, so any previous warning is hidden.
            m_warningLabel.gameObject.SetActive(false);
        }
    }

    private void HandleApplyChanges()
    {
        // Okay with no edits leaves the manager's bindings untouched.
        if (m_updatedShortcutItemTSet.Count == 0)
            return;
        
        Ins_KeyboardShortCutManager.current.UpdateShortcut(m_keyStringToShortcutItemDic);
    }

    /// <summary>
    /// Step 1: Find out which family item is related to the item then expand that item 
    /// Step 2: Scroll to the item by updating the scroll bar
    /// </summary>
    /// <param name="obj"></param>
    private void HandleClickOverwritedCommand(GameObject obj)
    {
        // The running offset walks the families in layout order: a collapsed family adds its
        // widget height, an expanded one its TotalHeight, and the target family adds the row's
        // Y_Pos. Example: a 32 header, a first family collapsed at 30 and a target row at Y_Pos 50
        // give 112, and with a 600 content height and a 400 panel the scrollbar is set to 112 /
        // 200 = 0.56.
        int currentHeight = 32; // include the height of the header height
        for (int i = 0; i < m_FamiltyItemList.Count; i++)
        {
            KeyboardShortCutFamilyItem ins = m_FamiltyItemList[i];
            CollapsableWidget collapsableWidget = ins.GetComponent<CollapsableWidget>();
            //reach the last item
            if (m_familyItemToShortItemListDic[ins].Contains(m_shortcutItemTypeToItem[m_lastlyOverwritedCommand]))
            {
                // add the Y_Pos of the currently selected item
                currentHeight += m_shortcutItemTypeToItem[m_lastlyOverwritedCommand].Y_Pos;
                
                //expand if it is collapsed
                if (collapsableWidget.isCollapsed)
                {
                    // Expanding changes the layout, so the flow is repositioned before the scroll
                    // value is computed.
                    collapsableWidget.expand();
                    HandleChildCollapsableWidgetTween(false);
                }

                break;
            }
            
            //not reaching the last item, need to update the cachedHeight
            if (collapsableWidget.isCollapsed)
            {
                currentHeight += ins.GetComponent<UIWidget>().height;
            }
            else
            {
                currentHeight += (int)ins.TotalHeight;
            }
        }
        
        //update the scroll value
        m_ScrollView.verticalScrollBar.Set(currentHeight * 1f /
                                             (m_flowlayoutTr.GetComponent<UIFlow>().height - m_ScrollView.GetComponent<UIPanel>().height), true);
    }

    private void initEventListener()
    {
        EventDelegate.Add(m_setToDefaultButton.onClick, delegate() {
            
            //reset value first
            m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
            m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
            
            m_messageLabel.gameObject.SetActive(true);
            m_warningLabel.gameObject.SetActive(false);
            //update dictionaries
            foreach (var item in Ins_KeyboardShortCutManager.current.DefaultKeyStringToShortcutItemDic)
            {
                m_keyStringToShortcutItemDic[item.Key] = item.Value;
                m_shortcutItemToKeyStringDic[item.Value] = item.Key;
            }
            
            //update all item's text
            foreach (var item in m_shortcutItemTypeToItem.Keys)
            {
                if (m_shortcutItemToKeyStringDic.ContainsKey(item))
                    m_shortcutItemTypeToItem[item].UpdateKeyString(m_shortcutItemToKeyStringDic[item]);
                else
                    m_shortcutItemTypeToItem[item].UpdateKeyString("");

                // Every command is marked updated so Okay applies the defaults even when no other
                // edit was made.
                m_updatedShortcutItemTSet.Add(item);
            }

            if (PreferencesWindow.Current != null)
                PreferencesWindow.Current.IsChanged = true;
        });
        
        m_clickableAreaEventListenerOnWarningMsg.onClick += HandleClickOverwritedCommand;
        // The cursor shows the link state while it is over the overwritten command's name.
        m_clickableAreaEventListenerOnWarningMsg.onHover += delegate(GameObject obj, bool isOver)
        {
            if (isOver)
            {
                if(MouseCursorManager.Current != null)
                    MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Link);
            }
            else
            {
                MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            }
        };

        // Edits reach the manager only through this Okay handler.
        PreferencesWindow.onOkay += HandleApplyChanges;
    }

    void Start()
    {
        // initializeData must run before generateContents, which reads the reverse map to fill
        // each row's key text.
        initializeData();
        generateContents();
        initEventListener();
        
        Current = this;
        m_messageLabel.gameObject.SetActive(false);
    }
    void OnDestroy()
    {
        // Clears the static reference and the Okay subscription so a destroyed panel is not
        // reached.
        Current = null;
        PreferencesWindow.onOkay -= HandleApplyChanges;
    }
    
}
