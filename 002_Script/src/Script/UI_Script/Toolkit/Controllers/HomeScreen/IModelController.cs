using System;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// The controller of a model tile: it loads the tile's image and asks for the model's details.
    /// </summary>
    public interface IModelController
    {
        public event Action OpenDetailsRequested;

        public UniTask UpdateImage(CancellationToken cancellationToken);
    }
}
