/*
 * Answers connectivity code's modifier-key queries by reading the Shift, Command and Ctrl states
 * held by KeyboardShortCutManager.
 */
using Studio.Connectivity;

namespace Script.Supports
{
    public class KeyboardInputService : IConnectivityInput
    {
        public bool IsShiftPressed()
        {
            return KeyboardShortCutManager.IsShift;
        }

        public bool IsCmdPressed()
        {
            return KeyboardShortCutManager.IsCommand;
        }

        public bool IsCtrlPressed()
        {
            return KeyboardShortCutManager.IsCtrl;
        }
    }
}
