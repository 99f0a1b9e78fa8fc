// Stand-in for NGUI's UIDragObject: how a window may be dragged (kept within a panel); nothing is dragged here.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
    public bool restrictWithinPanel;
    public UIRect contentRect;
    public UIPanel panelRegion;
}
