/*
 * Contracts for a page design image library that loads textures by name, returns or recognises
 * library image bytes and clears a cache, and for loading textures by resource path.
 */
using System;
using UnityEngine;

namespace InstructionMaker.PageDesign
{
        public interface IIns_PageDesign_ImageLibrary : IDisposable
        {
                bool IsLibraryImageBytes(byte[] imageBytes);
                Texture2D LoadTexture(string imageName);
                byte[] GetLibraryImageBytes(string imageName);
                void ClearCache();
        }
        
        public interface ITextureLoader
        {
                Texture2D Load(string resourcePath);
        }
}
