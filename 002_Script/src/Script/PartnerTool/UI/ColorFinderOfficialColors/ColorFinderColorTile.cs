/*
 * A UI Toolkit row that shows one color: a swatch with a material overlay, the color name and its
 * LDD code. The constructor builds the children in code, with inline styles and placeholder texts.
 * SetColor then fills them from a StudioColor and makes the row visible. The overlay gets a USS
 * class chosen from the color's category name, or is hidden when the category has no class. The
 * nested UxmlFactory lets UXML create the tile through the parameterless constructor.
 */
using Studio.DataModel.Info;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.PartnerTool.UI.ColorFinderOfficialColors
{
    public class ColorFinderColorTile : VisualElement
    {
        private readonly VisualElement _colorPreview;
        private readonly Label _colorNameLabel;
        private readonly Label _colorIdLabel;
        private readonly VisualElement _materialOverlay;

        /// <summary>
        /// Sets display to Flex so a hidden tile shows again. The first three RGBValue entries
        /// become red, green and blue, which UnityEngine.Color reads on a 0 to 1 scale.
        /// </summary>
        public void SetColor(StudioColor color)
        {
            style.display = DisplayStyle.Flex;
            _colorNameLabel.text = color.ColorName;
            _colorIdLabel.text = color.LDDColorCode.ToString();
            
            _colorPreview.style.backgroundColor = new Color(
                color.RGBValue[0],
                color.RGBValue[1],
                color.RGBValue[2]);

            // The category name must match exactly, including case. For example, "Pearl Colors"
            // selects the pearl overlay class, while any unlisted name yields an empty string and
            // hides the overlay.
            var overlayClass = CategoryNameToUssClassName(color.CategoryName);
            if (!string.IsNullOrEmpty(overlayClass))
                _materialOverlay.AddToClassList(overlayClass);
            else
                _materialOverlay.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Builds the tile through the parameterless constructor, then applies the color.
        /// </summary>
        public ColorFinderColorTile(StudioColor color) : this() => SetColor(color);
        public ColorFinderColorTile()
        {
            style.flexDirection = FlexDirection.Row;
            style.alignItems = Align.Center;
            style.paddingTop = 2;
            style.paddingBottom = 2;

            _colorPreview = new VisualElement();
            _colorPreview.name = "ColorPreview";
            _colorPreview.AddToClassList("color-tile");
            _colorPreview.style.marginRight = 4;
            Add(_colorPreview);

            _materialOverlay = new VisualElement();
            _materialOverlay.name = "MaterialOverlay";
            _materialOverlay.AddToClassList("color-tile-material-overlay");
            // The overlay is a child of the swatch, so it draws on top of the preview color.
            _colorPreview.Add(_materialOverlay);

            _colorNameLabel = new Label();
            _colorNameLabel.name = "ColorName";
            _colorNameLabel.text = "Color name";
            _colorNameLabel.AddToClassList("label");
            _colorNameLabel.AddToClassList("label--body-small");
            // The name label takes the leftover width and cuts long names with an ellipsis,
            // keeping the id label in view.
            _colorNameLabel.style.flexGrow = 1;
            _colorNameLabel.style.flexShrink = 1;
            _colorNameLabel.style.textOverflow = TextOverflow.Ellipsis;
            _colorNameLabel.style.overflow = Overflow.Hidden;
            Add(_colorNameLabel);

            _colorIdLabel = new Label();
            _colorIdLabel.name = "ColorId";
            _colorIdLabel.AddToClassList("label");
            _colorIdLabel.AddToClassList("label--body-small");
            _colorIdLabel.AddToClassList("label--bold");
            _colorIdLabel.text = "999";
            Add(_colorIdLabel);
        }

        /// <summary>
        /// Maps exact category names to USS classes. Unknown names give an empty string, which
        /// SetColor treats as no overlay.
        /// </summary>
        private static string CategoryNameToUssClassName(string categoryName) =>
                categoryName switch
                {
                    "Transparent Colors" => "color-tile-material-overlay-transparent",
                    "Pearl Colors" => "color-tile-material-overlay-pearl",
                    "Metallic Colors" => "color-tile-material-overlay-metallic",
                    "Glitter Colors" => "color-tile-material-overlay-glitter",
                    "Chrome Colors" => "color-tile-material-overlay-chrome",
                    "Speckle Colors" => "color-tile-material-overlay-speckle",
                    "Rubber Colors" => "color-tile-material-overlay-rubber",
                    _ => ""
                };

        public new class UxmlFactory : UxmlFactory<ColorFinderColorTile, VisualElement.UxmlTraits> {}
    }
}
