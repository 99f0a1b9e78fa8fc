using System;
using System.Reflection;
using UnityEngine.UIElements;

namespace Studio.UI.Utility
{
    public static class VisualElementUtility
    {
        private const BindingFlags k_Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Fills each [VisualElementReference] field and property of obj with the element of its name and type under
        /// root; a missing element is an error.
        /// </summary>
        public static void GetVisualElementReferences(this object obj, VisualElement root)
        {
            for (var type = obj.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(k_Members | BindingFlags.DeclaredOnly))
                {
                    var attribute = field.GetCustomAttribute<VisualElementReferenceAttribute>();
                    if (attribute != null)
                    {
                        field.SetValue(obj, Find(root, ElementName(attribute, field.Name), field.FieldType));
                    }
                }

                foreach (var property in type.GetProperties(k_Members | BindingFlags.DeclaredOnly))
                {
                    var attribute = property.GetCustomAttribute<VisualElementReferenceAttribute>();
                    if (attribute != null)
                    {
                        property.SetValue(obj, Find(root, ElementName(attribute, property.Name), property.PropertyType));
                    }
                }
            }
        }

        private static string ElementName(VisualElementReferenceAttribute attribute, string memberName)
        {
            if (!string.IsNullOrEmpty(attribute.Name))
            {
                return attribute.Name;
            }

            // [field: VisualElementReference] marks the backing field "<Name>k__BackingField" of a property.
            return memberName.StartsWith("<") ? memberName.Substring(1, memberName.IndexOf('>') - 1) : memberName;
        }

        private static VisualElement Find(VisualElement root, string name, Type type)
        {
            foreach (var element in root.Query(name).ToList())
            {
                if (type.IsInstanceOfType(element))
                {
                    return element;
                }
            }

            throw new InvalidOperationException($"No {type.Name} named '{name}' in the view.");
        }

        /// <summary>
        /// Adds the class when contains is true and removes it otherwise; a null class is left alone.
        /// </summary>
        public static void SetContainsClass(this VisualElement ve, string className, bool contains)
        {
            if (className != null)
            {
                ve.EnableInClassList(className, contains);
            }
        }

        public const string DefaultLinkColor = "#40a0ff";

        /// <summary>
        /// The rich-text tags that open a link to url, coloured and underlined; the text after them is closed with
        /// "&lt;/u&gt;&lt;/color&gt;&lt;/link&gt;".
        /// </summary>
        public static string FormatLabelLinkOpeningTag(string url, string color = null)
        {
            return $"<link=\"{url}\"><color={color ?? DefaultLinkColor}><u>";
        }

        /// <summary>
        /// The scroll views inside this one stop taking the mouse wheel, so it scrolls this one.
        /// </summary>
        public static void DisallowChildScrolling(this ScrollView scrollView)
        {
            foreach (var child in scrollView.Query<ScrollView>().ToList())
            {
                if (child != scrollView)
                {
                    child.mouseWheelScrollSize = 0;
                }
            }
        }
    }
}
