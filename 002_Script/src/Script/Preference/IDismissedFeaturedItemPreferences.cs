using System;

namespace Script.Preference
{
    /// <summary>
    /// Remembers which featured items the user dismissed, keyed by item name.
    /// </summary>
    public interface IDismissedFeaturedItemPreferences
    {
        /// <summary>
        /// Gets if the given item has been dismissed.
        /// </summary>
        /// <param name="itemName">The name to check</param>
        /// <returns>Is the item dismissed?</returns>
        bool IsDismissed(string itemName);
        
        /// <summary>
        /// Dismisses the given item.
        /// </summary>
        /// <param name="itemName">The name to dismiss</param>
        void Dismiss(string itemName);

        /// <summary>
        /// Raised when an item is dismissed.
        /// </summary>
        event Action<string> ItemDismissed;
    }
}
