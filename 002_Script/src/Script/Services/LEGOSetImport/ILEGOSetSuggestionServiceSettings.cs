namespace Script.Services.LEGOSetImport
{
    public interface ILEGOSetSuggestionServiceSettings
    {
        int ChunkSize { get; }
        int WantedItemsToShow { get; }
        int CollectionItemsToShow { get; }
        int TotalItemsToShow { get; }
        /// <summary>
        /// The share of a set's parts the user must have for the set to count as complete.
        /// </summary>
        float MinPartNotMissingRatio { get; }
    }
}
