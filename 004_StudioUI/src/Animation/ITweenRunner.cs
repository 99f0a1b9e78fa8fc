using System;

namespace Studio.UI.Animation
{
    /// <summary>
    /// Advances running tweens once a frame.
    /// </summary>
    public interface ITweenRunner
    {
        /// <summary>
        /// Calls advance with each frame's time step until it returns false.
        /// </summary>
        void Run(Func<float, bool> advance);
    }
}
