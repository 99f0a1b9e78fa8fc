using System;

namespace Studio.View.Overlay
{
    /// <summary>
    /// One showing of a shadow backdrop; Dispose hides it.
    /// </summary>
    public interface IOverlayShadow : IDisposable
    {
    }
}
