// Stand-in for UnityEngine.UIElements.IVisualElementScheduledItem.
using System;

namespace UnityEngine.UIElements
{
    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }

        bool isActive { get; }

        void Resume();

        void Pause();

        IVisualElementScheduledItem StartingIn(long delayMs);

        IVisualElementScheduledItem Until(Func<bool> stopCondition);
    }
}
