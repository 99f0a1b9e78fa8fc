using System;

namespace Studio.UI.Utility
{
    /// <summary>
    /// Marks a field or property that VisualElementUtility.GetVisualElementReferences fills with the element of that
    /// name (the member's name unless one is given).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class VisualElementReferenceAttribute : Attribute
    {
        public VisualElementReferenceAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
