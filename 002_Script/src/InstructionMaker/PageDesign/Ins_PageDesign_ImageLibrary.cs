/*
 * Serves the built-in page-design images that Unity resources hold under a fixed prefix, and
 * caches per image name both the loaded texture and its PNG encoding. IsLibraryImageBytes asks
 * GetLibraryImageBytes for each library name, and that method calls LoadTexture, so the first
 * check fills both caches and later checks reuse them. ClearCache, which Dispose also runs,
 * empties both caches, so the next request loads and encodes again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InstructionMaker.PageDesign
{
    public class Ins_PageDesign_ImageLibrary : IIns_PageDesign_ImageLibrary, IDisposable
    {
        public const string FlipImageName = "ins-img-flip";
        public const string LibraryResourcePath = "InstructionMaker/";
        
        private readonly ITextureLoader _textureLoader;
        /// <summary>
        /// Keyed by the image name without the prefix. A null texture from the loader is stored
        /// too, so a missing resource is not asked for again until ClearCache.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _textureCache = new();
        /// <summary>
        /// Holds bytes only for names whose texture loaded, because a null texture returns before
        /// this cache is written.
        /// </summary>
        private readonly Dictionary<string, byte[]> _bytesCache = new();
        
        /// <summary>
        /// The names IsLibraryImageBytes checks; it holds only the flip image name.
        /// </summary>
        private static readonly string[] LibraryImageNames =
        {
            FlipImageName
        };
        
        public Ins_PageDesign_ImageLibrary() : this(new UnityResourcesTextureLoader()) { }
        
        public Ins_PageDesign_ImageLibrary(ITextureLoader textureLoader)
        {
            _textureLoader = textureLoader;
        }
        
        /// <summary>
        /// True when the bytes match the PNG encoding of any library image exactly, byte for byte.
        /// Names whose texture does not load are skipped.
        /// </summary>
        public bool IsLibraryImageBytes(byte[] imageBytes)
        {
            foreach (var libraryImageName in LibraryImageNames)
            {
                var libraryImageBytes = GetLibraryImageBytes(libraryImageName);
                if (libraryImageBytes != null && AreBytesEqual(imageBytes, libraryImageBytes))
                {
                    return true;
                }
            }
            
            return false;
        }
        
        public Texture2D LoadTexture(string imageName)
        {
            if (_textureCache.TryGetValue(imageName, out var cachedTexture))
            {
                return cachedTexture;
            }
            
            // The resource path is the prefix plus the name, so the flip image loads from
            // InstructionMaker/ins-img-flip.
            var texture = _textureLoader.Load(LibraryResourcePath + imageName);
            _textureCache[imageName] = texture;
            return texture;
        }
        
        public byte[] GetLibraryImageBytes(string imageName)
        {
            if (_bytesCache.TryGetValue(imageName, out var cachedBytes))
            {
                return cachedBytes;
            }
            
            var texture = LoadTexture(imageName);
            if (texture == null)
            {
                return null;
            }
            
            // Encoding runs once per name, and later calls return the same cached array.
            var bytes = texture.EncodeToPNG();
            _bytesCache[imageName] = bytes;
            return bytes;
        }
        
        public void ClearCache()
        {
            _textureCache.Clear();
            _bytesCache.Clear();
        }
        
        public void Dispose()
        {
            ClearCache();
        }
        
        /// <summary>
        /// Lengths are checked before the loop, so arrays of length 3 and 4 return false at once.
        /// </summary>
        private static bool AreBytesEqual(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }
            
            for (var i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            
            return true;
        }
    }
    
}
