/*
 * Declares a presenter whose Zenject placeholder factory builds it from one string argument.
 */
using Zenject;

namespace Studio.Presentation.UI.Presenters
{
    public interface ILEGOSetImportSuccessPresenter
    {
        public class Factory : PlaceholderFactory<string, ILEGOSetImportSuccessPresenter>
        {
        }
    }
}
