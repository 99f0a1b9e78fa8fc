/*
 * Mirrors one replacement item view's selection into an observable value. Initialize first seeds
 * SelectedReplacement from the view's initial data, then forwards each later selection from the
 * view, which notifies anyone listening to SelectedReplacement.
 */
using System;
using Studio.Common.Observables;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    public class ReplacementItemController : IReplacementItemController, IInitializable, IDisposable
    {
        private IReplacementItemViewComponent _viewComponent;

        public IObservableValue<PartItemData?> SelectedReplacement { get; } = new ObservableValue<PartItemData?>();

        public ReplacementItemController(IReplacementItemViewComponent replacementItemViewComponent)
        {
            _viewComponent = replacementItemViewComponent;
        }

        [Inject]
        public void Initialize()
        {
            _viewComponent.SelectedReplacement.ValueChanged += HandleSelectedReplacementPart;
            // Seeded without raising ValueChanged, so listeners see only changes made after this
            // point.
            SelectedReplacement.SetValueWithoutNotify(_viewComponent.Data.ReplacementPart);
        }

        private void HandleSelectedReplacementPart(PartItemData? oldReplacePart, PartItemData? newReplacePart)
        {
            SelectedReplacement.Value = newReplacePart;
        }

        public void Dispose()
        {
            _viewComponent = null;
        }
    }
}
