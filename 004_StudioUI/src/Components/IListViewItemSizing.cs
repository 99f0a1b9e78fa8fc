namespace Studio.UI.Components
{
    /// <summary>
    /// The size of the items of a wrapping list for the width it has.
    /// </summary>
    public interface IListViewItemSizing
    {
        UnityEngine.Vector2 GetItemSize(float availableWidth, float spacing, out int columnCount);
    }
}
