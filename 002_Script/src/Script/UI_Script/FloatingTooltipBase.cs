/*
 * Base for tooltips driven by the per-frame tick. Each Tick asks the subclass whether the tooltip
 * should show; the first time the answer is true, a delayed show starts. When the answer turns
 * false while the tooltip is active, the tooltip is hidden and the pending delay is cancelled.
 * Subclasses set _tooltipService, _tooltipText and, if they wish, _timeDelay, and implement the
 * two predicates.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Presentation.Services;
using Zenject;

namespace Script.UI_Script
{
    public abstract class FloatingTooltipBase : ITickable
    {
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isOnDelay;
        private bool _isShowingTooltip;
        protected float _timeDelay = 0.5f;
        protected ITooltipService _tooltipService;
        protected string _tooltipText = "tooltip text";

        protected abstract bool HasDismissed();

        protected abstract bool ShouldShowTooltip();

        public void Tick()
        {
            // Once the delay has ended, ShowTooltip is called again on every tick while the
            // tooltip is active.
            if (_isShowingTooltip && !_isOnDelay)
            {
                ShowTooltip();
            }

            // Nothing happens while the tooltip is inactive and dismissed. Once the tooltip is
            // active, dismissal alone does not hide it; only ShouldShowTooltip returning false
            // does.
            if (!_isShowingTooltip && HasDismissed())
            {
                return;
            }

            if (ShouldShowTooltip())
            {
                // A non-null token source means a show is pending or done, so no second delay
                // starts until HideTooltip clears it.
                if (_cancellationTokenSource != null)
                {
                    return;
                }

                _cancellationTokenSource = new CancellationTokenSource();
                ShowTooltipAfterDelay(_cancellationTokenSource.Token).Forget();
            }
            else
            {
                if (_isShowingTooltip)
                {
                    HideTooltip();
                }
            }
        }

        private async UniTask ShowTooltipAfterDelay(CancellationToken cancellationToken)
        {
            // Both flags are set before the await, so Tick treats the tooltip as active but skips
            // showing it on each tick until the delay ends. A cancelled delay throws at the await,
            // so the ShowTooltip call after it never runs.
            _isShowingTooltip = true;
            _isOnDelay = true;
            await UniTask.Delay(TimeSpan.FromSeconds(_timeDelay),
                DelayType.DeltaTime, PlayerLoopTiming.Update, cancellationToken: cancellationToken);
            _isOnDelay = false;
            ShowTooltip();
        }

        private void ShowTooltip()
        {
            _tooltipService?.ShowTooltip(_tooltipText ?? "", KeyboardShortcutItemT.None,
                ExternalLinkKeyEnum.None);
        }

        private void HideTooltip()
        {
            _tooltipService.HideTooltip();
            _isShowingTooltip = false;
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
        }
    }
}
