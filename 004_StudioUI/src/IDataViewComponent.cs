namespace Studio.UI
{
    /// <summary>
    /// A view part that shows one piece of data; setting it redraws the part.
    /// </summary>
    public interface IDataViewComponent<T>
    {
        T Data { get; set; }
    }
}
