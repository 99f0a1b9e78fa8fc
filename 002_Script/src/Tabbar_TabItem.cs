/*
 * Runs one tab in a tab bar for a loaded LDraw file: it shows the file name with a trailing
 * asterisk while modified, plus an optional collaboration plug icon, and sizes its own width to
 * the label. Assigning ActiveFile subscribes to the file's modification and active-model events,
 * which only raise a flag that Update turns into a label rebuild. Closing offers to save a
 * modified file, saves through the wrapper if chosen, then unsubscribes, destroys the tab,
 * disposes the file's cached mesh and invokes onClose. With auto recovery enabled, Update also
 * starts a background thread that writes an .ldr snapshot once the file has stayed modified for
 * the time-out.
 */
using Script.UI_Script.Toolkit.Handlers;
using Studio.Application.Services;
using UnityEngine;
using BelleMexWrapper = BLStudioWrapper;

public class Tabbar_TabItem : MonoBehaviour
{
	/// <summary>
	/// Every callback receives this tab's loaded file.
	/// </summary>
	public delegate void LDrawFileDelegate(LDrawFile file);
	private UILabel label;
	private UISprite icon;
	
	public LDrawFileDelegate onClick = null;
	public LDrawFileDelegate onUpdateLabel = null;
	public LDrawFileDelegate onClose = null;

    /// <summary>
    /// In seconds, so a snapshot is due three minutes after the file became modified.
    /// </summary>
    private const int AutoSavingTimeOut = 180;
    private bool mIsNeedAutoSave = false;
    /// <summary>
    /// Only a change of value acts; turning it on restarts the timer, so later edits while still
    /// modified do not push the snapshot back.
    /// </summary>
    private bool IsNeedAutoSave
    {
        get { return mIsNeedAutoSave; }
        set
        {
            if (mIsNeedAutoSave == value)
                return;
            mIsNeedAutoSave = value;
            if (mIsNeedAutoSave)
            {
                lastlySavedTime = System.DateTime.Now;
            }
        }
    }
    /// <summary>
    /// Empty until the first snapshot; later snapshots overwrite this same path.
    /// </summary>
    private string lastlySavedFilePath;
    private System.DateTime lastlySavedTime;

	private LDrawFile loadedFile;
    private bool isNeedUpdateLabel = false;
	
	private bool mIsCollaboratedModel = false;

	public LDrawFile ActiveFile
	{
		get
		{
			return this.loadedFile;
		}
		set
		{
			// Reassigning the same file returns early, so its handlers are not added twice.
			if (this.loadedFile == value)
				return;
			
			loadedFile = value;
			this.updateLabel();

            loadedFile.OnModified += HandleFileModified;
            loadedFile.OnActiveModelChanged += OnUpdateLabel;
        }
	}

    public bool IsCollaboratedModel
    {
        get { return mIsCollaboratedModel; }
        set
        {
            if (mIsCollaboratedModel != value)
            {
                mIsCollaboratedModel = value;
                // Setting this before Start can run ahead of the component lookup.
                if (icon == null) this.getComponents();
                if (mIsCollaboratedModel)
                {
                    icon.gameObject.SetActive(true);
                    icon.spriteName = "plug-active@2x";

                    // The label starts 22 pixels from the left to leave room for the icon, 16
                    // without it.
                    label.GetComponent<UIWidget>().leftAnchor.absolute = 22;
                    // Only added when the flag turns on; it is removed in OnDestroy.
                    CollaborationManager.current.onConnectionStateChanged += OnConnectionStateChanged;
                }
                else
                {
                    icon.gameObject.SetActive(false);
                    label.GetComponent<UIWidget>().leftAnchor.absolute = 16;
                }
                updateLabel();
            }
        }
    }

    /// <summary>
    /// IsModified as of the last label build, so a modification event rebuilds the label only when
    /// the dirty state flips.
    /// </summary>
    private bool PrevModificationState { get; set; }

    void HandleFileModified()
    {
        if(PrevModificationState != loadedFile.IsModified)
        {
            this.isNeedUpdateLabel = true;
		}
        // Auto save follows the dirty state; saving clears it and stops the timer.
        IsNeedAutoSave = loadedFile.IsModified;
	}
    void OnUpdateLabel()
    {
        this.isNeedUpdateLabel = true;
    }
    void OnUpdateLabel2(LDrawModel prevModel)
    {
        this.isNeedUpdateLabel = true;
    }
    void OnConnectionStateChanged()
    {
        if (CollaborationManager.current.isConnected)
        {
            icon.spriteName = "plug-active@2x";
        }
        else
        {
            icon.spriteName = "plug-inactive@2x";
        }
    }

