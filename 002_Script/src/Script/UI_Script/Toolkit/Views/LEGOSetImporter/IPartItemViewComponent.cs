using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.UI;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    /// <summary>
    /// A part offered as a replacement: its image, number and description; a click selects it.
    /// </summary>
    public interface IPartItemViewComponent : IToolkitViewComponent
    {
        public PartItemData Data { get; }

        public event Action Selected;

        public UniTaskVoid InitializeImage(CancellationToken cancellationToken);
    }
}
