namespace Studio.Common.Path
{
    /// <summary>
    /// The engine's temporary cache folder.
    /// </summary>
    public class UnityTemporaryCachePath : DynamicPathBase
    {
        public override string Path => UnityEngine.Application.temporaryCachePath;
    }
}
