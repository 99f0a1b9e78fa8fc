/*
 * Contract for the My Studio inner tab, exposing only its virtual list of items.
 */
using Studio.UI;
using Studio.UI.Components;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenMyStudioTabViewComponent : IToolkitViewComponent
    {
        public IVirtualListViewComponent<IMyStudioItemViewComponent> MyStudioItems { get; }
    }
}
