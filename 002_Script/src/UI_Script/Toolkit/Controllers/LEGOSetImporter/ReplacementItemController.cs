/*
 * Copies the replacement chosen in one replacement item's view into an observable that the
 * presenter listens to.
 */
using System;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Studio.Common.Observables;
using UnityEngine;
using Zenject;

namespace UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    public class ReplacementItemController : IReplacementItemController, IInitializable, IDisposable
    {
        public IObservableValue<PartItemData?> SelectedReplacement { get; } = new ObservableValue<PartItemData?>();

        private IReplacementItemViewComponent _viewComponent;
        
        public ReplacementItemController(IReplacementItemViewComponent replacementItemViewComponent)
        {
            _viewComponent = replacementItemViewComponent;
        }

        [Inject]
        public void Initialize()
        {
            _viewComponent.SelectedReplacement.ValueChanged += HandleSelectedReplacementPart;
            // The value is seeded from the view's initial replacement without notifying, so
            // setting the starting choice fires no ValueChanged listeners.
            SelectedReplacement.SetValueWithoutNotify(_viewComponent.Data.ReplacementPart);
        }

        private void HandleSelectedReplacementPart(PartItemData? oldReplacePart, PartItemData? newReplacePart)
        {
            // Every later choice made in the view, including null, is forwarded with notification.
            SelectedReplacement.Value = newReplacePart;
        }

        public void Dispose()
        {
            _viewComponent = null;
        }
    }
}
