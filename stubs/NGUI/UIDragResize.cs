// Stand-in for NGUI's UIDragResize: the size limits of a resize handle; nothing is dragged here.
using UnityEngine;

public class UIDragResize : MonoBehaviour
{
    public UIWidget target;
    public int minWidth = 100;
    public int minHeight = 100;
    public int maxWidth = 100000;
    public int maxHeight = 100000;
}
