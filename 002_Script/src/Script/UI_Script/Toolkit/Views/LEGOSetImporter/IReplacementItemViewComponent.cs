/*
 * Declares a view component that shows one missing part next to its chosen replacement and exposes
 * that choice as an observable. Its InitializationData bundles the missing part, the optional
 * current replacement and the two candidate arrays. It also defines value equality so data lists
 * can compare items, and a JSON text form for logging.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    public interface IReplacementItemViewComponent : IToolkitViewComponent, IDataViewComponent<IReplacementItemViewComponent.InitializationData>
    {
        IObservableValue<PartItemData?> SelectedReplacement { get; }

        public struct InitializationData : IEquatable<InitializationData>
        {
            public PartItemData MissingPart { get; set; }
            public PartItemData? ReplacementPart { get; set; }
            public PartItemData[] SuggestedReplacements { get; set; }
            public PartItemData[] AllCustomParts { get; set; }

            /// <summary>
            /// Two instances are equal only when the missing part, the nullable replacement and
            /// both arrays match. The arrays are compared element by element with SequenceEqual,
            /// not by reference.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                if(MissingPart.Equals(other.MissingPart))
                {
                    if(ReplacementPart.Equals(other.ReplacementPart) && SuggestedReplacements.SequenceEqual(other.SuggestedReplacements))
                    {
                        return AllCustomParts.SequenceEqual(other.AllCustomParts);
                    }
                }

                return false;
            }
            
            public override bool Equals(object obj)
            {
                if(obj is InitializationData initializationData)
                {
                    return Equals(initializationData);
                }

                return false;
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(MissingPart, ReplacementPart, SuggestedReplacements, AllCustomParts);
            }

            /// <summary>
            /// Serializes the struct to JSON with Newtonsoft, so the text shows every property,
            /// including the nested part data.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
    }
}
