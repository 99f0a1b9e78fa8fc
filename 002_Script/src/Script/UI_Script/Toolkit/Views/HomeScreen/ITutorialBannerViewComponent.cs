using System;
using Studio.UI;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// The banner that offers the tutorial.
    /// </summary>
    public interface ITutorialBannerViewComponent : IToolkitViewComponent
    {
        public event Action LaunchTutorialButtonPressed;
        public event Action DismissButtonPressed;

        public void SetBannerImage(RenderTexture renderedImage);

        public void Dismiss();
    }
}
