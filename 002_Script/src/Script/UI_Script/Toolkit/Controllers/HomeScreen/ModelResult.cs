using System.Collections.Generic;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// The pages of models a request got, by page number, and the size of the whole list.
    /// </summary>
    public class ModelResult<T>
    {
        public int TotalCount { get; set; }

        public Dictionary<int, T[]> ModelPages { get; set; }
    }
}
