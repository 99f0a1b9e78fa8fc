using System;
using System.Collections.Generic;
using Studio.Common.Observables;
using Studio.Framework;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Dropdown;
using Studio.UI.Extensions;
using Studio.UI.Utility;
using Studio.UI.Utility.Font;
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
    
    
    /// <summary>
    /// Data for a brick part; equality uses designID alone, so parts with the same design but
    /// different colors count as equal.
    /// </summary>
    public struct PartItemData
    {
        public string designID;
        public string name;
        public string numberOfStuds;
        public string colorName;
        public uint color;

        /// <summary>
        /// Does not override object.Equals or GetHashCode, so hashing and default comparers still
        /// use every field.
        /// </summary>
        public bool Equals(PartItemData other)
        {
            return designID == other.designID;
        }
    }
}
