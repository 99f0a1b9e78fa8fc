using UnityEngine;

/// <summary>
/// The parts gallery of the building palette; current is set while it is shown. Its item views are in no file of the first commit.
/// </summary>
public class GalleryPanel : MonoBehaviour
{
    public static GalleryPanel current { get; private set; }

    public void ReDraw()
    {
    }

    private void Awake()
    {
        current = this;
    }

    private void OnDestroy()
    {
        if (current == this)
        {
            current = null;
        }
    }
}
