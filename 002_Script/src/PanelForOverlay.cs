using UnityEngine;

/// <summary>
/// The overlay panel that dialogs open on: a shadow over the rest of the UI while any dialog asks for it.
/// </summary>
public class PanelForOverlay : MonoBehaviour
{
    private static int s_shadowCount;

    public static bool IsShadowShown => s_shadowCount > 0;

    public static void ShowShadow()
    {
        ++s_shadowCount;
        UpdateShadow();
    }

    public static void HideShadow()
    {
        s_shadowCount = Mathf.Max(0, s_shadowCount - 1);
        UpdateShadow();
    }

    private static void UpdateShadow()
    {
        GameObject shadow = GameObject.Find("PanelForOverlay/Shadow");
        if (shadow == null)
        {
            PanelForOverlay panel = FindObjectOfType<PanelForOverlay>();
            Transform child = panel != null ? panel.transform.Find("Shadow") : null;
            shadow = child != null ? child.gameObject : null;
        }

        if (shadow != null)
        {
            shadow.SetActive(s_shadowCount > 0);
        }
    }
}
