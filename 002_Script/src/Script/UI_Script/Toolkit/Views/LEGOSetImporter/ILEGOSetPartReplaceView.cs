/*
 * Contract for the view that lists part replacements during a set import. The controller fills
 * Replacements, drives IsLoading, passes in sticker part IDs and can show a note about parts of
 * undetermined type. It hears the replace and cancel actions through events, and the Zenject
 * factory creates the view without arguments.
 */
using System;
using System.Collections.Generic;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Dropdown;
using Studio.UI.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
   
    public interface ILEGOSetPartReplaceView : IView
    {
        IListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent> Replacements { get; }
        IObservableValue<bool> IsLoading { get; set; }
        
        event Action ReplacePartsButtonPressed;
        event Action Cancelled;
        void HandleStickers(IReadOnlyList<string> stickerPartIDs);
        void DisplayUndeterminedTypePartsNote();
        
        
        public class Factory : PlaceholderFactory<ILEGOSetPartReplaceView>{}
    }
}
