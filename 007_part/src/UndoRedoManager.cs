/*
 * Keeps a separate undo list and redo list for each LDrawFile, created on first use and selected
 * when a file is opened. undoActionList and redoActionList alias the loaded file's entries in the
 * two maps, so edits through them change the stored history. addAction appends, keeps at most 500
 * entries and clears redo. Undo and Redo move the last action between the lists and run it.
 * onChanged fires after changes to the lists, and onUndoRedo fires after each undo or redo.
 */
using System.Collections.Generic;

public class UndoRedoManager
{
	public delegate void VoidDelegate();
	public VoidDelegate onChanged;
	public VoidDelegate onUndoRedo;

	private static UndoRedoManager _instance = null;
	private static object syncRoot = new System.Object();
	/// <summary>
	/// Keys are file objects, so the same file instance returns the same history when it is
	/// reopened.
	/// </summary>
	private Dictionary<LDrawFile, List<IUndoAction>> undoActionListMap;
	private Dictionary<LDrawFile, List<IUndoAction>> redoActionListMap;
	private List<IUndoAction> undoActionList;
	private List<IUndoAction> redoActionList;

	public bool IsEmpty_Undo
	{
		get
		{
			if (undoActionList == null)
			{
				return true;
			}

			return undoActionList.Count == 0;
		}
	}

	public bool IsEmpty_Redo
	{
		get
		{
			if (redoActionList == null)
			{
				return true;
			}

			return redoActionList.Count == 0;
		}
	}

	public static UndoRedoManager Instance
	{
		get
		{
			// The lock keeps concurrent first accesses from creating two instances. The
			// constructor subscribes to BLStudio.Instance, so BLStudio must be available at that
			// first access.
			lock (syncRoot)
			{
				if (_instance == null)
				{
					_instance = new UndoRedoManager();
				}
			}

			return _instance;
		}
	}

	private UndoRedoManager()
	{
		undoActionListMap = new Dictionary<LDrawFile, List<IUndoAction>>();
		redoActionListMap = new Dictionary<LDrawFile, List<IUndoAction>>();

		// On each file open, the current lists are switched to that file's history, or a new empty
		// pair is registered for it. A null loaded file leaves the previous lists in place.
		BLStudio.Instance.onOpenLDrawFile += () =>
		{
			if (BLStudio.Instance.LoadedFile == null)
			{
				return;
			}

			if (undoActionListMap.ContainsKey(BLStudio.Instance.LoadedFile))
			{
				undoActionList = undoActionListMap[BLStudio.Instance.LoadedFile];
				redoActionList = redoActionListMap[BLStudio.Instance.LoadedFile];
			}
			else
			{
				undoActionList = new List<IUndoAction>();
				redoActionList = new List<IUndoAction>();
				undoActionListMap.Add(BLStudio.Instance.LoadedFile, undoActionList);
				redoActionListMap.Add(BLStudio.Instance.LoadedFile, redoActionList);
			}
		};
	}

	public void clear()
	{
		if (undoActionList == null && redoActionList == null)
		{
			return;
		}

		undoActionList.Clear();
		redoActionList.Clear();

		if (onChanged != null)
		{
			onChanged();
		}
	}

	public void addAction(IUndoAction action)
	{
		// Creates the pair here as well when the loaded file has none yet, so actions added before
		// any open event still have lists.
		if (!undoActionListMap.ContainsKey(BLStudio.Instance.LoadedFile))
		{
			undoActionList = new List<IUndoAction>();
			redoActionList = new List<IUndoAction>();
			undoActionListMap.Add(BLStudio.Instance.LoadedFile, undoActionList);
			redoActionListMap.Add(BLStudio.Instance.LoadedFile, redoActionList);
		}

		undoActionList.Add(action);

		// Caps history at 500 by dropping the oldest entry. For example, the 501st add removes
		// index 0.
		if (undoActionList.Count > 500)
		{
			undoActionList.RemoveAt(0);
		}

		// A new action invalidates anything that could be redone.
		redoActionList.Clear();

		if (BLStudio.Instance.LoadedFile != null)
		{
			BLStudio.Instance.LoadedFile.IsModified = true;
		}

		if (onChanged != null)
		{
			onChanged();
		}
	}

	public void Undo()
	{
		// 선택한 상태에서 실행취소할 경우는 선택취소가 되도록 한다.
		if (SelectionManager.Instance.IsOnDraggingBrick)
		{
			bool isOnDraggingBrickByPaste = SelectionManager.Instance.IsOnDraggingBrickByPaste;

			SelectionManager.Instance.clearSelection();

			if (!isOnDraggingBrickByPaste)
			{
				return;
			}
		}

		if (undoActionList == null || undoActionList.Count == 0)
		{
			return;
		}

		// The action moves to redo before it runs. If undo throws, it is also removed from redo,
		// so it is dropped from both lists.
		IUndoAction lastAction = undoActionList[undoActionList.Count - 1];
		undoActionList.Remove(lastAction);
		redoActionList.Add(lastAction);

		try
		{
			lastAction.undo();
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.Log("Undo Fail: " + e);
			redoActionList.Remove(lastAction);
		}

		if (onChanged != null)
		{
			onChanged();
		}

		if (onUndoRedo != null)
		{
			onUndoRedo();
		}
	}

	public void Redo()
	{
		if (redoActionList == null || redoActionList.Count == 0)
		{
			return;
		}

		// Mirrors Undo. A redo that throws is removed from the undo list, so it is lost from both
		// lists.
		IUndoAction lastAction = redoActionList[redoActionList.Count - 1];
		redoActionList.Remove(lastAction);
		undoActionList.Add(lastAction);

		try
		{
			lastAction.redo();
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.Log("Redo Fail: " + e);
			undoActionList.Remove(lastAction);
		}

		if (onChanged != null)
		{
			onChanged();
		}

		if (onUndoRedo != null)
		{
			onUndoRedo();
		}
	}

	public void RemoveUndoAction(IUndoAction action)
	{
		if (action == null)
		{
			return;
		}

		if (undoActionList == null || undoActionList.Count == 0)
		{
			return;
		}

		// Removes only from the undo list; the redo list is left unchanged. onChanged still fires
		// even when the action was not found.
		if (undoActionList.Contains(action))
		{
			undoActionList.Remove(action);
		}

		if (onChanged != null)
		{
			onChanged();
		}
	}
}
