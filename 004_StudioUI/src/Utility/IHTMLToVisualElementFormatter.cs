using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Studio.UI.Utility
{
    /// <summary>
    /// Turns HTML into elements: rich-text labels whose links open when clicked.
    /// </summary>
    public interface IHTMLToVisualElementFormatter
    {
        List<VisualElement> Format(string html);
    }
}
