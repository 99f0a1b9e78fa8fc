/*
 * Exposes the replacement part selected in one item view, or null if none; the factory builds one
 * controller per view component.
 */
#nullable enable
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Studio.Common.Observables;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    public interface IReplacementItemController
    {
        IObservableValue<PartItemData?> SelectedReplacement { get; }
        
        public class Factory : PlaceholderFactory<IReplacementItemViewComponent, IReplacementItemController>
        {
        }
    }
}
