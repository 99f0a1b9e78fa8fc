/*
 * Keeps a per-file stack of LDraw models for drilling into submodels and stepping back, as a
 * lazily created singleton subscribed to BelleMex events. ViewSubModel pushes a model and sets a
 * flag so the next active-model change keeps the stack. Any other active-model change clears the
 * loaded file's stack, and opening a file resets the flag. BackToParent pops the last entry and
 * makes it active.
 */
using System.Collections.Generic;
using BelleMex = BLStudio;
using UnityEngine;

public class SubModelViewHistoryManager
{
    private static SubModelViewHistoryManager _instance = null;

    public static SubModelViewHistoryManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SubModelViewHistoryManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// One history list per LDrawFile; the last entry is the one BackToParent returns to.
    /// </summary>
    private Dictionary<LDrawFile, List<LDrawModel>> fileToViewingModelHMap;

    private bool skipActiveModelChangedEvent;

    private SubModelViewHistoryManager()
    {
        fileToViewingModelHMap = new Dictionary<LDrawFile, List<LDrawModel>>();

        BelleMex.Instance.onOpenLDrawFile += HandleOpenLDrawFile;
        BelleMex.Instance.onActiveModelChanged += HandleActiveModelChanged;
    }

    private void HandleActiveModelChanged() {
        if (BelleMex.Instance.LoadedFile != null && !skipActiveModelChangedEvent)
        {
            List<LDrawModel> history = null;
            if (fileToViewingModelHMap.TryGetValue(BelleMex.Instance.LoadedFile, out history))
            {
                history.Clear();
            } else
            {
                fileToViewingModelHMap[BelleMex.Instance.LoadedFile] = new List<LDrawModel>();
            }
        }

        // The flag is reset whether or not the clear ran, so it shields only one event.
        skipActiveModelChangedEvent = false;
    }

    private void HandleOpenLDrawFile() {
        skipActiveModelChangedEvent = false;
    }

    public bool HasHistory {
        get {
            if (BelleMex.Instance.LoadedFile == null)
            {
                return false;
            }

            List<LDrawModel> viewHistory = null;
            if (fileToViewingModelHMap.TryGetValue(BelleMex.Instance.LoadedFile, out viewHistory))
            {
                return viewHistory.Count > 0;
            }
            return false;
        }
    }

    public int HistoryCount {
        get {
            List<LDrawModel> viewHistory = null;
            if (fileToViewingModelHMap.TryGetValue(BelleMex.Instance.LoadedFile, out viewHistory))
            {
                return viewHistory.Count;
            }
            // -1 means the loaded file has no entry yet, as opposed to 0 for an empty list.
            return -1;
        }
    }

    public void ViewSubModel(LDrawModel model) {
        List<LDrawModel> viewHistory = null;
        if (!fileToViewingModelHMap.TryGetValue(BelleMex.Instance.LoadedFile, out viewHistory))
        {
            viewHistory = new List<LDrawModel>();
            fileToViewingModelHMap.Add(BelleMex.Instance.LoadedFile, viewHistory);
        }

        viewHistory.Add(model);
        skipActiveModelChangedEvent = true;
    }

    public void BackToParent() {
        List<LDrawModel> viewHistory = null;
        if (fileToViewingModelHMap.TryGetValue(BelleMex.Instance.LoadedFile, out viewHistory))
        {
            if (viewHistory.Count > 0)
            {
                // Set before ActiveModel is assigned, so an active-model change raised by that
                // assignment does not clear the remaining history.
                skipActiveModelChangedEvent = true;
                LDrawModel toView = viewHistory[viewHistory.Count - 1];
                viewHistory.Remove(toView);
                BelleMex.Instance.LoadedFile.ActiveModel = toView;
            } else
            {
                // With an empty history, the file's first submodel becomes active.
                BelleMex.Instance.LoadedFile.ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
            }
        }
    }
}
