/*
 * Base for typed path holders: the self-referencing type parameter gives each subclass its own
 * static Instance, set by the latest constructor and reset on Dispose. Validate, used by Zenject
 * validation, throws when Path is null or empty.
 */
using System;
using Zenject;

namespace Script.Supports
{
    public abstract class StudioPathBase<T> : IDisposable, IValidatable where T : StudioPathBase<T>
    {
        private const string k_InjectedPathError = "Path Asset has not been configured in the project: ";
        public string Path { get; }

        public static T Instance { get; private set; }

        protected StudioPathBase(string path)
        {
            Path = path;
            // The cast succeeds only when T is the subclass being built, so a subclass naming
            // another type as T throws InvalidCastException here.
            Instance = (T)this;
        }

        public void Dispose()
        {
            Instance = default;
        }

        public void Validate()
        {
            if (string.IsNullOrEmpty(Path))
            {
                throw new ZenjectException(k_InjectedPathError + GetType().Name + " is either null or has no specified path.");
            }
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
