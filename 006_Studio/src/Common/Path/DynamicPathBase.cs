using UnityEngine;

namespace Studio.Common.Path
{
    /// <summary>
    /// A path asset that resolves its value at run time.
    /// </summary>
    public abstract class DynamicPathBase : ScriptableObject
    {
        protected static bool IsMac => UnityEngine.Application.platform == RuntimePlatform.OSXPlayer ||
                                       UnityEngine.Application.platform == RuntimePlatform.OSXEditor;

        public abstract string Path { get; }

        public virtual void ReInitialize()
        {
        }
    }
}
