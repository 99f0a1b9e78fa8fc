/*
 * Contract for the LEGO set details tab. It exposes an image slide show, an instruction-link list
 * and a virtualised part list as child components. A settable Data value carries the set's summary
 * figures, and two events report which import button was clicked. The nested data type has value
 * equality, so two snapshots with the same figures compare equal and hash alike.
 */
using System;
using Studio.UI.Components;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenLEGOSetDetailsTabViewComponent
    {
        public ISlideShowViewComponent<ImageSlideData> ModelImageSlideShow { get; }
        public IListViewComponent<ImageSlideData, IImageSlideViewComponent> InstructionLinkList { get; }
        public IVirtualListViewComponent<ILEGOSetPartListItemViewComponent> PartList { get; }

        public InitializationData Data { get; set; }

        public event Action ImportAsPartsButtonClicked;
        public event Action ImportAsPaletteButtonClicked;

        /// <summary>
        /// Value equality covers every property, and ToString gives the property values as JSON for
        /// logging or comparison output.
        /// </summary>
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public string SetNumber { get; set; }
            public int YearReleased { get; set; }
            public float WeightInGrams { get; set; }
            /// <summary>
            /// Excluded only from the JSON written by ToString; the dimensions still take part in
            /// Equals and GetHashCode.
            /// </summary>
            [Newtonsoft.Json.JsonIgnore]
            public Vector3 DimensionsInCm { get; set; }
            public int SetCount { get; set; }
            public int PartCount { get; set; }
            public int MinifigureCount { get; set; }
            public int TotalLotCount { get; set; }
            public int LotCountNotInStudio { get; set; }
            public bool EnableImport { get; set; }

            /// <summary>
            /// Strings compare by value, with null equal to null. WeightInGrams is compared exactly
            /// with ==, and DimensionsInCm uses Vector3's own == operator.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Name == other.Name && SetNumber == other.SetNumber && YearReleased == other.YearReleased && WeightInGrams == other.WeightInGrams && DimensionsInCm == other.DimensionsInCm && SetCount == other.SetCount && PartCount == other.PartCount && MinifigureCount == other.MinifigureCount && TotalLotCount == other.TotalLotCount && LotCountNotInStudio == other.LotCountNotInStudio && EnableImport == other.EnableImport;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Adds the same eleven fields that Equals compares, so equal values give equal
                // hashes.
                var hashCode = new HashCode();
                hashCode.Add(Name);
                hashCode.Add(SetNumber);
                hashCode.Add(YearReleased);
                hashCode.Add(WeightInGrams);
                hashCode.Add(DimensionsInCm);
                hashCode.Add(SetCount);
                hashCode.Add(PartCount);
                hashCode.Add(MinifigureCount);
                hashCode.Add(TotalLotCount);
                hashCode.Add(LotCountNotInStudio);
                hashCode.Add(EnableImport);
                return hashCode.ToHashCode();
            }

            public override string ToString()
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(this);
            }
        }
    }
}
