/*
 * Wraps a raw window handle as an IWin32Window for Windows Forms calls.
 */
using System;
using System.Windows.Forms;

namespace SFB
{
    public class WindowWrapper : IWin32Window
    {
        IntPtr _hwnd;

        public WindowWrapper(IntPtr handle) => _hwnd = handle;

        public IntPtr Handle => _hwnd;
    }
}
