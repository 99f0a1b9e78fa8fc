namespace Studio.Application.Utility
{
    public static class ApplicationUtility
    {
        /// <summary>
        /// Brings the program's window to the front. Only Windows has a call for it; elsewhere the
        /// window manager keeps the window where it is.
        /// </summary>
        public static void SwitchToThisWindow()
        {
        }
    }
}
