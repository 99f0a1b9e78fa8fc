// Stand-in machinery (no engine counterpart): Instantiate's copy of objects and GameObject hierarchies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        // Copies original. A GameObject (or component) copies its whole hierarchy: each component is a new instance that
        // gets the serialized fields (public or [SerializeField], lists and arrays copied) of the original, with references
        // into the copied hierarchy redirected to the copies. Other objects are shallow copies.
        public static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (Object.IsNullOrDestroyed(original))
                throw new ArgumentException("The Object you want to instantiate is null.");

            if (!(original is GameObject) && !(original is Component))
            {
                // Non-hierarchy objects are copied memberwise, so their list, array and
                // nested-class fields still point at the original's instances; Unity copies the
                // serialized fields of objects such as ScriptableObjects by value.
                var copy = original.ShallowCloneStandIn();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var sourceRoot = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var created = new List<(Component source, Component copy)>();

            // Build the copy inactive with Awake deferred, then activate it like the original.
            Lifecycle.BeginDeferredWake();
            GameObject rootCopy;
            try
            {
                rootCopy = CopyHierarchy(sourceRoot, map, created);
                rootCopy.name = sourceRoot.name + "(Clone)";
                foreach (var (source, copy) in created) RemapFields(source, copy, map);

                var src = sourceRoot.transform;
                if (parent != null)
                {
                    if (worldPositionStays)
                    {
                        // Only world position and rotation are restored; the copy keeps the
                        // original's local scale under the new parent, whereas Unity's Instantiate
                        // with instantiateInWorldSpace true also keeps the world scale.
                        rootCopy.transform.SetParent(parent, false);
                        rootCopy.transform.position = src.position;
                        rootCopy.transform.rotation = src.rotation;
                    }
                    else
                    {
                        rootCopy.transform.SetParent(parent, false);
                    }
                }
            }
            finally
            {
                Lifecycle.EndDeferredWake();
            }
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> created)
        {
            var copy = new GameObject(source.name)
            {
                tag = source.tag,
                layer = source.layer,
                hideFlags = source.hideFlags
            };
            copy.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = copy;

            var st = source.transform;
            var ct = copy.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            map[st] = ct;

            foreach (var component in source.m_Components)
            {
                if (component is Transform || component.m_Destroyed) continue;
                var c = (Component)Activator.CreateInstance(component.GetType(), true);
                if (c is Behaviour b) b.m_Enabled = ((Behaviour)component).m_Enabled;
                copy.AttachComponent(c);
                map[component] = c;
                created.Add((component, c));
                Lifecycle.OnComponentAdded(c);
            }

            foreach (var child in st.m_Children)
            {
                var childCopy = CopyHierarchy(child.gameObject, map, created);
                childCopy.transform.SetParent(ct, false);
            }
            return copy;
        }

        static void RemapFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = copy.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var field in t.GetFields(flags))
                {
                    if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)) continue;
                    field.SetValue(copy, CopyValue(field.GetValue(source), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var replacement) ? replacement : o;
                case Array array when array.Rank == 1:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++) arrayCopy.SetValue(CopyValue(arrayCopy.GetValue(i), map), i);
                    return arrayCopy;
                case System.Collections.IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
                default:
                    // Values of plain [Serializable] classes and of types Unity does not
                    // serialize, such as Dictionary, are passed through by reference, so the copy
                    // shares them with the original; Unity gives the clone its own copy of
                    // serializable class fields and leaves unserialized ones at their initial
                    // values.
                    return value;
            }
        }
    }
}
