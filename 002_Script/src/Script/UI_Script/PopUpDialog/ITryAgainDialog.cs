using System;

namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// A dialog that asks whether to try again; Submitted gets the answer.
    /// </summary>
    public interface ITryAgainDialog
    {
        event Action<bool> Submitted;

        public struct InitializationData
        {
            public string Title { get; set; }

            public string Content { get; set; }
        }

        public class Factory : Zenject.PlaceholderFactory<InitializationData, ITryAgainDialog>
        {
        }
    }
}
