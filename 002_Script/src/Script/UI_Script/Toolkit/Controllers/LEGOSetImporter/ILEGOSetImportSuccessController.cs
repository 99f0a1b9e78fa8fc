/*
 * Its Zenject factory builds the import success controller from a set number string.
 */
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    public interface ILEGOSetImportSuccessController
    {
        public class Factory : PlaceholderFactory<string, ILEGOSetImportSuccessController>
        {
        }
    }
}
