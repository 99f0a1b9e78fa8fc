/*
 * Checks three parts of the instruction-page model: the page size derived from the page setup, the
 * keystroke filters used by size fields, and the image store that keeps identical bytes once. Each
 * test builds its own Ins_InsData from the scene container, so the tests share no document state.
 */
using System.Text;
using Xunit;

namespace Studio.Tests.Instructions
{
    public class PageDesignTests
    {
        [Fact]
        public void TheDocumentsA4PaperIsMeasuredInWholePixelsAt72PerInch()
        {
            var container = InstructionScene.Load(out _);
            var insData = container.Resolve<Ins_InsData.Factory>().Create();

            // At 72 per inch, A4 is 8.27 by 11.69 inches, which gives 595.3 and 841.9 and rounds
            // to 595 by 842. Turning the page to landscape swaps the two, so the width becomes
            // 842.
            Assert.Equal(595, insData.DocumentWidth);
            Assert.Equal(842, insData.DocumentHeight);
            insData.PageSetupData.IsPortrait = false;
            Assert.Equal(842, insData.DocumentWidth);
        }

        [Fact]
        public void SizeFieldsTakeDigitsAndOneDecimalPoint()
        {
            // Each call passes the text's length as the position. A first '.' is returned as
            // accepted, a second '.' after "1.2" is refused as '\0', and the integer filter
            // refuses '-'.
            Assert.Equal('.', Ins_StyleHelper.InputValidate.onValidatePositiveFloat("12", 2, '.'));
            Assert.Equal('\0', Ins_StyleHelper.InputValidate.onValidatePositiveFloat("1.2", 3, '.'));
            Assert.Equal('\0', Ins_StyleHelper.InputValidate.onValidatePositiveInt("12", 2, '-'));
        }

        [Fact]
        public void ImagesOfTheDocumentAreStoredOnceAndRenumberedOnRebuild()
        {
            var container = InstructionScene.Load(out var file);
            var insData = container.Resolve<Ins_InsData.Factory>().Create();
            var bytes = new byte[] { 1, 2, 3 };
            // As the model file's loader does: the images first, under the names they have in the file.
            insData.ImageResources.AddImageDataWithId("ImageResource/7.png", bytes);
            insData.InitWithByteArray(file, Encoding.UTF8.GetBytes(
                "<Instruction><Pages><Page BgImageId=\"ImageResource/7.png\"><Slot /></Page></Pages></Instruction>"));
            // Adding the same three bytes again returns the id they were registered under rather
            // than a new one.
            Assert.Equal("ImageResource/7.png", insData.ImageResources.AddImageData(new byte[] { 1, 2, 3 }));

            // Rebuilding renumbers ids from 1 and updates the page's background reference to
            // match.
            insData.ReBuildImageResources();

            Assert.Equal("ImageResource/1.png", insData.PageDataList[0].PageBgImageId);
            Assert.True(insData.ImageResources.TryGetImageData("ImageResource/1.png", out var stored));
            Assert.Equal(bytes, stored);
            Assert.Single(insData.ImageResources.ImageIdToDataDic);
        }
    }
}
