namespace Studio.Connectivity
{
    /// <summary>
    /// The modifier keys held down, as connectivity handling reads them.
    /// </summary>
    public interface IConnectivityInput
    {
        bool IsShiftPressed();

        bool IsCmdPressed();

        bool IsCtrlPressed();
    }
}
