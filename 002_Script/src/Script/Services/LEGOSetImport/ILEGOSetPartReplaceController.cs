/*
 * Declares a part-replace controller contract: a Zenject factory builds it from set part infos and
 * a list of strings, and it reports either a cancel or a submitted dictionary keyed by string.
 */
using System;
using System.Collections.Generic;
using Zenject;

namespace Script.Services.LEGOSetImport
{
    public interface ILEGOSetPartReplaceController
    {
        public class Factory : PlaceholderFactory<IReadOnlyList<LEGOSetPartInfo>, IReadOnlyList<string>, ILEGOSetPartReplaceController>
        {
        }

        event Action Cancelled;

        event Action<Dictionary<string, LEGOSetPartInfo>> Submitted;
    }
}
