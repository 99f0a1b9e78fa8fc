/*
 * Controller for one set tile. It exposes the set it shows, swaps views through
 * ISwappableController, and updates its display under a cancellation token. Its factory takes the
 * set result item and a texture cache.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Services.LEGOSetImport.Categories;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface ILEGOSetItemController : ISwappableController<ILEGOSetItemViewComponent>, IModelController
    {
        public LEGOSetQueryResultItem SetInfo { get; }
        
        public UniTask UpdateInfo(CancellationToken cancellationToken);
        
        public class Factory : PlaceholderFactory<LEGOSetQueryResultItem, IWebCache<Texture2D>, ILEGOSetItemController>
        {
        }
    }
}
