/*
 * Mutable record for one flattened inventory line, with value equality over all twelve properties,
 * Quantity and the URLs included.
 */
using System;
using Studio.DataModel.BackendData;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetPartInfo : IEquatable<LEGOSetPartInfo>
    {
        public string BLItemNumber { get; set; }
        public string LDrawItemNumber { get; set; }
        public string PartDescription { get; set; }
        public ItemType ItemType { get; set; }
        public bool IsSticker { get; set; }
        public int Quantity { get; set; }
        public string ColorName { get; set; }
        public int BLColorID { get; set; }
        public int LDrawColorID { get; set; }
        public string ImageURL { get; set; }
        public string CatalogURL { get; set; }
        public bool IsUndetermined { get; set; }

        /// <summary>
        /// Because Quantity is compared, two entries for the same part in the same colour differ
        /// whenever their counts differ.
        /// </summary>
        public bool Equals(LEGOSetPartInfo other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return BLItemNumber == other.BLItemNumber
                && LDrawItemNumber == other.LDrawItemNumber
                && PartDescription == other.PartDescription
                && ItemType == other.ItemType
                && IsSticker == other.IsSticker
                && Quantity == other.Quantity
                && ColorName == other.ColorName
                && BLColorID == other.BLColorID
                && LDrawColorID == other.LDrawColorID
                && ImageURL == other.ImageURL
                && CatalogURL == other.CatalogURL
                && IsUndetermined == other.IsUndetermined;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // An exact type match is required, so a derived instance never equals a base one.
            if (obj.GetType() != GetType())
                return false;

            return Equals((LEGOSetPartInfo)obj);
        }

        /// <summary>
        /// Hashes the same fields Equals compares, so equal entries hash alike. Since Quantity is
        /// changed during flattening, an entry's hash changes if it is altered after being stored
        /// in a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(BLItemNumber);
            hash.Add(LDrawItemNumber);
            hash.Add(PartDescription);
            hash.Add(ItemType);
            hash.Add(IsSticker);
            hash.Add(Quantity);
            hash.Add(ColorName);
            hash.Add(BLColorID);
            hash.Add(LDrawColorID);
            hash.Add(ImageURL);
            hash.Add(CatalogURL);
            hash.Add(IsUndetermined);

            return hash.ToHashCode();
        }
    }
}
