using System;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One part the user owns; equal items have the same number, colour and quantity.
    /// </summary>
    public class MyPartsItem
    {
        public string ItemNumber { get; set; }

        public int Color { get; set; }

        public int Quantity { get; set; }

        public override bool Equals(object obj)
        {
            return obj is MyPartsItem other && ItemNumber == other.ItemNumber && Color == other.Color && Quantity == other.Quantity;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ItemNumber, Color, Quantity);
        }
    }
}
