/*
 * Builds and runs the start-up dialog. The static Instantiate loads the prefab into the overlay
 * panel and records it in Current. Start then fills the version label and up to four recent-model
 * slots before wiring the buttons. Recent paths are read from the end of the stored list, and any
 * path whose slot setup throws is removed from that list after the loop. The create, open, import,
 * recent and close handlers end by destroying this object, directly or through a callback, and
 * OnDestroy clears Current so another dialog can be made.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;

using System.IO;


using PriviNex;
using Ionic.Zip;
using LitJson;

public class WelcomeScreen : MonoBehaviour
{
    //-------------------- static method/field/property --------------------
    public static WelcomeScreen Current = null;

    //-------------------- MonoBehaviour --------------------
    private void initComponents()
    {
        // vesion label
        VersionInfoForClient info = LocalRepository.Instance.getVersionInfo();
        // A missing version record shows as "vnull" rather than throwing.
        string s_version = "v" + ((info == null) ? "null" : info.version.ToStringForDisplay() );
        m_VersionLabel.text = s_version;

        // recent creation texture
        RecentlyOpenedModels recentlyOpenedModels = Preferences.Instance.RecentlyOpenedModels;

        // _countActual bounds the scan over every stored path, while countForInit caps how many
        // slots get filled, so broken entries can be skipped and later ones still fill the slots.
        // Example: with six paths and the last one unreadable, index 5 is dropped and indices 4,
        // 3, 2 and 1 fill slots 0 to 3, at which point cur reaches 4 and the loop stops.
        int _countActual = recentlyOpenedModels.RecentlyOpenedModelPathList.Count;
        int maxCount = 4;
        int countForInit = Mathf.Min(maxCount, recentlyOpenedModels.RecentlyOpenedModelPathList.Count);
        // cur is the next free slot; it advances only after a path has been fully set up.
        int cur = 0;
        List<string> removeFromRecentlyOpenedList = new List<string>();
        for ( int i = 0; i < _countActual; i++ )
        {
            // Walks the list from its end, so the last stored path lands in slot 0.
            int index = recentlyOpenedModels.RecentlyOpenedModelPathList.Count - 1 - i;
            string modelPath = recentlyOpenedModels.RecentlyOpenedModelPathList[index];
            // Any exception while filling this slot sends the path to the removal list in the
            // catch below; cur is not advanced, so the next path reuses the same slot.
            try
            {
                // get file name
                string fileName;
                // Keeps only the part after the last platform separator; a path without a
                // separator is used whole.
                if ( modelPath.Contains( "" + Path.DirectorySeparatorChar ) )
                {
                    fileName = modelPath.Substring(modelPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                }
                else
                {
                    fileName = modelPath;
                }
                
                UITexture uiTexuture = m_Texutre_RecentCreation[cur];
                // The texture starts square at the slot widget's width; a null result means no
                // thumbnail bytes were found, so the no-preview placeholder is shown instead.
                Texture texturePreview = GetThumbnailFromModelFile(modelPath, uiTexuture.width);
                if (texturePreview != null)
                {
                    uiTexuture.mainTexture = texturePreview;
                    uiTexuture.color = Color.white;
                }
                else
                {
                    m_GameObject_RecentCreationNoPreview[cur].SetActive(true);
                }

                m_UILabel_RecentCreationFileName[cur].text = fileName;
                m_UILabel_RecentCreationInfo[cur].text = GetInfo(modelPath);

                // setup event 
                UIEventListener eventListener = m_EventListener_RecentCreation[cur];
                if (eventListener != null)
                {
                    // modelPath is declared inside the loop body, so each slot's handler captures
                    // its own path.
                    eventListener.onClick += delegate (GameObject obj) {
                        OnClickRecentCreation(modelPath);
                    };

                    GameObject hoverItem = m_GameObject_RecentCreationHover[cur];
                    // hoverItem is held in a local so the handler toggles this slot's highlight,
                    // not whatever slot cur points to later.
                    eventListener.onHover += delegate (GameObject obj, bool value) { hoverItem.SetActive(value); };
                }
                cur++;
            }
            catch
            {
                // Removal waits until after the loop because the loop reads the same list by
                // position.
                removeFromRecentlyOpenedList.Add(modelPath);
                continue;
            }
            
            // Stops once every available slot is filled; with fewer usable paths than slots the
            // loop simply runs out.
            if (cur == countForInit)
            {
                break;
            }
        }

        foreach ( var item in removeFromRecentlyOpenedList )
        {
            recentlyOpenedModels.RemoveModel(item);
        }

        // hidden redundant uis
        for (int i = cur; i < maxCount; i++)
        {
            // Unfilled slots, from cur up to four, get an empty name, a hidden info label and a
            // disabled listener.
            m_UILabel_RecentCreationFileName[i].text = String.Empty;
            m_UILabel_RecentCreationInfo[i].gameObject.SetActive(false);
            m_EventListener_RecentCreation[i].enabled = false;
        }

        UpdateCheckBoxShowOnStart();

    }

    /// <summary>
    /// The create-new, close and tutorial buttons are always wired. Without either menu handler the
    /// method returns before the remaining buttons, including help, gallery and forum, get
    /// handlers.
    /// </summary>
    private void initEventListener()
    {   
        EventDelegate.Add(m_Button_CreateNew.onClick, OnClickStartNewBuild);

        EventDelegate.Add(m_Button_Close.onClick, OnClickClose);
        EventDelegate.Add(m_Button_StartTutorial.onClick, OnClickTutorial);
        
        if (MenuHandler.Current == null && Ins_MenuHandler.Current == null)
        {
            return;
        }
        EventDelegate.Add(m_Button_New.onClick, OnClickStartNewBuild);
        EventDelegate.Add(m_Button_Open.onClick, OnClickOpenFile);
        EventDelegate.Add(m_Button_Import.onClick, OnClickImportLDDLDraw);
        EventDelegate.Add(m_Button_Help.onClick, OnClickStudioHelp);
        EventDelegate.Add(m_Button_Gallery.onClick, OnClickGallery);
        EventDelegate.Add(m_Button_UserForum.onClick, OnClickUserForum);

        // Each click flips the stored preference and then redraws the sprite from it, so the
        // sprite follows the saved value.
        m_checkBoxEventListener.onClick += ((GameObject obj) =>
        {
            bool show = !Preferences.Instance.BLStudioConfig.ShowWelcomeScreenOnStart;
            Preferences.Instance.BLStudioConfig.ShowWelcomeScreenOnStart = show;
            UpdateCheckBoxShowOnStart();
        });
    }

    /// <summary>
    /// Slots are filled before listeners are attached.
    /// </summary>
    private void Start()
    {
        initComponents();
        initEventListener();
    }
    
    /// <summary>
    /// When no model tab is open, an empty model is created before the dialog goes away.
    /// </summary>
    public void OnClickClose()
    {
        // no model currently exist
        if ( Tabbar.Current == null
          || TabbarManager.Instance.OpenedLDrawFileList.Count == 0 )
        {
            BLStudio.Instance.newEmptyModel();
        }

        Destroy(gameObject);
    }

    private void OnClickStartNewBuild()
    {
        BLStudio.Instance.newEmptyModel();
        Destroy(gameObject);
    }

    /// <summary>
    /// Opens the dialog window, or calls the menu handler directly when the contest preference says
    /// not to show it; the welcome screen is destroyed in both cases.
    /// </summary>
    private void OnClickStartNewBuildWithContest()
    {
        if ( !Preferences.Instance.ContestConfig.DontShowADPDialog )
            ADPWindow.Instantiate();
        else
            MenuHandler.Current.handleADP();

        Destroy(gameObject);
    }

    private void OnClickOpenFile()
    {
        if (MenuHandler.Current != null)
        {
            // Destruction is handed to the menu handler as a callback instead of happening here;
            // the first non-null handler is used.
            MenuHandler.Current.handleMenuSelection("Open IO File", () => { Destroy(gameObject); }, true);
        }
        else if (Ins_MenuHandler.Current != null)
        {
            Ins_MenuHandler.Current.handleMenuSelection("Open IO File", () => { Destroy(gameObject); }, true);
        }
    }

    private void OnClickImportLDDLDraw()
    {
        if (MenuHandler.Current != null)
        {
            // Same routing as opening a file, but with the "Open File" menu action.
            MenuHandler.Current.handleMenuSelection("Open File", () => { Destroy(gameObject); }, true);
        }
        else if (Ins_MenuHandler.Current != null)
        {
            Ins_MenuHandler.Current.handleMenuSelection("Open File", () => { Destroy(gameObject); }, true);
        }
    }

    private void OnClickRecentCreation(string filePath)
    {
        BLStudioWrapper.Instance.openModelByPath(filePath, false);
        Destroy(gameObject);
    }
    

    //-------------------- other fragment helpers --------------------

    /// <summary>
    /// Get thumbnail texture embedded in model file
    /// </summary>
    /// <param name="path">File path (can be any ldr, and mpd format)</param>
    /// <param name="size">Thumbnail size</param>
    /// <returns>Texutre if has, otherwise null</returns>
    private Texture GetThumbnailFromModelFile(string path, int size)
    {
        // Returns null when there are no thumbnail bytes; LoadImage replaces the texture's size
        // with the image's own, so size only sets the starting dimensions.
        byte[] data = LDrawFile.ThumbnailBytesByPath(path);
        if ( data == null )
        {
            return null;
        }
        
        // load texture from data
        Texture2D texture = new Texture2D(size, size);
        texture.LoadImage(data);
        return texture;
    }

    /// <summary>
    /// Builds the caption under a recent-model slot from the file extension, except for .io files,
    /// whose part count is read from the .info entry inside the zip. Extension checks are
    /// case-sensitive, and unknown extensions give an empty string.
    /// </summary>
    private string GetInfo(string modelPath)
    {
        string info = String.Empty;

        if ( modelPath.EndsWith(".io") )
        {
            // ms collects the .info entry; if the entry is missing or reading fails it stays
            // empty, parsing below fails and the caption becomes "Old .io file".
            using (MemoryStream ms = new MemoryStream())
            {
                ZipFile zf = new ZipFile(modelPath);
                try
                {
                    zf.Password = "<zip-password>";
                    foreach (ZipEntry e in zf.Entries)
                    {
                        if (e.FileName.Equals(".info"))
                        {
                            e.Extract(ms);
                        }
                    }
                    zf.Dispose();
                }
                catch
                {
                }

                var strContentForInfo = System.Text.Encoding.UTF8.GetString(ms.ToArray());

                try
                {
                    JsonData jsonObject = JsonMapper.ToObject(strContentForInfo);
                    // Example: a total_parts of 120 gives "120 Parts".
                    info = jsonObject["total_parts"].ToString() + " Parts";
                }
                catch (Exception)
                {
                    Debug.Log("Old .io file (total_parts not given)");
                    info = "Old .io file";
                }
            }
        }
        else if (modelPath.EndsWith(".ldr") || modelPath.EndsWith(".mpd") )
        {
            info = "LDraw file";
        }
        else if ( modelPath.EndsWith(".lxf") )
        {
            info = "LDD file";
        }
        return info;
    }

    private void OnClickTutorial()
    {
        TutorialManager.Instance.StartTutorial();
    }
    
    private void OnClickStudioHelp()
    {
        // Opens the manual's introduction page as a file URL; on Windows, spaces are encoded as
        // %20.
        string link = "file://" + StudioPathInfoManager.ManualDirectory + "introduction.html";
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            link = link.Replace(" ", "%20");
        }
        Application.OpenURL(link);
    }

    private void OnClickGallery()
    {
        Application.OpenURL("http://gallery.example/v2/build/gallery.page");
    }

    private void OnClickUserForum()
    {
        Application.OpenURL("http://forum.example/");
    }

    /// <summary>
    /// Reads the preference on every call, so the checkbox handler can call it right after
    /// toggling.
    /// </summary>
    private void UpdateCheckBoxShowOnStart()
    {
        if (Preferences.Instance.BLStudioConfig.ShowWelcomeScreenOnStart)
        {
            m_checkBoxSprite.spriteName = "checkbox-checked";
        }
        else
        {
            m_checkBoxSprite.spriteName = "checkbox-unchecked";
        }
    }


    /// <summary>
    /// Clearing Current lets Instantiate create a new dialog after this one is gone.
    /// </summary>
    private void OnDestroy()
    {
        Current = null;
    }
    
    //-------------------- UIObject --------------------
    public SBButton m_Button_Close;

    
    public SBButton m_Button_Help;
    public SBButton m_Button_Gallery;
    public SBButton m_Button_UserForum;

    public UILabel m_VersionLabel;
    public UISprite m_checkBoxSprite;
    public UIEventListener m_checkBoxEventListener;

    public SBButton m_Button_New;
    public SBButton m_Button_Open;
    public SBButton m_Button_Import;

    /// <summary>
    /// initComponents indexes the file-name, info and listener lists up to slot 3 however many
    /// models exist, so those need at least four entries; the other lists are read only for filled
    /// slots.
    /// </summary>
    public List<UITexture> m_Texutre_RecentCreation;
    public List<UILabel> m_UILabel_RecentCreationFileName;
    public List<UILabel> m_UILabel_RecentCreationInfo;
    public List<GameObject> m_GameObject_RecentCreationNoPreview;
    public List<GameObject> m_GameObject_RecentCreationHover;
    public List<UIEventListener> m_EventListener_RecentCreation;
    
    public UIButton m_Button_StartTutorial;
    public UIButton m_Button_CreateNew;
    
    /// <summary>
    /// Returns null if a dialog already exists. Otherwise it loads the prefab from Resources and
    /// parents it under the object named PanelForOverlay with unit scale and zero offset.
    /// </summary>
    public static WelcomeScreen Instantiate()
    {
        if ( Current != null )
        {
            return null;
        }
        
        UnityEngine.GameObject obj = (UnityEngine.GameObject)Instantiate(Resources.Load("UI Elements/WelcomeScreen"));
        obj.transform.SetParent( GameObject.Find("PanelForOverlay").transform );
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;

        UIDragObject uiDragObject = obj.transform.GetComponent<UIDragObject>();
        // Dragging is kept within the first UI root's panel, using the dialog's own widget as the
        // dragged area.
        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = obj.GetComponent<UIWidget>();
        uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        Current = obj.GetComponent<WelcomeScreen>();
        return Current;
    }
}
