using System;
using Studio.UI;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A tile with a thumbnail and a name, which reports a click on its image.
    /// </summary>
    public interface IModelItemViewComponent<T> : IToolkitViewComponent, IDataViewComponent<T>
    {
        public event Action ImageButtonPressed;

        public interface IData
        {
            string Name { get; set; }
            Texture Thumbnail { get; set; }
        }
    }
}
