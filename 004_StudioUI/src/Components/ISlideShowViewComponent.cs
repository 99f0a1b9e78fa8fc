using Studio.Common.Observables;

namespace Studio.UI.Components
{
    /// <summary>
    /// A main view showing the current slide, and a strip of all slides.
    /// </summary>
    public interface ISlideShowViewComponent<T>
    {
        T[] Slides { get; set; }

        /// <summary>
        /// The slide shown, -1 for none.
        /// </summary>
        IObservableValue<int> CurrentSlide { get; }

        void SetSlideData(int index, T data);
    }
}
