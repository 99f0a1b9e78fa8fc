using System.Collections.Generic;

namespace Script.Services.LEGOSetImport.Categories
{
    /// <summary>
    /// One page of a set list and how many sets the list holds.
    /// </summary>
    public class LEGOSetQueryResult
    {
        public int TotalResults { get; set; }

        public List<LEGOSetQueryResultItem> Results { get; set; }
    }
}
