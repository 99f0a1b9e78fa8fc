/*
 * Holds the sort, completeness and text filters for one set query. Equality covers all four
 * fields, and the hash is built from the same fields with the enums cast to int.
 */
using Studio.BFF.Model;

namespace Script.Services.LEGOSetImport.Categories
{
    public struct LEGOSetQueryParameters : System.IEquatable<LEGOSetQueryParameters>
    {
        public LEGOSetSortTypeDTO SortType;
        public SortOrderDTO SortOrder;
        /// <summary>
        /// When true, categories send the configured minimum part ratio instead of 0.
        /// </summary>
        public bool CompleteFilter;
        public string TextFilter;
        
        public bool Equals(LEGOSetQueryParameters other)
        {
            return SortType == other.SortType && SortOrder == other.SortOrder && CompleteFilter == other.CompleteFilter && TextFilter == other.TextFilter;
        }

        public override bool Equals(object obj)
        {
            return obj is LEGOSetQueryParameters other && Equals(other);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine((int)SortType, (int)SortOrder, CompleteFilter, TextFilter);
        }
    }
}
