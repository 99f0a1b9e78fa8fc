/*
 * Error troubleshooting view contract, created by a Zenject factory. It raises more-info and
 * submit events and lets callers await a boolean result.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.UI;
using Zenject;

namespace UI_Script.Toolkit.Views
{
        public interface IErrorTroubleshootingView : IView
        {
                public class Factory : PlaceholderFactory<IErrorTroubleshootingView>
                {
                }

                UniTask<bool> AwaitResultAsync();
                event Action MoreInfoPressed;
                event Action<bool> Submitted;
        }
}
