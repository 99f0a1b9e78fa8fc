/*
 * Wraps a tutorial banner element. The constructor finds its two buttons and image by name and
 * turns button clicks into events. The banner image can be set from a render texture, and Dismiss
 * hides the banner.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class TutorialBannerViewComponent : ITutorialBannerViewComponent
    {
        private const string k_DismissButtonName = "DismissButton";
        private const string k_LaunchTutorialButtonName = "LaunchTutorialButton";
        private const string k_ImageName = "Image";
        
        public event Action LaunchTutorialButtonPressed;
        public event Action DismissButtonPressed;

        public VisualElement RootElement { get; }
        public Button DismissButton { get; }
        public Button LaunchTutorialButton { get; }
        public VisualElement Image { get; }

        public TutorialBannerViewComponent(VisualElement rootElement)
        {
            RootElement = rootElement;
            // Q returns null when no child of that name and type exists; the click subscriptions
            // below would then throw.
            DismissButton = rootElement.Q<Button>(k_DismissButtonName);
            LaunchTutorialButton = rootElement.Q<Button>(k_LaunchTutorialButtonName);
            Image = rootElement.Q<VisualElement>(k_ImageName);

            DismissButton.clicked += OnPressDismissButton;
            LaunchTutorialButton.clicked += OnPressLaunchTutorialButton;
        }
        
        public void SetBannerImage(RenderTexture renderedImage)
        {
            // A null render texture is converted through a null Texture2D, which clears the
            // background.
            Image.style.backgroundImage = renderedImage != null
                ? Background.FromRenderTexture(renderedImage)
                : (Texture2D)null;
        }
        
        private void OnPressDismissButton()
        {
            DismissButtonPressed?.Invoke();
        }

        private void OnPressLaunchTutorialButton()
        {
            LaunchTutorialButtonPressed?.Invoke();
        }

        /// <summary>
        /// Only hides the root element. It raises no event and keeps the button subscriptions.
        /// </summary>
        public void Dismiss()
        {
            RootElement.style.display = DisplayStyle.None;
        }
    }
}
