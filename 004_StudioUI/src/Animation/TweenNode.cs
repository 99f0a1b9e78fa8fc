namespace Studio.UI.Animation
{
    /// <summary>
    /// A part of a tween: how long it lasts and what it shows at a time.
    /// </summary>
    internal abstract class TweenNode
    {
        public abstract float Duration { get; }

        public abstract void Apply(float time);
    }
}
