// Stand-in for Infohazard.Core's Expandable attribute: an editor-only inspector hint with no run-time effect.
using System;

namespace Infohazard.Core
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ExpandableAttribute : Attribute
    {
        public ExpandableAttribute(bool alwaysExpanded = false, string saveLocation = null, bool showNewButton = true,
            bool showChildProperties = false, Type interfaceType = null)
        {
        }
    }
}
