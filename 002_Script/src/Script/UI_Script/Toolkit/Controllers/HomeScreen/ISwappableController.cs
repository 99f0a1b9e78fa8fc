namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// A controller whose view can be swapped, as virtual lists reuse their item views; null
    /// detaches it.
    /// </summary>
    public interface ISwappableController<TView>
    {
        public TView ViewComponent { get; set; }
    }
}
