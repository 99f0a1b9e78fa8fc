/*
 * Drives a slideshow. Setting Slides rebuilds the strip through the list component, with one item
 * per slide whose click sets CurrentSlide. The previous and next buttons step CurrentSlide with
 * wraparound. Each change of CurrentSlide marks the matching strip item current and puts that
 * slide's data into the main view. SetSlideData replaces one slide's data in the array, in the
 * strip and, when that slide is current, in the main view.
 */
using System;
using Studio.Common.Observables;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
    /// <summary>
    /// Shows the current slide in the main view; the strip's items and the arrow buttons choose it.
    /// </summary>
    public class SlideShowViewComponent<TData, TItem> : ISlideShowViewComponent<TData>
        where TItem : class, ISlideViewComponent<TData>
    {
        private readonly IDataViewComponent<TData> _mainView;
        private readonly Button _previousButton;
        private readonly Button _nextButton;
        private readonly ListViewComponent<TData, TItem, TItem> _list;
        /// <summary>
        /// Starts empty rather than null, so Step and UpdateCurrent work before any slides are set.
        /// </summary>
        private TData[] _slides = Array.Empty<TData>();

        public SlideShowViewComponent(IDataViewComponent<TData> mainView, VisualElement mainElement, Button previousButton,
            Button nextButton, ScrollView scrollView, ListViewComponent<TData, TItem, TItem> list)
        {
            _mainView = mainView;
            _previousButton = previousButton;
            _nextButton = nextButton;
            _list = list;
            previousButton.clicked += () => Step(-1);
            nextButton.clicked += () => Step(1);
            CurrentSlide.ValueChanged += (_, _) => UpdateCurrent();
        }

        /// <summary>
        /// Starts at -1, meaning no slide; the main view then gets default data.
        /// </summary>
        public IObservableValue<int> CurrentSlide { get; } = new ObservableValue<int>(-1);

        public TData[] Slides
        {
            get => _slides;
            set
            {
                // Null means no slides. The current index is kept, so an index past the new length
                // shows default data.
                _slides = value ?? Array.Empty<TData>();
                _list.ClearItems();
                for (int i = 0; i < _slides.Length; i++)
                {
                    // A for loop shares one variable across iterations, so each handler needs its
                    // own copy of the index.
                    var index = i;
                    var item = _list.CreateItem(_slides[i]);
                    item.Clicked += () => CurrentSlide.Value = index;
                }
                // Called directly because new slides change what the current index shows even when
                // the index itself stays the same.
                UpdateCurrent();
            }
        }

        public void SetSlideData(int index, TData data)
        {
            // The index must be valid for both the array and the strip, whose indexers throw
            // otherwise.
            _slides[index] = data;
            _list[index].Data = data;
            if (index == CurrentSlide.Value)
            {
                _mainView.Data = data;
            }
        }

        private void Step(int direction)
        {
            if (_slides.Length == 0)
            {
                return;
            }

            // Adding the length before the modulo keeps the result non-negative. At slide 0 of 5,
            // previous gives (0 - 1 + 5) % 5 = 4, and next at 4 gives 0. From -1, next gives 0.
            CurrentSlide.Value = (CurrentSlide.Value + direction + _slides.Length) % _slides.Length;
        }

        private void UpdateCurrent()
        {
            var current = CurrentSlide.Value;
            for (int i = 0; i < _list.Count; i++)
            {
                _list[i].IsCurrent = i == current;
            }
            // Any index outside the slides, including -1, shows default data.
            _mainView.Data = current >= 0 && current < _slides.Length ? _slides[current] : default;
            // With one slide or none, stepping would stay put or do nothing, so both buttons are
            // disabled.
            var several = _slides.Length > 1;
            _previousButton.SetEnabled(several);
            _nextButton.SetEnabled(several);
        }
    }
}
