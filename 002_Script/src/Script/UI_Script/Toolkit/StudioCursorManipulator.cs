using Studio.UI.Handler;
using Studio.UI.Manipulators;

namespace Script.UI_Script.Toolkit
{
    /// <summary>
    /// Cursor manipulator class for Studio.UI modal
    /// </summary>
    public class StudioCursorManipulator : CursorManipulator<MouseCursorManager.MouseState>
    {
        /// <summary>
        /// Create cursor manipulator
        /// </summary>
        /// <param name="cursorType">Type of cursor</param>
        /// <param name="onlyOnTextLink">If cursor should be changed if only on text link</param>
        public StudioCursorManipulator(MouseCursorManager.MouseState cursorType, bool onlyOnTextLink = false) :
            base(MouseCursorManager.Current, cursorType, onlyOnTextLink) { }
    }
}
