/*
 * Contract for a critical-notification popup: it exposes its view and an update request event. The
 * Zenject factory builds one from a notification and a flag saying more notifications remain.
 */
#nullable enable
using System;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers
{
    public interface ICriticalNotificationController
    {
        ICriticalNotificationPopupView View { get; }
        event Action UpdateRequested;

        public struct InitializationData
        {
            public CriticalNotification Notification { get; set; }
            public bool HasMoreNotifications { get; set; }
        }

        public class Factory : PlaceholderFactory<InitializationData, ICriticalNotificationController>
        {
        }
    }
}
