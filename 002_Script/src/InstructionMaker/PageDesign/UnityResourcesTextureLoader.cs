/*
 * Loads a Texture2D from Unity's Resources folders by path for the image library.
 */
using UnityEngine;

namespace InstructionMaker.PageDesign
{
    public class UnityResourcesTextureLoader : ITextureLoader
    {
        public Texture2D Load(string resourcePath)
        {
            return Resources.Load<Texture2D>(resourcePath);
        }
    }
}
