namespace Studio.UI.Components
{
    /// <summary>
    /// A list of item views, one for each item made, in the order made.
    /// </summary>
    public interface IListViewComponent<TData, TItem>
    {
        TItem CreateItem(TData data = default);

        void ClearItems();

        void RemoveItem(TItem item);

        void RemoveRange(int index, int count);
    }
}
