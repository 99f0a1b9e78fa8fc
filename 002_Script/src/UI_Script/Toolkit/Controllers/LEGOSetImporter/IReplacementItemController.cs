/*
 * Contract for a replacement item controller that a Zenject factory builds from its view
 * component. It exposes the chosen replacement part as an observable, nullable value.
 */
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Studio.Common.Observables;
using Zenject;

namespace UI_Script.Toolkit.Controllers.LEGOSetImporter
{
        public interface IReplacementItemController
        {
                public class Factory : PlaceholderFactory<IReplacementItemViewComponent, IReplacementItemController>
                {
                        
                }
                
                public IObservableValue<PartItemData?> SelectedReplacement { get; }
        }
}
