/*
 * Lists the operating system kinds the code tells apart: MacOS, Win32 and Win64.
 */
namespace Script.Services.Info
{
    public enum OSType
    {
        MacOS,
        Win32,
        Win64
    }
}
