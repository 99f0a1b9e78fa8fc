/*
 * Declares a presenter that reports either a cancellation or a submitted dictionary of part info
 * keyed by string.
 */
using System;
using System.Collections.Generic;
using Script.Services.LEGOSetImport;
using Zenject;

namespace Studio.Presentation.UI.Presenters
{
    public interface ILEGOSetPartReplacePresenter
    {
        event Action Cancelled;
        event Action<Dictionary<string, LEGOSetPartInfo>> Submitted;

        /// <summary>
        /// Create takes the part info list first and the string list second, following the generic
        /// argument order.
        /// </summary>
        public class Factory : PlaceholderFactory<IReadOnlyList<LEGOSetPartInfo>, IReadOnlyList<string>, ILEGOSetPartReplacePresenter>
        {
        }
    }
}
