namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// The kind of a catalogue item.
    /// </summary>
    public enum ItemType
    {
        Part,
        Set,
        Minifig
    }
}
