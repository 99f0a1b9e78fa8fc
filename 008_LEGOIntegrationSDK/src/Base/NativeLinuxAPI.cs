namespace LEGO.IntegrationSDK.Base
{
    /// <summary>
    /// Desktop Linux: the device locale comes from the system language, as on Windows.
    /// </summary>
    public class NativeLinuxAPI : NativeWindowsAPI
    {
    }
}
