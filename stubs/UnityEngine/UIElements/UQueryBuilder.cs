// Stand-in for UnityEngine.UIElements.UQueryBuilder<T>: the elements of a tree (the root included, depth first)
// of a type, with a name and a class.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement _root;
        readonly string _name;
        readonly string _className;

        public UQueryBuilder(VisualElement root, string name, string className)
        {
            _root = root;
            _name = name;
            _className = className;
        }

        public List<T> ToList()
        {
            var list = new List<T>();
            if (_root != null)
            {
                Collect(_root, list);
            }
            return list;
        }

        void Collect(VisualElement element, List<T> list)
        {
            if (element is T t && (_name == null || element.name == _name) && (_className == null || element.ClassListContains(_className)))
            {
                list.Add(t);
            }
            foreach (var child in element.hierarchy.Children())
            {
                Collect(child, list);
            }
        }

        public T First()
        {
            var list = ToList();
            return list.Count > 0 ? list[0] : null;
        }

        public void ForEach(Action<T> funcCall)
        {
            foreach (var element in ToList())
            {
                funcCall(element);
            }
        }
    }
}
