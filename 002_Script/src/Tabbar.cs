using System.Collections.Generic;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using UnityEngine;
using Zenject;

/// <summary>
/// The bar of file tabs: one tab for each open file. Clicking a tab makes its file the loaded
/// one; closing it closes the file, and closing the last opens the home screen.
/// </summary>
public class Tabbar : MonoBehaviour
{
    public static Tabbar Current { get; private set; }

    private TabbarManager _tabbarManager;
    private IHomeScreenController.Factory _homeScreenFactory;

    public Dictionary<LDrawFile, Tabbar_TabItem> OpenedTabMap { get; } = new Dictionary<LDrawFile, Tabbar_TabItem>();

    [Inject]
    public void Init(TabbarManager tabbarManager, IHomeScreenController.Factory homeScreenFactory)
    {
        Current = this;
        _tabbarManager = tabbarManager;
        _homeScreenFactory = homeScreenFactory;
        _tabbarManager.onAdded += AddTab;
        _tabbarManager.onRemoved += RemoveTab;
    }

    private void OnDestroy()
    {
        if (_tabbarManager != null)
        {
            _tabbarManager.onAdded -= AddTab;
            _tabbarManager.onRemoved -= RemoveTab;
        }

        if (Current == this)
        {
            Current = null;
        }
    }

    private void AddTab(LDrawFile file)
    {
        var tabItem = Instantiate(Resources.Load<GameObject>("Tabbar_TabItem"), transform).GetComponent<Tabbar_TabItem>();
        tabItem.ActiveFile = file;
        tabItem.onClick = HandleClickTab;
        tabItem.onClose = HandleCloseTab;
        OpenedTabMap[file] = tabItem;
    }

    private void RemoveTab(LDrawFile file)
    {
        if (OpenedTabMap.TryGetValue(file, out var tabItem))
        {
            OpenedTabMap.Remove(file);
            if (tabItem)
            {
                Destroy(tabItem.gameObject);
            }
        }
    }

    private void HandleClickTab(LDrawFile file)
    {
        _tabbarManager.ActivateLDrawFile(file);
    }

    /// <summary>
    /// A tab closed because its file's loading was aborted only leaves the list: GameWorld rolls the
    /// rest back.
    /// </summary>
    private void HandleCloseTab(LDrawFile file)
    {
        if (ProgressBox.current != null && ProgressBox.current.IsAborted)
        {
            _tabbarManager.RemoveLDrawFile(file);
            return;
        }

        _tabbarManager.CloseLDrawFile(file);
        if (_tabbarManager.OpenedLDrawFileList.Count == 0)
        {
            _homeScreenFactory.Create();
        }
    }
}
