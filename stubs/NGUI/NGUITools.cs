// Stand-in for NGUI's NGUITools: the helpers the screens call.
using UnityEngine;

public static class NGUITools
{
    public static void DestroyChildren(Transform t)
    {
        while (t.childCount > 0)
        {
            GameObject child = t.GetChild(0).gameObject;
            child.transform.SetParent(null);
            Object.Destroy(child);
        }
    }
}
