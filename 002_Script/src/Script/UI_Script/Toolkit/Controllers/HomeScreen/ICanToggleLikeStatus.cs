using Studio.DataModel.BackendData;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// Shows a gallery model whose like the user can toggle; the override shows the new state until
    /// the backend has it.
    /// </summary>
    public interface ICanToggleLikeStatus
    {
        public GalleryModel ModelInfo { get; }

        public bool? OverrideDisplayAsLiked { get; set; }

        public void UpdateViewFromModelLikeStatus();
    }
}
