using Zenject;

namespace Script.Bucket
{
    /// <summary>
    /// Zenject factory that makes a palette around a root bucket.
    /// </summary>
    public class BrickPalette_Factory : PlaceholderFactory<global::Bucket, BrickPaletteInitializationData, BrickPalette>
    {
    }
}
