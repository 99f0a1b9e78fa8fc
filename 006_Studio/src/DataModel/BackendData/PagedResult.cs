namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One page of a list and the size of the whole list.
    /// </summary>
    public class PagedResult<T>
    {
        public T[] Items { get; set; }

        public int TotalCount { get; set; }
    }
}
