/*
 * Data contract for one row of a LEGO set's part list. Each row carries a part number, name,
 * colour id, thumbnail, quantity, whether Studio has the part, and a catalog link.
 */
using System;
using Studio.UI;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface ILEGOSetPartListItemViewComponent : IDataViewComponent<ILEGOSetPartListItemViewComponent.InitializationData>
    {
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string PartNumber { get; set; }
            public string PartName { get; set; }
            public int BLColorID { get; set; }
            public Texture2D Thumbnail { get; set; }
            public int Quantity { get; set; }
            public bool ExistsInStudio { get; set; }
            public string CatalogURL { get; set; }

            public bool Equals(InitializationData other)
            {
                // BLColorID is left out of both Equals and GetHashCode, so two rows that differ
                // only in colour id compare equal. The thumbnail is compared by object equality.
                return PartNumber == other.PartNumber && PartName == other.PartName && Equals(Thumbnail, other.Thumbnail) && Quantity == other.Quantity && ExistsInStudio == other.ExistsInStudio && CatalogURL == other.CatalogURL;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(PartNumber, PartName, Thumbnail, Quantity, ExistsInStudio, CatalogURL);
            }
        }
    }
}
