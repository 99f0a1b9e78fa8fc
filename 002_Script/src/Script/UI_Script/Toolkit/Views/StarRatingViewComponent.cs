/*
 * Implements a clickable star-rating widget over existing star elements named Star1, Star2 and so
 * on. Moving the pointer previews a rating by filling stars. Clicking commits the rating to
 * RatingValue and plays a brief pulse on the filled stars. Leaving the widget restores the
 * committed value. The filled state is always redrawn from a single number through
 * UpdateStarValues, whether that number comes from a hover or from RatingValue.
 */
using System.Collections.Generic;
using System.Threading;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Animation;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class StarRatingViewComponent : IToolkitViewComponent
    {
        public VisualElement RootElement { get; }
        public List<VisualElement> StarElements { get; }
        public IObservableValue<int> RatingValue { get; } = new ObservableValue<int>(0);
        
        public const string StarElementNameFormat = "Star{0}";
        public const string StarFilledClassName = "star-rating__star--filled";

        public const float ScaleAnimationDuration = 0.125f;
        public const float ScaleAnimationTarget = 1.25f;

        private CancellationTokenSource _animateScaleTaskCancellation;
        private readonly ITweenRunner _tweenRunner;
        
        public StarRatingViewComponent(VisualElement rootElement, ITweenRunner tweenRunner)
        {
            RootElement = rootElement;
            _tweenRunner = tweenRunner;
            StarElements = new List<VisualElement>();

            // Collects Star1, Star2, … in order and stops at the first missing name. For example,
            // if Star1 to Star5 exist, five stars are collected.
            for(int i = 0; i < int.MaxValue; i++)
            {
                string starElementName = string.Format(StarElementNameFormat, i + 1);
                VisualElement starElement = rootElement.Q(starElementName);
                if(starElement == null)
                {
                    break;
                }
                
                StarElements.Add(starElement);
            }

            // Clears every filled class so the display matches the initial rating of 0.
            UpdateStarValues(0);
            RatingValue.ValueChanged += HandleRatingValueChanged;
            RootElement.RegisterCallback<PointerMoveEvent>(HandlePointerMove);
            RootElement.RegisterCallback<ClickEvent>(HandleClick);
            RootElement.RegisterCallback<PointerLeaveEvent>(HandlePointerLeave);
        }

        private void HandleRatingValueChanged(int previous, int value)
        {
            UpdateStarValues(value);
        }

        private void HandlePointerMove(PointerMoveEvent evt)
        {
            int value = GetStarValueFromXPosition(evt.position.x);
            UpdateStarValues(value);
        }

        private void HandleClick(ClickEvent evt)
        {
            int value = GetStarValueFromXPosition(evt.position.x);
            RatingValue.Value = value;
            AnimateScale(value);
        }

        private void HandlePointerLeave(PointerLeaveEvent evt)
        {
            UpdateStarValues(RatingValue.Value);
        }

        /// <summary>
        /// Counts the stars whose left edge is strictly left of x, with a minimum of 1. For stars
        /// at x 10, 30 and 50, a pointer at 40 gives 2, and a pointer at 5 gives 1. A click can
        /// therefore never set 0.
        /// </summary>
        private int GetStarValueFromXPosition(float x)
        {
            int value = 1;
            for(int i = 0; i < StarElements.Count; i++)
            {
                float starPosition = StarElements[i].worldBound.x;
                if(x <= starPosition)
                {
                    break;
                }
                
                value = i + 1;
            }

            return value;
        }

        /// <summary>
        /// Stars with an index below value get the filled class and the rest lose it. For example,
        /// value 3 fills Star1 to Star3.
        /// </summary>
        private void UpdateStarValues(int value)
        {
            for(int i = 0; i < StarElements.Count; i++)
            {
                StarElements[i].EnableInClassList(StarFilledClassName, i < value);
            }
        }

        private void AnimateScale(int starCount)
        {
            // Cancels and disposes any running pulse, so quick repeated clicks do not stack
            // animations.
            _animateScaleTaskCancellation?.Cancel();
            _animateScaleTaskCancellation?.Dispose();
            _animateScaleTaskCancellation = new CancellationTokenSource();
            
            TweenBuilder tween = TweenBuilder.Empty;
            // Builds one concurrent tween for the first starCount stars. Each tween scales from 1
            // to ScaleAnimationTarget over ScaleAnimationDuration, wrapped with PingPong(2).
            for(int i = 0; i < starCount; i++)
            {
                TweenBuilder scaleAnimation = StarElements[i].AnimateScale(1f, ScaleAnimationTarget,
                    ScaleAnimationDuration);
                scaleAnimation = scaleAnimation.PingPong(2);
                tween = tween.AddConcurrent(ref scaleAnimation);
            }

            _ = tween
                .Play(_tweenRunner)
                .UseCancellationToken(_animateScaleTaskCancellation.Token);
        }
    }
}
