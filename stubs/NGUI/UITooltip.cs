// Stand-in for NGUI's UITooltip: the text of the tooltip shown now (null when hidden); nothing is drawn.
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    public static string shownText;

    public static void Show(string text)
    {
        shownText = string.IsNullOrEmpty(text) ? null : text;
    }

    public static void Hide()
    {
        shownText = null;
    }
}