    void updateLabel()
    {
		if(label == null)
            this.getComponents();
		
        string title;
        // A file that has no path is shown as untitled.
        if (loadedFile.FilePath == null)
        {
            title = "Untitled Model";
        }
        else
        {
            // Keeps the text after the last platform separator; "models/car.io" becomes "car.io"
            // where the separator is '/'.
            if(loadedFile.FilePath.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                title = loadedFile.FilePath.Substring(loadedFile.FilePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)+1);
            }
            else
            {
                title = loadedFile.FilePath;
            }
        }

        if(this.IsCollaboratedModel)
        {
            label.leftAnchor.absolute = 22;
        }
        else
        {
            label.leftAnchor.absolute = 16;
        }

        if (loadedFile.IsModified)
        {
            title += "*";
        }

        PrevModificationState = loadedFile.IsModified;
        label.text = title;

        // Starts the right anchor at minus the label width with shrink-to-fit, then widens by 5
        // pixels per pass until the font is no longer shrunk, at most 100 passes or 500 pixels.
        label.rightAnchor.absolute = -label.width;
        label.overflowMethod = UILabel.Overflow.ShrinkContent;
        label.ProcessText();
        label.UpdateAnchors();

        for (int loop = 0; loop < 100; loop++)
        {
            if (label.finalFontSize == label.defaultFontSize)
                break;

            label.rightAnchor.absolute += 5;
            label.overflowMethod = UILabel.Overflow.ShrinkContent;
            label.ProcessText();
            label.UpdateAnchors();
        }

        // Tab width is label width plus left margin plus 30, rounded up to even; a 101-pixel label
        // with margin 16 gives 147, then 148.
        var newWidth = label.width + label.leftAnchor.absolute + 30;
        if (newWidth % 2 == 1)
            newWidth++;
        this.GetComponent<UIWidget>().width = newWidth;

        // Once the tab is resized, the label's right edge is pinned 30 pixels inside it.
        label.rightAnchor.absolute = -30;
        label.ProcessText();
        label.UpdateAnchors();

