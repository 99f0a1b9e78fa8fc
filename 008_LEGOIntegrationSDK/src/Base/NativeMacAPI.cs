namespace LEGO.IntegrationSDK.Base
{
    /// <summary>
    /// Desktop macOS: the device locale comes from the system language, as on Windows.
    /// </summary>
    public class NativeMacAPI : NativeWindowsAPI
    {
    }
}
