using System.Collections.Generic;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A named list of catalogue items to buy, and how many parts could not be listed.
    /// </summary>
    public class WantedList
    {
        public string Name { get; set; }

        public int NumberOfUnknownItems { get; set; }

        public List<WantedItem> Items { get; set; } = new List<WantedItem>();
    }
}
