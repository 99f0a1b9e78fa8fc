using System;
using UnityEngine;

namespace Studio.View.SubComponents
{
    /// <summary>
    /// The widget that shows a viewport's orientation cube and reports pointer input on it, in pixels from its
    /// bottom-left corner.
    /// </summary>
    public interface ICameraOrientationCubeViewComponent
    {
        Texture Image { get; set; }

        Vector2Int PixelSize { get; }

        event Action<Vector2> Clicked;

        event Action<Vector2> PointerMoved;

        event Action PointerExited;

        event Action<Vector2Int> Resized;
    }
}
