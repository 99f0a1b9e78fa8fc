/*
 * Process-wide holder of the viewports and of the current one. The lazily created singleton keeps
 * the viewport list, the hovered viewport and the current viewport; the current viewport's setter
 * raises onViewportChanged only when the value actually changes.
 */
using System.Collections.Generic;
using Script.UI_Script.Viewport;

/// <summary>
/// The 3D views of the build-mode scene and the one the user works in.
/// </summary>
public class ViewportsManager
{
    public delegate void VoidDelegate();

    private static ViewportsManager s_instance;
    private StudioViewport _currentViewport;

    public static ViewportsManager Instance => s_instance ??= new ViewportsManager();

    public VoidDelegate onViewportChanged;

    public List<StudioViewport> ViewportList { get; } = new List<StudioViewport>();

    public StudioViewport HoverViewport { get; set; }

    public bool IsHoverViewport => HoverViewport != null;

    public StudioViewport CurrentViewport
    {
        get => _currentViewport;
        set
        {
            // Assigning the viewport that is already current returns early, so listeners are not
            // notified for a change that did not happen.
            if (_currentViewport == value)
                return;
            _currentViewport = value;
            onViewportChanged?.Invoke();
        }
    }
}
