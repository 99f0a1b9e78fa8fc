/*
 * Callers await WaitUntilClosed on the consent dialog; instances come from a Zenject factory.
 */
using Cysharp.Threading.Tasks;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers
{
    public interface IUnityAnalyticsConsentController
    {
        UniTask WaitUntilClosed();
    
        public class Factory : PlaceholderFactory<IUnityAnalyticsConsentController> { }
    }
}
