/*
 * Plugs the app's cursor type into the generic HTML-to-element formatter. The link handler is
 * passed through, links get the Link cursor, and each cursor manipulator the base requests is
 * built as a StudioCursorManipulator.
 */
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;

namespace Script.UI_Script.Toolkit
{
    public class StudioHTMLFormatter : HTMLToVisualElementFormatter<MouseCursorManager.MouseState>
    {
        public StudioHTMLFormatter(ILinkHandler linkHandler) : base(linkHandler, null, MouseCursorManager.MouseState.Link) { }
        
        protected override CursorManipulator<MouseCursorManager.MouseState> CreateCursorManipulator(MouseCursorManager.MouseState cursor, bool onlyOnTextLink)
        {
            return new StudioCursorManipulator(cursor, onlyOnTextLink);
        }
    }
}
