/*
 * Shows an "Add viewport" tooltip when the tooltip callback asks for it to appear.
 */
using UnityEngine;

public class Viewport_AddViewport : MonoBehaviour
{
    void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            UITooltip.Show("Add viewport");
        }
    }

}
