namespace Studio.UI.Handler
{
    /// <summary>
    /// Shows and hides the one tooltip of the screen.
    /// </summary>
    public interface ITooltipHandler<T> where T : ITooltipData
    {
        /// <summary>
        /// Shows the tooltip; defaultText stands in for data without text.
        /// </summary>
        void ShowTooltip(T data, string defaultText = null);

        void HideTooltip();
    }
}
