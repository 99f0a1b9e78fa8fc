/*
 * Ties the slide view contract to image slide data under one injectable type.
 */
namespace Studio.UI.Components
{
    public interface IImageSlideViewComponent : ISlideViewComponent<ImageSlideData>
    {
    }
}
