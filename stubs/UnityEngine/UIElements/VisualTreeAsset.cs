// Stand-in for UnityEngine.UIElements.VisualTreeAsset: a tree read from a .uxml file and cloned into new elements.
// An element's XML name is its type (UIElements types by name; others by "namespace.Name" or the XML namespace);
// attributes set the name, classes and public properties of the same name (kebab-case); "style" sets the lengths it
// gives in pixels ("left: 30px; width: 24px"), where the view file places an element.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : Object
    {
        const string k_EngineNamespace = "UnityEngine.UIElements";
        XElement _root;

        /// <summary>Stand-in only: reads a .uxml file, or returns null for other files (the Resources loader).</summary>
        internal static VisualTreeAsset LoadFromFileStandIn(string path)
        {
            if (!path.EndsWith(".uxml", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return new VisualTreeAsset { _root = XDocument.Load(path).Root, name = Path.GetFileNameWithoutExtension(path) };
        }

        public TemplateContainer Instantiate() => CloneTree();

        public TemplateContainer CloneTree()
        {
            var container = new TemplateContainer();
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            foreach (var child in _root.Elements())
            {
                var element = Create(child);
                if (element != null)
                {
                    target.Add(element);
                }
            }
        }

        static VisualElement Create(XElement xml)
        {
            var local = xml.Name.LocalName;
            // A Style element is dropped in this stub, so its style sheet is never applied. Unity
            // loads the referenced style sheet and adds it to the enclosing element's style
            // sheets.
            if (local == "Style")
            {
                return null;
            }

            var type = FindType(xml.Name.NamespaceName, local);
            if (type == null || !typeof(VisualElement).IsAssignableFrom(type))
            {
                throw new InvalidOperationException($"UXML: unknown element type '{xml.Name}'.");
            }

            var element = (VisualElement)Activator.CreateInstance(type);
            foreach (var attribute in xml.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    continue;
                }
                SetAttribute(element, attribute.Name.LocalName, attribute.Value);
            }
            foreach (var child in xml.Elements())
            {
                var childElement = Create(child);
                if (childElement != null)
                {
                    element.Add(childElement);
                }
            }
            return element;
        }

        static Type FindType(string xmlNamespace, string local)
        {
            var names = new List<string>();
            if (local.Contains('.'))
            {
                names.Add(local);
            }
            if (!string.IsNullOrEmpty(xmlNamespace))
            {
                names.Add(xmlNamespace + "." + local);
            }
            names.Add(k_EngineNamespace + "." + local);

            foreach (var fullName in names)
            {
                var type = typeof(VisualElement).Assembly.GetType(fullName);
                if (type != null)
                {
                    return type;
                }
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(fullName);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            return null;
        }

        static string CamelCase(string kebab) =>
            string.Concat(kebab.Split('-').Select((part, i) => i == 0 ? part : char.ToUpperInvariant(part[0]) + part.Substring(1)));

        static void SetStyle(IStyle style, string value)
        {
            foreach (var declaration in value.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = declaration.Split(':');
                var property = typeof(IStyle).GetProperty(CamelCase(parts[0].Trim()));
                // This stub applies only lengths written as plain numbers or in px. A percentage,
                // a keyword such as auto, a colour or any non-length property is skipped without
                // error, whereas Unity's inline style parsing applies them.
                if (parts.Length == 2 && property?.PropertyType == typeof(StyleLength)
                    && float.TryParse(parts[1].Trim().Replace("px", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out var pixels))
                {
                    property.SetValue(style, new StyleLength(pixels));
                }
            }
        }

        static void SetAttribute(VisualElement element, string attribute, string value)
        {
            switch (attribute)
            {
                case "name":
                    element.name = value;
                    return;
                case "class":
                    foreach (var cls in value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        element.AddToClassList(cls);
                    }
                    return;
                case "style":
                    SetStyle(element.style, value);
                    return;
                case "template":
                case "src":
                    return;
            }

            var propertyName = CamelCase(attribute);
            var property = element.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase) && p.CanWrite);
            if (property == null)
            {
                return;
            }

            var propertyType = property.PropertyType;
            object converted;
            if (propertyType == typeof(string))
            {
                converted = value;
            }
            else if (propertyType.IsEnum)
            {
                converted = Enum.Parse(propertyType, value.Replace("-", string.Empty), true);
            }
            else if (propertyType == typeof(IEnumerable<string>))
            {
                converted = value.Split(',').Select(s => s.Trim()).ToList();
            }
            else
            {
                converted = Convert.ChangeType(value, propertyType, CultureInfo.InvariantCulture);
            }

            // Values from the file do not notify, as when the engine builds the tree.
            if (converted is bool b && element is INotifyValueChanged<bool> boolField && property.Name == "value")
            {
                boolField.SetValueWithoutNotify(b);
            }
            else if (converted is string s && element is INotifyValueChanged<string> stringField && property.Name == "value")
            {
                stringField.SetValueWithoutNotify(s);
            }
            else
            {
                property.SetValue(element, converted);
            }
        }
    }
}
