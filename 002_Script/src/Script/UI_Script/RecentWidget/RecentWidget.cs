using UnityEngine;

namespace Script.UI_Script.RecentWidget
{
    /// <summary>
    /// The window of recently used parts that GameWorld opens unless its preferences hide it; one at
    /// a time.
    /// </summary>
    public class RecentWidget : MonoBehaviour
    {
        public static RecentWidget Current { get; private set; }

        private void Awake()
        {
            Current = this;
        }

        private void OnDestroy()
        {
            if (Current == this)
            {
                Current = null;
            }
        }
    }
}
