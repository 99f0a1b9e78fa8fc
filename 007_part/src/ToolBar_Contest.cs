using UnityEngine;

/// <summary>
/// The contest (designer programme) button of the older toolbar.
/// </summary>
public class ToolBar_Contest : MonoBehaviour
{
    /// <summary>
    /// Opens the designer programme's page (the one the programme's window links to).
    /// </summary>
    public static void OpenContestPage()
    {
        Application.OpenURL("https://studio.example/v2/build/afoldesigner.page");
    }
}
