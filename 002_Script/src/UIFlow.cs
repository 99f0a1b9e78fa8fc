using UnityEngine;

/// <summary>
/// The program's flow layout on the widget kit: stacks its active children top to bottom by their heights and
/// takes the height of the stack.
/// </summary>
public class UIFlow : UIWidget
{
    public float spacing;

    /// <summary>
    /// Puts child under the flow; Reposition places it.
    /// </summary>
    public void AddChild(Transform child)
    {
        child.SetParent(transform);
    }

    public void Reposition()
    {
        float y = 0f;
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }

            child.localPosition = new Vector3(child.localPosition.x, -y, child.localPosition.z);
            UIWidget widget = child.GetComponent<UIWidget>();
            y += (widget != null ? widget.height : 0) + spacing;
        }

        height = Mathf.Max(2, Mathf.CeilToInt(y));
    }
}
