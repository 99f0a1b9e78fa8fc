// Stand-in for the engine's DefaultExecutionOrder: lower order runs first in Awake/OnEnable/Start/Update batches.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrderAttribute : Attribute
    {
        public DefaultExecutionOrderAttribute(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }
}
