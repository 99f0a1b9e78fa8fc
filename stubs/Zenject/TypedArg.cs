// Stand-in for Zenject: extra arguments (type + value) handed to Instantiate, WithArguments and factories.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    internal readonly struct TypedArg
    {
        public readonly Type Type;
        public readonly object Value;

        public TypedArg(Type type, object value)
        {
            Type = type;
            Value = value;
        }

        /// <summary>
        /// Null values are dropped silently in this stub, unlike Zenject, whose own argument-list
        /// helper fails an assertion when given a null value.
        /// </summary>
        public static TypedArg[] FromObjects(IEnumerable<object> values)
        {
            if (values == null) return Array.Empty<TypedArg>();
            // A null has no type to match by, so it cannot be passed this way.
            return values.Where(v => v != null).Select(v => new TypedArg(v.GetType(), v)).ToArray();
        }
    }

    internal sealed class ArgList
    {
        readonly TypedArg[] _args;
        readonly bool[] _used;

        public ArgList(TypedArg[] args)
        {
            _args = args ?? Array.Empty<TypedArg>();
            _used = new bool[_args.Length];
        }

        public bool TryTake(Type type, out object value)
        {
            for (int i = 0; i < _args.Length; i++)
            {
                if (!_used[i] && type.IsAssignableFrom(_args[i].Type))
                {
                    _used[i] = true;
                    value = _args[i].Value;
                    return true;
                }
            }
            value = null;
            return false;
        }

        public void AssertAllUsed(Type target)
        {
            var unused = _args.Where((a, i) => !_used[i]).Select(a => DiContainer.TypeName(a.Type)).ToArray();
            if (unused.Length > 0)
                throw new ZenjectException($"Passed unnecessary arguments when injecting into '{DiContainer.TypeName(target)}': {string.Join(", ", unused)}.");
        }
    }
}
