// Stand-in for Zenject: the dependency-injection container (bindings, resolving, instantiating, member injection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Zenject
{
    public partial class DiContainer
    {
        const int k_MaxDepth = 100;
        static readonly ConditionalWeakTable<object, object> s_injected = new ConditionalWeakTable<object, object>();
        [ThreadStatic] static List<Type> s_chain;

        /// <summary>
        /// This stub keeps a single parent, while Zenject's container can have several parent
        /// containers that it searches.
        /// </summary>
        readonly DiContainer _parent;
        readonly Dictionary<Type, List<Provider>> _providers = new Dictionary<Type, List<Provider>>();
        readonly List<Provider> _providersInOrder = new List<Provider>();
        readonly List<BindInfo> _pending = new List<BindInfo>();
        readonly Dictionary<Type, InstanceSlot> _singletons = new Dictionary<Type, InstanceSlot>();

        public DiContainer() : this(null)
        {
        }

        public DiContainer(DiContainer parent)
        {
            _parent = parent;
            Bind<DiContainer>().FromInstance(this);
        }

        internal DiContainer ParentContainer => _parent;

        public DiContainer CreateSubContainer() => new DiContainer(this);

        // ---- binding ----

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>() => new ConcreteIdBinderGeneric<TContract>(AddBinding(typeof(TContract)));

        public ConcreteIdArgConditionCopyNonLazyBinder Bind(Type contractType) => new ConcreteIdArgConditionCopyNonLazyBinder(AddBinding(contractType));

        public ConcreteIdArgConditionCopyNonLazyBinder BindInterfacesTo<T>() => BindInterfacesTo(typeof(T));

        public ConcreteIdArgConditionCopyNonLazyBinder BindInterfacesTo(Type type) => new ConcreteIdArgConditionCopyNonLazyBinder(AddBinding(type, type.GetInterfaces()));

        public ConcreteIdArgConditionCopyNonLazyBinder BindInterfacesAndSelfTo<T>() => BindInterfacesAndSelfTo(typeof(T));

        public ConcreteIdArgConditionCopyNonLazyBinder BindInterfacesAndSelfTo(Type type) => new ConcreteIdArgConditionCopyNonLazyBinder(AddBinding(type, new[] { type }.Concat(type.GetInterfaces())));

        BindInfo AddBinding(Type contract)
        {
            var info = new BindInfo();
            info.Contracts.Add(contract);
            _pending.Add(info);
            return info;
        }

        BindInfo AddBinding(Type concrete, IEnumerable<Type> contracts)
        {
            var info = new BindInfo { Concrete = concrete };
            info.Contracts.AddRange(contracts);
            _pending.Add(info);
            return info;
        }

        internal void AddMethodBinding(Type contract, Func<DiContainer, object> method)
        {
            var info = AddBinding(contract);
            info.Source = BindSource.Method;
            info.Method = method;
            info.Scope = BindScope.Cached;
        }

        // Turns the pending Bind statements, whose fluent calls are now done, into providers.
        public void FlushBindings()
        {
            while (_pending.Count > 0)
            {
                var info = _pending[0];
                _pending.RemoveAt(0);
                Provider provider = null;
                foreach (var contract in info.Contracts)
                {
                    if (info.IfNotBound && IsBoundWithoutFlushingHere(contract)) continue;
                    if (info.Source == BindSource.New)
                    {
                        var concrete = info.Concrete ?? contract;
                        if (!contract.IsAssignableFrom(concrete))
                            throw new ZenjectException($"Cannot bind '{TypeName(contract)}' to '{TypeName(concrete)}': it does not derive from or implement it.");
                    }
                    provider ??= new Provider(this, info);
                    if (!_providers.TryGetValue(contract, out var list))
                        _providers[contract] = list = new List<Provider>();
                    list.Add(provider);
                }
                if (provider != null) _providersInOrder.Add(provider);
            }
        }

        // Looks at what is registered here so far, so a flush in progress keeps statement order.
        bool IsBoundWithoutFlushingHere(Type contract) =>
            (_providers.TryGetValue(contract, out var list) && list.Count > 0) || (_parent != null && _parent.HasBinding(contract));

        internal InstanceSlot GetSingletonSlot(Type concrete)
        {
            if (!_singletons.TryGetValue(concrete, out var slot))
                _singletons[concrete] = slot = new InstanceSlot();
            return slot;
        }

        // ---- queries ----

        public bool HasBinding<TContract>() => HasBinding(typeof(TContract));

        public bool HasBinding(Type contractType)
        {
            for (var c = this; c != null; c = c._parent)
            {
                c.FlushBindings();
                if (c._providers.TryGetValue(contractType, out var list) && list.Count > 0) return true;
            }
            return false;
        }

        /// <summary>
        /// This stub resolves by type alone; it has no counterpart to Zenject's ResolveId or
        /// identifier-based lookups.
        /// </summary>
        public TContract Resolve<TContract>() => (TContract)Resolve(typeof(TContract));

        public object Resolve(Type contractType)
        {
            if (TryResolveCore(contractType, out var value)) return value;
            throw new ZenjectException($"Unable to resolve '{TypeName(contractType)}': it has no binding.{ChainText()}");
        }

        public TContract TryResolve<TContract>() where TContract : class => (TContract)TryResolve(typeof(TContract));

        public object TryResolve(Type contractType) => TryResolveCore(contractType, out var value) ? value : null;

        // Only this container's bindings, in binding order; used by the kernels.
        internal List<T> ResolveAllLocal<T>()
        {
            FlushBindings();
            var result = new List<T>();
            if (_providers.TryGetValue(typeof(T), out var list))
            {
                foreach (var p in list.ToArray())
                {
                    var o = (T)p.GetInstance(typeof(T));
                    if (!result.Any(r => ReferenceEquals(r, o))) result.Add(o);
                }
            }
            return result;
        }

        List<object> ResolveAllCore(Type contract)
        {
            var result = new List<object>();
            for (var c = this; c != null; c = c._parent)
            {
                c.FlushBindings();
                if (c._providers.TryGetValue(contract, out var list))
                    foreach (var p in list.ToArray()) result.Add(p.GetInstance(contract));
            }
            return result;
        }

        bool TryResolveCore(Type contract, out object value)
        {
            for (var c = this; c != null; c = c._parent)
            {
                c.FlushBindings();
                if (c._providers.TryGetValue(contract, out var list) && list.Count > 0)
                {
                    if (list.Count > 1)
                        throw new ZenjectException($"Found {list.Count} bindings for '{TypeName(contract)}' where one was expected.{ChainText()}");
                    value = list[0].GetInstance(contract);
                    return true;
                }
            }
            if (contract.IsGenericType && contract.GetGenericTypeDefinition() == typeof(LazyInject<>))
            {
                value = Activator.CreateInstance(contract, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
                return true;
            }
            if (TryGetCollectionElement(contract, out var element))
            {
                var items = ResolveAllCore(element);
                if (contract.IsArray)
                {
                    var array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    value = array;
                }
                else
                {
                    var typed = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                    foreach (var item in items) typed.Add(item);
                    value = typed;
                }
                return true;
            }
            value = null;
            return false;
        }

        static bool TryGetCollectionElement(Type type, out Type element)
        {
            element = null;
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                element = type.GetElementType();
                return true;
            }
            if (!type.IsGenericType) return false;
            var def = type.GetGenericTypeDefinition();
            if (def == typeof(List<>) || def == typeof(IList<>) || def == typeof(IReadOnlyList<>) || def == typeof(IEnumerable<>)
                || def == typeof(ICollection<>) || def == typeof(IReadOnlyCollection<>))
            {
                element = type.GetGenericArguments()[0];
                return true;
            }
            return false;
        }

        // Resolves every NonLazy binding of this container and injects FromInstance objects.
        public void ResolveRoots()
        {
            FlushBindings();
            foreach (var p in _providersInOrder.ToArray())
            {
                if (p.Info.Source == BindSource.Instance) InjectOnce(p.Info.Instance);
                if (p.Info.NonLazy) p.GetInstance(p.Info.Contracts[0]);
            }
        }

        // ---- instantiating and injecting ----

        public T Instantiate<T>(params object[] extraArgs) => (T)Instantiate(typeof(T), extraArgs);

        public object Instantiate(Type concreteType, params object[] extraArgs) => InstantiateInternal(concreteType, TypedArg.FromObjects(extraArgs), null);

        public void Inject(object injectable, params object[] extraArgs)
        {
            if (injectable == null) throw new ZenjectException("Inject was given null.");
            var args = new ArgList(TypedArg.FromObjects(extraArgs));
            InjectMembers(injectable, args);
            args.AssertAllUsed(injectable.GetType());
        }

        // Injects an object's [Inject] members the first time any container sees it.
        internal void InjectOnce(object obj)
        {
            if (obj == null || !InjectTypeInfo.Get(obj.GetType()).HasInjectMembers) return;
            lock (s_injected)
            {
                if (s_injected.TryGetValue(obj, out _)) return;
                s_injected.Add(obj, null);
            }
            InjectMembers(obj, new ArgList(null));
        }

        internal object InstantiateInternal(Type concrete, TypedArg[] extraArgs, Action<object> onConstructed)
        {
            if (concrete.IsAbstract || concrete.IsInterface || concrete.ContainsGenericParameters)
                throw new ZenjectException($"Cannot instantiate '{TypeName(concrete)}': it is abstract, an interface or an open generic. Bind it with To<>() or FromInstance().{ChainText()}");
            if (typeof(UnityEngine.Component).IsAssignableFrom(concrete))
                throw new ZenjectException($"Cannot instantiate component '{TypeName(concrete)}' with 'new'; add it to a GameObject and bind it FromInstance.{ChainText()}");

            var chain = s_chain ??= new List<Type>();
            if (chain.Count >= k_MaxDepth)
                throw new ZenjectException($"Resolve depth exceeded {k_MaxDepth}; there is probably a circular dependency.{ChainText()}");
            chain.Add(concrete);
            try
            {
                var args = new ArgList(extraArgs);
                var info = InjectTypeInfo.Get(concrete);
                var ctor = info.GetConstructor(out var ctorParams);
                object obj;
                if (ctor == null)
                {
                    if (!concrete.IsValueType)
                        throw new ZenjectException($"Type '{TypeName(concrete)}' has no constructor.");
                    obj = Activator.CreateInstance(concrete);
                }
                else
                {
                    var values = ResolveParams(ctorParams, args, concrete);
                    obj = ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, values, null);
                }
                onConstructed?.Invoke(obj);
                InjectMembers(obj, args);
                args.AssertAllUsed(concrete);
                lock (s_injected)
                {
                    if (!s_injected.TryGetValue(obj, out _)) s_injected.Add(obj, null);
                }
                return obj;
            }
            finally
            {
                chain.RemoveAt(chain.Count - 1);
            }
        }

        void InjectMembers(object obj, ArgList args)
        {
            var type = obj.GetType();
            var info = InjectTypeInfo.Get(type);
            foreach (var m in info.Members)
            {
                if (TryGetDependency(m.Type, args, out var value))
                    m.Setter(obj, value);
                else if (!m.Optional)
                    throw Unresolvable(m.Type, m.Name, type);
            }
            foreach (var m in info.Methods)
                m.Method.Invoke(obj, BindingFlags.DoNotWrapExceptions, null, ResolveParams(m.Params, args, type), null);
        }

        object[] ResolveParams(InjectParam[] parameters, ArgList args, Type owner)
        {
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                if (TryGetDependency(p.Type, args, out var value))
                    values[i] = value;
                else if (p.Optional)
                    values[i] = p.DefaultValue;
                else
                    throw Unresolvable(p.Type, p.Name, owner);
            }
            return values;
        }

        bool TryGetDependency(Type type, ArgList args, out object value)
        {
            if (args.TryTake(type, out value)) return true;
            return TryResolveCore(type, out value);
        }

        static ZenjectException Unresolvable(Type type, string member, Type owner) =>
            new ZenjectException($"Unable to resolve '{TypeName(type)}' for '{member}' while building '{TypeName(owner)}': it has no binding.{ChainText()}");

        internal static string ChainText()
        {
            var chain = s_chain;
            return chain == null || chain.Count == 0 ? "" : " Object graph: " + string.Join(" -> ", chain.Select(TypeName)) + ".";
        }

        internal static string TypeName(Type t)
        {
            if (t == null) return "null";
            if (t.IsArray) return TypeName(t.GetElementType()) + "[]";
            var name = t.IsNested && !t.IsGenericParameter ? TypeName(t.DeclaringType) + "." + t.Name : t.Name;
            if (!t.IsGenericType) return name;
            int tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            return name + "<" + string.Join(", ", t.GetGenericArguments().Select(TypeName)) + ">";
        }
    }
}
