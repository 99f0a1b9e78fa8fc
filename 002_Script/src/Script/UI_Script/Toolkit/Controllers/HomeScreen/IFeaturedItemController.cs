/*
 * Contract for a controller that drives one featured item's view. It can be assigned a view, loads
 * an image or video under a cancellation token, raises Dismissed, and is disposable. Its factory
 * takes the item and a texture cache.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Services.FeaturedItems;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IFeaturedItemController : IDisposable
    {    
        public IFeaturedItemViewComponent ViewComponent { get; set; }
        
        public event Action Dismissed;
        
        public UniTask UpdateImageOrVideo(CancellationToken cancellationToken);
        
        public class Factory : PlaceholderFactory<FeaturedItem, IWebCache<Texture2D>, IFeaturedItemController>
        {
        }
    }
}
