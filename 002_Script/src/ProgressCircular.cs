/*
 * Shows one busy indicator with a message. Show loads the prefab once and parents it to the
 * overlay panel when one exists; later calls only change the label text. Hide destroys the
 * indicator.
 */
using UnityEngine;

/// <summary>
/// The busy indicator with a message; one at a time, in current.
/// </summary>
public class ProgressCircular : MonoBehaviour
{
    public static ProgressCircular current;

    public static void Show(string msg)
    {
        if (current == null)
        {
            var newGameObject = (GameObject)Instantiate(Resources.Load("UI Elements/ProgressCircular"));
            var overlay = GameObject.Find("PanelForOverlay");
            if (overlay != null)
            {
                newGameObject.transform.SetParent(overlay.transform);
            }

            current = newGameObject.GetComponent<ProgressCircular>();
        }

        current.transform.Find("Label").GetComponent<UILabel>().text = msg;
    }

    public static void Hide()
    {
        if (current != null)
        {
            Destroy(current.gameObject);
            // Cleared so that the next Show builds a new indicator instead of writing to a
            // destroyed one.
            current = null;
        }
    }
}
