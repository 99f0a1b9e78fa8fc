/*
 * Navigation surface that the home screen's tab and item controllers call back into. It switches
 * tabs, opens model and set details, starts a new file asynchronously, and inherits file opening
 * from IFileOpener. Its factory takes no arguments.
 */
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport.Categories;
using Studio.DataModel.BackendData;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenController : IFileOpener
    {
        public void GoToTutorial();
        public void GoToModelDetails(GalleryModel model);
        public void GoToLEGOSetDetails(LEGOSetQueryResultItem set);
        public void GoToLastMainTab();
        public UniTask CreateNewFile();
        public void GoToStaffPicks();
        public void GoToGallery();
        public void GoToLikedDesignsTab();
        public void GoToLEGOSetsTab();

        public class Factory : PlaceholderFactory<IHomeScreenController>
        {
        }
    }
}
