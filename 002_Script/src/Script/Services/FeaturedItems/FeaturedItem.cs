using Cysharp.Threading.Tasks;
using Script.Patcher;
using Studio.BFF;
using Studio.BFF.Model;
using Studio.DataModel.Analytics.FeaturedItems;
using Studio.DataModel.BackendData;
using Script.UI_Script.Handler;
using UnityEngine;
using Zenject;

namespace Script.Services.FeaturedItems
{
    /// <summary>
    /// How a featured item's media is shown.
    /// </summary>
    public enum FeaturedItemMediaType
    {
        Image,
        Video,
    }
    
    /// <summary>
    /// When a featured item is shown: Once and NPS are special cases beside Default.
    /// </summary>
    public enum FeaturedItemDisplayMode
    {
        Default,
        Once,
        NPS,
    }
}
