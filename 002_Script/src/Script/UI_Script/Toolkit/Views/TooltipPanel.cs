/*
 * Shows a single tooltip label anchored at the mouse position, and nudges it back on screen once
 * layout has run. When InterceptClicks is on, it hooks UICamera presses. A press made while Ctrl
 * or Command is held is swallowed and reported through Clicked. Hiding or closing the panel always
 * turns interception off, so the UICamera hook does not outlive a visible tooltip.
 */
using System;
using Cysharp.Threading.Tasks;
using Infohazard.Core;
using Studio.UI;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class TooltipPanel : ViewBase
    {
        private const string k_TooltipLabelName = "TooltipLabel";
        private const string k_TooltipAnchorName = "TooltipAnchor";

        private readonly UnityEngine.UIElements.Label _tooltipLabel;
        private readonly VisualElement _tooltipAnchor;

        public event Action Clicked;

        private bool _interceptClicks;
        /// <summary>
        /// The equality guard keeps the handler from being added twice or removed when it was never
        /// added.
        /// </summary>
        public bool InterceptClicks
        {
            get => _interceptClicks;
            set
            {
                if(_interceptClicks == value)
                    return;
                
                _interceptClicks = value;

                if(value)
                {
                    UICamera.onPress += BlockUICameraOnPress;
                }
                else
                {
                    UICamera.onPress -= BlockUICameraOnPress;
                }
            }
        }
        
        public bool IsVisible => _tooltipAnchor.resolvedStyle.display == DisplayStyle.Flex;
        public string CurrentText => _tooltipLabel.text;
        
        public TooltipPanel(IViewRoot viewRoot) : base(viewRoot)
        {
            _tooltipLabel = VisualElement.Q<UnityEngine.UIElements.Label>(k_TooltipLabelName);
            _tooltipAnchor = VisualElement.Q<VisualElement>(k_TooltipAnchorName);
            HideTooltip();
        }

        /// <summary>
        /// Plain presses pass through untouched. With Ctrl or Command held, the current touch's
        /// pressed and dragged targets are cleared before Clicked is raised.
        /// </summary>
        private void BlockUICameraOnPress(GameObject pressObject, bool state)
        {
            if(!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
                return;
            UICamera.currentTouch.pressed = null;
            UICamera.currentTouch.dragged = null;
            Clicked?.Invoke();
        }

        public void ShowTooltip(string text)
        {
            _tooltipAnchor.style.display = DisplayStyle.Flex;
            _tooltipLabel.text = text;

            // Input.mousePosition counts y from the bottom of the screen, which is why y is
            // written to style.bottom rather than top.
            Vector2 mousePos = MathUtility.ToXY(Input.mousePosition);
            _tooltipAnchor.style.left = mousePos.x;
            _tooltipAnchor.style.bottom = mousePos.y;
            ClampTooltipPosition(mousePos).Forget();
        }

        private async UniTaskVoid ClampTooltipPosition(Vector2 pos)
        {
            // Waiting until the end of the frame lets layout resolve, so worldBound reflects the
            // new text and position.
            await UniTask.WaitForEndOfFrame();
            
            // for some reason X position isn't getting updated correctly,
            // just manually trying to calculate if the width goes past the screen width
            // and setting the left position appropriately
            float tooltipRightMax = _tooltipLabel.parent.worldBound.xMax;
            if(tooltipRightMax > Screen.width)
            {
                // The overflow plus 8 pixels of spacing is moved back. For example, xMax 1930 on a
                // 1920-wide screen gives diff 18, and left becomes pos.x − 18.
                float diff = tooltipRightMax - Screen.width + 8.0f; // offset by spacing
                _tooltipAnchor.style.left = pos.x - diff;
            }

            float tooltipTopMax = _tooltipLabel.parent.worldBound.yMax;
            if(tooltipTopMax > Screen.height)
            {
                float diff = tooltipTopMax - Screen.height + 8.0f; // offset by spacing
                _tooltipAnchor.style.bottom = pos.y + diff;
            }
        }

        /// <summary>
        /// Also turns off click interception, so a hidden tooltip does not swallow modified
        /// presses.
        /// </summary>
        public void HideTooltip()
        {
            _tooltipAnchor.style.display = DisplayStyle.None;
            InterceptClicks = false;
        }

        public override void Close()
        {
            base.Close();
            InterceptClicks = false;
        }
        
        public class Factory : PlaceholderFactory<TooltipPanel> {}
    }
}
