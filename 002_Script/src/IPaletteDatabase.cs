using System.Collections.Generic;

/// <summary>
/// Holds every brick palette: the fixed built-in ones plus user palettes, which are all listed in
/// Palettes.
/// </summary>
public interface IPaletteDatabase
{
        BrickPalette MasterPalette { get; }     // Master color palette containing all possible bricks
        BrickPalette Recent { get; }      // all recent used bricks
        BrickPalette CustomParts { get; }
        BrickPalette RedDataParts { get; }
        BrickPalette OfficialParts { get; }
        BrickPalette NewParts { get; }
        BrickPalette MyCollection { get; }
        ICollection<BrickPalette> Palettes { get; }  // Collection of all palettes in this database
        BrickPalette ActiveBuildingPalette { get; set; }
        BrickPalette HiddenParts { get; }
        /// <summary>
        /// Raised when palettes change; NotifyPaletteDataBaseChanged raises it on request.
        /// </summary>
        event VoidDelegate OnPaletteDataBaseChanged;
        void RemoveCachedMyCollectionPaletteFile();
        void RemoveMyCollectionPalette();

        /// <summary>
        /// Add or update palette with a list of parts.
        /// </summary>
        /// <param name="myPartsList"> A list of parts should be added into My Collection Palette </param>
        void CreateOrUpdateMyPartsPalette(List<BucketItem> myPartsList);

        /// <summary>
        /// True when no palette uses the given name yet; check this before CreateNewPalette or
        /// RenamePalette.
        /// </summary>
        bool IsNewPaletteName(string newName);
        /// <summary>
        /// makeToReady defaults to true, so the palette is returned prepared for use unless the
        /// caller passes false.
        /// </summary>
        BrickPalette GetPalette(string bucketName, bool makeToReady = true);
        void RenamePalette(BrickPalette palette, string newName);
        void WriteFolderToLocal();
        void LoadNewPartsPalette();                 // load NewParts palette
        
        /// <summary>
        /// Create a new empty palette and add it to PaletteDatabase
        /// </summary>
        /// <param name="newName"> Bucket name of the palette </param>
        BrickPalette CreateNewPalette(string newName);
        /// <summary>
        /// setIndex defaults to true.
        /// </summary>
        void AddPalette(BrickPalette newPalette, bool setIndex = true);

        /// <summary>
        /// Remove palette from data base
        /// </summary>
        /// <param name="palette"></param>
        void RemovePalette(BrickPalette palette);

        // Custom palette stuff
        void LoadHiddenPartsPalette();
        void LoadCustomPartsPalette();
        void LoadRedDataPartsPalette();

        // hidden stuff
        void HidePartFromMasterPalette(BucketItem item);
        /// <summary>
        /// The hidden-parts methods take either a single item or a palette and bucket; the Remove
        /// overloads mirror the Hide overloads.
        /// </summary>
        void HidePartFromMasterPalette(BrickPalette palette, Bucket bucket);
        void NotifyPaletteDataBaseChanged();
        void RemovePartFromHiddenPalette(BucketItem item);
        void RemovePartFromHiddenPalette(BrickPalette palette, Bucket bucket);
}
