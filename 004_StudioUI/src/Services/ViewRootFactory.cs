using System.IO;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Services
{
    /// <summary>
    /// Loads each layout through Resources.Load and clones it onto the panel.
    /// </summary>
    public class ViewRootFactory : IViewRootFactory
    {
        public VisualElement Panel { get; } = new VisualElement { name = "Panel" };

        public IViewRoot Create(string layoutPath)
        {
            var layout = Resources.Load<VisualTreeAsset>(layoutPath);
            if (layout == null)
            {
                throw new FileNotFoundException("No layout in Resources at " + layoutPath);
            }

            return new ViewRoot(layout, Panel);
        }
    }
}
