namespace Studio.PreferencesFramework
{
    /// <summary>
    /// A group of settings read and written together as one data value.
    /// </summary>
    public interface IPreferences<TData>
    {
        TData Data { get; set; }

        TData DefaultData { get; }

        string Key { get; }
    }
}
