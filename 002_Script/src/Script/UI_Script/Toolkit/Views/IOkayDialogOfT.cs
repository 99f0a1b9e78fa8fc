using System;
using Studio.UI;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A dialog with an okay button that reports its result once, before it closes.
    /// </summary>
    public interface IOkayDialog<TSubmit> : IView
    {
        event Action<TSubmit> Submitted;
    }
}
