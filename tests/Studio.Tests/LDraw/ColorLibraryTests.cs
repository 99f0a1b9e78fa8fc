/*
 * Checks the colour library loaded from the scene's colour definition files. Lookups by LDraw code
 * return a full colour record, and BL and LDD ids map back to LDraw codes. Any id without a
 * mapping gives -1.
 */
using Studio.Application.Services;
using Xunit;

namespace Studio.Tests.LDraw
{
    public class ColorLibraryTests
    {
        [Fact]
        public void ColourTablesComeFromTheDefinitionFilesKeyedByLDrawCode()
        {
            var container = LDrawScene.Load(out _);
            var colors = container.Resolve<IColorLibrary>();

            // The resolved library is also the static Instance.
            Assert.Same(colors, IColorLibrary.Instance);
            var red = colors.GetStudioColorForLDrawCode(4);
            Assert.Equal("Bright Red", red.ColorName);
            Assert.Equal(5, red.BLColorID);
            Assert.Equal(21, red.LDDColorCode);
            Assert.Equal("Solid Colors", red.CategoryName);
            Assert.Equal(3, red.ColorGroupIndex);
            Assert.Equal("B40000", red.toRGBHexString(false, false));
            Assert.Equal(7, colors.GetBLColorIdFromLDrawId(1));
            // An alpha of 128 out of 255 is about 0.502; the assert compares it to 4 decimal
            // places.
            Assert.Equal(128f / 255f, colors.GetColorForLDrawCode(47).a, 4);
            Assert.Equal("Transparent Colors", colors.GetStudioColorForLDrawCode(47).CategoryName);
            // A mapping row whose LDD code is not in the official file gives no colour.
            Assert.Null(colors.GetStudioColorForLDrawCode(99));
        }

        [Fact]
        public void BrickLinkAndLddColourIdsMapToLDrawCodes()
        {
            var container = LDrawScene.Load(out _);
            var colors = container.Resolve<IColorLibrary>();

            Assert.Equal(4, colors.GetLDrawColorCodeFromBLId(5));
            Assert.Equal(47, colors.GetLDrawColorCodeFromBLId(12));
            Assert.Equal(1, colors.GetLDrawColorCodeFromLDDId(23));
            // LDD id 26 maps to LDraw code 0, which is a real code, so a missing mapping is
            // reported as -1 rather than 0.
            Assert.Equal(0, colors.GetLDrawColorCodeFromLDDId(26));
            // A row without a BrickLink id is not loaded, so its LDD id maps to nothing.
            Assert.Equal(-1, colors.GetLDrawColorCodeFromLDDId(999));
            // BL id 4 is not among the loaded rows, so it also gives -1.
            Assert.Equal(-1, colors.GetLDrawColorCodeFromBLId(4));
        }
    }
}
