/*
 * View contract for the official color finder. A Zenject placeholder factory creates it, and
 * ColorFinderOfficialColorsController adds one tile per color and then passes filtered lists with
 * a sort order. The view reports closing, search text, the legacy toggle, family changes,
 * confirmation and picks through events.
 */
using System;
using System.Collections.Generic;
using Studio.DataModel.Info;
using Studio.UI;
using Zenject;

namespace Studio.Startup.UIInstallers
{
        public interface IColorFinderOfficialColorsView : IView
        {
                public class Factory : PlaceholderFactory<IColorFinderOfficialColorsView>
                {
                }
                
                public enum OrderType
                {
                        Brightness,
                        ColorCode,
                        Name,
                }
                
                void Show();
                
                void AddColorTile(StudioColor color);
                /// <summary>
                /// The order defaults to Brightness when the caller omits it.
                /// </summary>
                void ShowFiltered(List<StudioColor> filteredColors, OrderType orderType = OrderType.Brightness);
                
                event Action OnClosed;
                event Action<bool> OnShowLegacyChanged;
                event Action OnSearchConfirm;
                event Action<string> OnSearchChanged;
                event Action<StudioColorFamily> OnColorFamilyChanged;
                event Action<StudioColor> OnColorSelected;
        }
}
