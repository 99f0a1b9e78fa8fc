// Stand-in for Zenject: what one Bind statement says, and the provider that makes its instances.
using System;
using System.Collections.Generic;

namespace Zenject
{
    internal enum BindScope { Transient, Cached, Single }

    internal enum BindSource { New, Instance, Method }

    internal sealed class BindInfo
    {
        public readonly List<Type> Contracts = new List<Type>();
        public Type Concrete;
        public BindSource Source = BindSource.New;
        public object Instance;
        public Func<DiContainer, object> Method;
        public BindScope Scope = BindScope.Transient;
        public TypedArg[] Arguments = Array.Empty<TypedArg>();
        public bool NonLazy;
        public bool IfNotBound;
    }

    internal sealed class InstanceSlot
    {
        public object Value;
        public bool HasValue;
        public bool Creating;
    }

    internal sealed class Provider
    {
        public readonly DiContainer Owner;
        public readonly BindInfo Info;
        readonly InstanceSlot _cachedSlot = new InstanceSlot();

        public Provider(DiContainer owner, BindInfo info)
        {
            Owner = owner;
            Info = info;
        }

        public object GetInstance(Type contract)
        {
            switch (Info.Source)
            {
                case BindSource.Instance:
                    Owner.InjectOnce(Info.Instance);
                    return Info.Instance;
                case BindSource.Method:
                    if (Info.Scope == BindScope.Transient) return Info.Method(Owner);
                    return FromSlot(_cachedSlot, contract, () => Info.Method(Owner));
                default:
                    var concrete = Info.Concrete ?? contract;
                    if (Info.Scope == BindScope.Transient)
                        return Owner.InstantiateInternal(concrete, Info.Arguments, null);
                    var slot = Info.Scope == BindScope.Single ? Owner.GetSingletonSlot(concrete) : _cachedSlot;
                    return FromSlot(slot, concrete, () => Owner.InstantiateInternal(concrete, Info.Arguments, o => { slot.Value = o; slot.HasValue = true; }));
            }
        }

        // The instance is cached as soon as its constructor returns, so member injection may refer back to it.
        static object FromSlot(InstanceSlot slot, Type type, Func<object> create)
        {
            if (slot.HasValue) return slot.Value;
            if (slot.Creating)
                throw new ZenjectException($"Circular dependency: '{DiContainer.TypeName(type)}' is needed while it is being constructed.{DiContainer.ChainText()}");
            slot.Creating = true;
            try
            {
                var value = create();
                slot.Value = value;
                slot.HasValue = true;
                return value;
            }
            catch
            {
                slot.HasValue = false;
                slot.Value = null;
                throw;
            }
            finally
            {
                slot.Creating = false;
            }
        }
    }
}
