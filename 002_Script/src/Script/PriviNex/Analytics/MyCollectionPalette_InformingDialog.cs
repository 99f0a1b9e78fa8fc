namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// The user chose to show the My Collection palette from the informing dialog.
    /// </summary>
    public class MyCollectionPalette_InformingDialog : IAnalyticsEvent
    {
        public string EventName => "MyCollectionPalette_InformingDialog";
    }
}
