using UnityEngine;

/// <summary>
/// The colour finder opened from the building palette; Current is set while it is open.
/// </summary>
public class ColorFinderForBuildingPalette : MonoBehaviour
{
    public static ColorFinderForBuildingPalette Current { get; private set; }

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }
}
