/*
 * Contract for color pickers: selection events plus a settable hide flag.
 */
using System;

public interface IColorFinder
{
        event Action onCheapestColorSelected;
        event ColorFinder.ColorTileDelegate onColorSelected;

        bool IsHide { get; set; }
}
