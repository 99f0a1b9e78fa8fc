// Stand-in for Zenject: cached reflection data about what a type needs injected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    internal sealed class InjectParam
    {
        public Type Type;
        public string Name;
        public bool Optional;
        public object DefaultValue;

        public static InjectParam From(ParameterInfo p)
        {
            var attr = p.GetCustomAttribute<InjectAttributeBase>();
            bool hasDefault = p.HasDefaultValue;
            object def = hasDefault ? p.DefaultValue : null;
            if (def == null || def is DBNull || def == Missing.Value)
                def = InjectTypeInfo.DefaultOf(p.ParameterType);
            return new InjectParam
            {
                Type = p.ParameterType,
                Name = p.Name,
                Optional = hasDefault || (attr != null && attr.Optional),
                DefaultValue = def,
            };
        }
    }

    internal sealed class InjectMember
    {
        public Type Type;
        public string Name;
        public bool Optional;
        public Action<object, object> Setter;
    }

    internal sealed class InjectMethod
    {
        public MethodInfo Method;
        public InjectParam[] Params;
    }

    internal sealed class InjectTypeInfo
    {
        const BindingFlags k_Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, InjectTypeInfo> s_cache = new Dictionary<Type, InjectTypeInfo>();

        public readonly Type Type;
        public readonly List<InjectMember> Members = new List<InjectMember>();
        public readonly List<InjectMethod> Methods = new List<InjectMethod>();
        bool _ctorChosen;
        ConstructorInfo _ctor;
        InjectParam[] _ctorParams;

        public bool HasInjectMembers => Members.Count > 0 || Methods.Count > 0;

        public static InjectTypeInfo Get(Type type)
        {
            lock (s_cache)
            {
                if (!s_cache.TryGetValue(type, out var info))
                {
                    info = new InjectTypeInfo(type);
                    s_cache[type] = info;
                }
                return info;
            }
        }

        public static object DefaultOf(Type t) => t.IsValueType && !t.ContainsGenericParameters ? Activator.CreateInstance(t) : null;

        InjectTypeInfo(Type type)
        {
            Type = type;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                chain.Insert(0, t);

            var seenMethods = new HashSet<MethodInfo>();
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(k_Declared))
                {
                    var attr = f.GetCustomAttribute<InjectAttributeBase>();
                    if (attr == null) continue;
                    var field = f;
                    Members.Add(new InjectMember { Type = f.FieldType, Name = f.Name, Optional = attr.Optional, Setter = (o, v) => field.SetValue(o, v) });
                }
                foreach (var p in t.GetProperties(k_Declared))
                {
                    var attr = p.GetCustomAttribute<InjectAttributeBase>();
                    if (attr == null || p.GetIndexParameters().Length > 0) continue;
                    Action<object, object> setter;
                    var set = p.GetSetMethod(true);
                    if (set != null)
                    {
                        var prop = p;
                        setter = (o, v) => prop.SetValue(o, v);
                    }
                    else
                    {
                        var backing = t.GetField("<" + p.Name + ">k__BackingField", k_Declared);
                        if (backing == null)
                            throw new ZenjectException($"Property '{p.Name}' of '{DiContainer.TypeName(t)}' is marked [Inject] but has no setter.");
                        setter = (o, v) => backing.SetValue(o, v);
                    }
                    Members.Add(new InjectMember { Type = p.PropertyType, Name = p.Name, Optional = attr.Optional, Setter = setter });
                }
                foreach (var m in t.GetMethods(k_Declared))
                {
                    if (m.GetCustomAttribute<InjectAttribute>() == null || m.ContainsGenericParameters) continue;
                    // An override of an [Inject] method already listed is reached by the virtual call.
                    if (!seenMethods.Add(m.GetBaseDefinition())) continue;
                    Methods.Add(new InjectMethod { Method = m, Params = m.GetParameters().Select(InjectParam.From).ToArray() });
                }
            }
        }

        public ConstructorInfo GetConstructor(out InjectParam[] parameters)
        {
            if (!_ctorChosen)
            {
                var all = Type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var marked = all.Where(c => c.GetCustomAttribute<InjectAttribute>() != null).ToArray();
                if (marked.Length > 1)
                    throw new ZenjectException($"Type '{DiContainer.TypeName(Type)}' has more than one constructor marked [Inject].");
                var candidates = marked.Length == 1 ? marked : all.Where(c => c.IsPublic).ToArray();
                if (candidates.Length == 0)
                    candidates = all;
                // With several candidates this stub takes the constructor with the most
                // parameters, while Zenject, when none is marked [Inject] and no single public one
                // exists, takes the one with the fewest.
                _ctor = candidates.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
                _ctorParams = _ctor?.GetParameters().Select(InjectParam.From).ToArray() ?? Array.Empty<InjectParam>();
                _ctorChosen = true;
            }
            parameters = _ctorParams;
            return _ctor;
        }
    }
}
