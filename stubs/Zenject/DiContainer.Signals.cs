// Stand-in for Zenject: DiContainer.DeclareSignal; a container's SignalBus sees its own and its ancestors' declarations.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public partial class DiContainer
    {
        readonly Dictionary<Type, SignalDeclaration> _signalDeclarations = new Dictionary<Type, SignalDeclaration>();

        public DeclareSignalBinder DeclareSignal<TSignal>() => DeclareSignal(typeof(TSignal));

        public DeclareSignalBinder DeclareSignal(Type signalType)
        {
            if (_signalDeclarations.ContainsKey(signalType))
                throw new ZenjectException($"Signal '{TypeName(signalType)}' is declared twice in the same container.");
            var declaration = new SignalDeclaration(signalType);
            _signalDeclarations[signalType] = declaration;
            return new DeclareSignalBinder(declaration);
        }

        internal bool HasLocalSignalBus =>
            _providers.TryGetValue(typeof(SignalBus), out var list) && list.Count > 0;

        internal SignalDeclaration GetLocalSignalDeclaration(Type signalType) =>
            _signalDeclarations.TryGetValue(signalType, out var d) ? d : null;
    }
}
