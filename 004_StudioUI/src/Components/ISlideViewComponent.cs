using System;

namespace Studio.UI.Components
{
    /// <summary>
    /// One slide of a slide show's strip: it marks the slide shown and reports clicks.
    /// </summary>
    public interface ISlideViewComponent<TData> : IToolkitViewComponent, IDataViewComponent<TData>
    {
        bool IsCurrent { get; set; }

        event Action Clicked;
    }
}
