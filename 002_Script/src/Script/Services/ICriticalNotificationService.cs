/*
 * Loads critical notifications asynchronously as a list and dismisses a given notification.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;

namespace Script.Services
{
    public interface ICriticalNotificationService
    {
        UniTask<List<CriticalNotification>> LoadCriticalNotificationsAsync();
        void DismissCriticalNotification(CriticalNotification notification);
    }
}
