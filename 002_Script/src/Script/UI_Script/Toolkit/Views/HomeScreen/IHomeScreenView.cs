/*
 * Contract for the home screen. It raises one event per toolbar or menu button and holds state
 * flags such as the back-button mode, first launch, early access and the blocking overlay. It also
 * gives access to each tab component and to the tab switcher. An AccountInfo value carries the
 * signed-in user's name and avatar, and a Zenject placeholder factory creates instances.
 */
using System;
using Newtonsoft.Json;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenView : IView
    {
        /// <summary>
        /// Zenject placeholder factory; its Create returns whatever implementation the container
        /// binds for IHomeScreenView.
        /// </summary>
        public class Factory:PlaceholderFactory<IHomeScreenView>{}

        /// <summary>
        /// Two accounts are equal when the usernames match and the avatar objects are equal. The
        /// avatar is left out of JSON, so serialised account info holds the username only.
        /// </summary>
        public struct AccountInfo : IEquatable<AccountInfo>
        {
            public string Username { get; set; }
            [JsonIgnore]
            public Texture2D Avatar { get; set; }

            public bool Equals(AccountInfo other)
            {
                return Username == other.Username && Equals(Avatar, other.Avatar);
            }

            public override bool Equals(object obj)
            {
                return obj is AccountInfo other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Username, Avatar);
            }
        }
        
        public event Action SignInButtonPressed;
        public event Action SignOutButtonPressed;
        public event Action NewButtonPressed;
        public event Action OpenButtonPressed;
        public event Action HelpButtonPressed;
        public event Action ForumButtonPressed;
        public event Action TutorialButtonPressed;
        public event Action FeedbackButtonPressed;
        public event Action BackButtonPressed;
        public event Action ForwardButtonPressed;
        public event Action CloseButtonPressed;
        public event Action StudioLogoImagePressed;
        /// <summary>
        /// Nullable, so the view can be given no account at all rather than an empty AccountInfo.
        /// </summary>
        public AccountInfo? SignedInUser { get; set; }
        
        public HomeScreenBackButtonMode BackButtonMode { get; set; }

        public bool IsFirstLaunch { get; set; }

        public bool IsEarlyAccess { get; set; }

        public bool ShowBlockingOverlay { get; set; }

        public IHomeScreenHomeTabViewComponent HomeTab { get; }
        public IHomeScreenGalleryTabViewComponent GalleryTab { get; }
        public IHomeScreenMyStudioAndMyLikesTabViewComponent MyStudioAndMyLikesTab { get; }
        public IHomeScreenModelDetailsTabViewComponent ModelDetailsTab { get; }
        
        public IHomeScreenLEGOSetDetailsTabViewComponent LEGOSetDetailsTab { get; }
        public IHomeScreenLEGOSetsTabViewComponent LEGOSetsTab { get; }
        
        public ITabViewComponent<HomeScreenTab> TabView { get; }

        public IObservableValue<bool> DisplayOnStart { get; }
    }
}