        // Child widgets re-anchor against the new tab width.
        foreach (Transform itemTransform in transform)
            itemTransform.SendMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);

		if( onUpdateLabel != null )
			onUpdateLabel(loadedFile);
    }
    public void OnClick()
    {
		if( onClick != null )
			onClick(loadedFile);
    }
	
	/// <summary>
	/// bResult true means save before closing; false closes without saving.
	/// </summary>
	public void OnClickCloseCommit(bool bResult)
    {
		if (bResult)
        {
            // Without an existing .io file to overwrite, a save-as dialog runs and the tab is torn
            // down only in its success callback.
            if (string.IsNullOrEmpty(loadedFile.FilePath) || !loadedFile.FilePath.ToLower().EndsWith(".io") || !System.IO.File.Exists(loadedFile.FilePath))
            {
                FileBrowserHelper.Current.SaveModel((string filePath) =>
                {
                    BelleMexWrapper.Instance.saveModelToLocalFileSystem(filePath);

					loadedFile.OnModified -= HandleFileModified;
                    loadedFile.OnActiveModelChanged -= OnUpdateLabel;

					// Detaching before the deferred Destroy takes the tab out of its parent's
					// children this frame.
					this.gameObject.transform.SetParent(null);
					GameObject.Destroy(this.gameObject);

                    loadedFile.DisposeCachedMesh();

                    onClose?.Invoke(loadedFile);
                },() =>
                {
                    // Cancelling save-as leaves the tab open and ends the exit routine.
                    GameWorld.Current.IsOnExitRoutine = false;
                });
            }
            else
            {
                BelleMexWrapper.Instance.saveModelToLocalFileSystem();

                loadedFile.OnModified -= HandleFileModified;
                loadedFile.OnActiveModelChanged -= OnUpdateLabel;

                this.gameObject.transform.SetParent(null);
                GameObject.Destroy(this.gameObject);
                loadedFile.DisposeCachedMesh();

                onClose?.Invoke(loadedFile);
            }
        }
        else
        {
			loadedFile.OnModified -= HandleFileModified;
            loadedFile.OnActiveModelChanged -= OnUpdateLabel;

			this.gameObject.transform.SetParent(null);
			GameObject.Destroy(this.gameObject);
            loadedFile.DisposeCachedMesh();

            onClose?.Invoke(loadedFile);
        }


    }
	
	/// <summary>
	/// forceClose skips the prompt and discards unsaved changes.
	/// </summary>
	public void close(bool forceClose = false)
	{
		if(loadedFile.IsModified == true && !forceClose)
        {
            var dialog = SaveNoCancelMessageDialog.Instantiate();
            dialog.Text = "Save changes of this model before closing?";
		    dialog.onSubmit += OnClickCloseCommit;
            dialog.onCancel +=
            (bool flag) =>
            {
                // Cancelling the prompt keeps the tab and ends the exit routine.
                GameWorld.Current.IsOnExitRoutine = false;
            };
            return;
		}
		
		// Unmodified or forced: close at once without saving.
		OnClickCloseCommit(false);
	}
	
	void OnClickClose(GameObject obj)
    {
		this.close();
	}
	
	void getComponents()
    {
        // Relies on child objects named Label and Icon.
        label = this.transform.Find("Label").GetComponent<UILabel>();
		icon = this.transform.Find ("Icon").GetComponent<UISprite> ();
    }
	void initEventHandler()
    {
		this.transform.Find("Close").GetComponent<UIEventListener>().onClick = OnClickClose;
    }
	void OnDestroy()
	{
		if(CollaborationManager.current != null)
		{
			CollaborationManager.current.onConnectionStateChanged -= OnConnectionStateChanged;
		}
	}
	void Start()
    {
        if (label == null)
	        this.getComponents();
		
		this.initEventHandler();
		
		// The tab for the currently loaded file starts toggled on.
		if(Script.Services.LoadedFileService.Instance.LoadedFile == this.loadedFile)
		{
			this.GetComponent<UIToggle>().Set (true);
		}
	}
	
	void Update ()
	{
        // A shrunk font also forces a rebuild, so the tab re-fits after the label changes size.
        if (this.isNeedUpdateLabel || label.finalFontSize != label.defaultFontSize)
        {
            this.updateLabel();
            this.isNeedUpdateLabel = false;
        }

        // Auto recovery is skipped in the macOS editor.
        if (Application.platform != RuntimePlatform.OSXEditor)
        {
            if (Preferences.Instance.BLStudioConfig.IsEnableAutoRecovery)
            {
                if (IsNeedAutoSave)
                {
                    System.TimeSpan duration = System.DateTime.Now - lastlySavedTime;
                    if (duration.TotalSeconds >= AutoSavingTimeOut)
                    {
                        {
                            if (!System.IO.Directory.Exists(StudioPathInfoManager.Instance.AutoSaveModelDirectory))
                            {
                                System.IO.Directory.CreateDirectory(StudioPathInfoManager.Instance.AutoSaveModelDirectory);
                            }
                        }
                        // Cleared before the thread starts so the next frame does not start
                        // another; a failed save sets it again, restarting the full time-out.
                        IsNeedAutoSave = false;

                        // The snapshot, including loadedFile.Write, runs off the main thread.
                        System.Threading.Thread threadObj = new System.Threading.Thread(new System.Threading.ThreadStart(this.threadWorkForAutoSave));
                        threadObj.Start();
                    }
                }
            }
        }
	}
    void threadWorkForAutoSave()
    {
        // The first name is model name plus lastlySavedTime as 12-hour hh_mm_ss, e.g.
        // "Car_03_15_42.ldr"; if taken, a random 0 to 9999 suffix is added until a free name is
        // found.
        if (string.IsNullOrEmpty(lastlySavedFilePath))
        {
            lastlySavedFilePath = StudioPathInfoManager.Instance.AutoSaveModelDirectory + loadedFile.ActiveModel.ModelName +
                                    "_" + lastlySavedTime.ToString("hh_mm_ss") + ".ldr";
            var random = new System.Random();
            while (System.IO.File.Exists(lastlySavedFilePath))
            {
                lastlySavedFilePath = StudioPathInfoManager.Instance.AutoSaveModelDirectory + loadedFile.ActiveModel.ModelName +
                                    "_" + lastlySavedTime.ToString("hh_mm_ss") + "_" + random.Next(0, 10000).ToString() + ".ldr";
            }
        }
        else
        {
            // Later snapshots delete the previous file and rewrite the same path.
            if (System.IO.File.Exists(lastlySavedFilePath))
            {
                System.IO.File.Delete(lastlySavedFilePath);
            }
        }
        try
        {
            using (var memoryStream = new System.IO.MemoryStream())
            {
                // The whole model text is encoded as UTF-8 and written in one call.
                byte[] encodedText = System.Text.Encoding.UTF8.GetBytes(loadedFile.Write());
                memoryStream.Write(encodedText, 0, encodedText.Length);
                memoryStream.Flush();
                System.IO.File.WriteAllBytes(lastlySavedFilePath, memoryStream.ToArray());
                memoryStream.Close();
                lastlySavedTime = System.DateTime.Now;
            }
        }
        catch (System.Exception e)
        {
			// Re-arming the flag restarts the timer, so the retry waits another full time-out.
			this.IsNeedAutoSave = true;
			Debug.LogException(e);
            // something wrong, retry later
        }

    }
}
