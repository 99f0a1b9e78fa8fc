/*
 * Loads the instruction scene's model through InstructionScene.Load, which gives the LDrawFile
 * whose InsData holds the pages. The tests check the instruction data's round trips and rebuilds:
 * the XML saved as the model.ins entry of the .io zip, custom layouts, the step table of
 * IStepItemDataService, callouts, where a step without a page goes, and the V2 converter's
 * placement of slot texts. Rebuild must run before SerializedStepList is read, and
 * UpdateFromLDrawStep after the pages change.
 */
using System.Linq;
using System.Text;
using System.Xml;
using InstructionMaker;
using Script.InstructionMaker.Converter.V2;
using Xunit;

namespace Studio.Tests.Instructions
{
    public class InstructionDataTests
    {
        [Fact]
        public void TheModelsInstructionIsSavedAsXmlInsideTheModelFileAndLoadsBackTheSame()
        {
            var container = InstructionScene.Load(out var file);
            var factory = container.Resolve<Ins_InsData.Factory>();
            var xml = file.InsData.write();
            // A unique temporary path keeps runs from colliding. The file is deleted once it has
            // been read.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + ".io");
            // The save goes through the BLStudioWrapper singleton, not through the file object.
            BLStudioWrapper.Instance.saveModelToLocalFileSystem(path);

            var loaded = factory.Create();
            // The model.ins entry is extracted into memory and loaded into a new InsData that is
            // tied to the same file.
            using (var zip = Ionic.Zip.ZipFile.Read(path))
            using (var stream = new System.IO.MemoryStream())
            {
                zip["model.ins"].Extract(stream);
                loaded.InitWithByteArray(file, stream.ToArray());
            }
            System.IO.File.Delete(path);

            // Five steps: the wagon's first, the wheel's two (both copies at once), the wagon's last two.
            Assert.Equal(5, loaded.PageDataList.Count);
            // The XML written after reloading must match, character for character, the XML written
            // before saving.
            Assert.Equal(xml, loaded.write());
        }

        [Fact]
        public void CustomLayoutsOfTheFileAreReadBackWhereTheyAreWritten()
        {
            var container = InstructionScene.Load(out var file);
            var insData = container.Resolve<Ins_InsData.Factory>().Create();
            // A minimal instruction with one page on the custom template that refers to layout L1.
            var xml = "<Instruction><Pages><Page Template=\"Custom\" CustomLayoutId=\"L1\"><Slot /></Page></Pages>"
                      + "<CustomLayouts><CustomLayout id=\"L1\" NumSlots=\"2\" /></CustomLayouts></Instruction>";

            insData.InitWithByteArray(file, Encoding.UTF8.GetBytes(xml));

            // The custom layout block must come back unchanged in the written XML.
            Assert.Contains("<CustomLayouts><CustomLayout id=\"L1\" NumSlots=\"2\" /></CustomLayouts>", insData.write());
        }

        [Fact]
        public void RebuildingTheStepTableKeepsTheStepsOfAnUnchangedModel()
        {
            var container = InstructionScene.Load(out var file);
            var service = container.Resolve<IStepItemDataService>();
            service.Rebuild(file);
            // Copied with ToList, so the second Rebuild cannot change this snapshot.
            var before = service.SerializedStepList.ToList();

            service.Rebuild(file);

            Assert.Equal(5, before.Count);
            Assert.Equal(before, service.SerializedStepList);
            // The wheel's steps are shown once for both copies, and the page's step data is found again.
            Assert.Equal(2, before[1].SubModelPreviewMultiplier);
            var pageStep = file.InsData.PageDataList[3].SlotDataList[0].StepItemData;
            // The service must hand back the very object held in the page's first slot, not an
            // equal copy.
            Assert.Same(pageStep, service.GetStepItemData(before[3]));
            Assert.Equal(3, pageStep.StepNumber);
        }

        [Fact]
        public void TheWheelsStepsBecomeACalloutOfTheStepThatPlacesThemAndStaySoOnUpdate()
        {
            var container = InstructionScene.Load(out var file);
            var service = container.Resolve<IStepItemDataService>();
            service.Rebuild(file);

            // The wheel's steps, at index 1 of the step table, become a callout. The other two
            // arguments are passed through as given.
            var callout = file.InsData.ConvertSubmodelStepsToCallout(service.SerializedStepList[1], 1, 0);
            // As after every page edit, the step table follows the pages (the callout's root with them).
            service.Rebuild(file);
            file.InsData.UpdateFromLDrawStep(file);

            // The five pages drop to three, because the wheel's two steps now live in the callout.
            Assert.Equal(3, file.InsData.PageDataList.Count);
            Assert.Equal(2, callout.GetCalloutSteps().Count);
            Assert.Equal(2, callout.MultiplierValue);
            Assert.Same(callout, file.InsData.PageDataList[1].SlotDataList[0].StepItemData.GetCallouts()[0]);
        }

        [Fact]
        public void AStepWithoutAPageGoesIntoTheFirstFreeSlotOfTheEarlierPageThatHasMoreFreeSlots()
        {
            InstructionScene.Load(out var file);
            var pages = file.InsData.PageDataList;
            // The first page laid out two by two: its step and three empty slots.
            pages[0].Template = Ins_PageDesign_TemplateT.TwoByTwo;
            // Builds the four slots of the two-by-two layout on the first page.
            pages[0].UpdateSlotLayout(false);
            var second = pages[1].SlotDataList[0].StepItemData;
            // Removing the second page leaves its step without a page.
            pages.RemoveAt(1);

            // The update puts the orphaned step into the first free slot, slot 1 of page 0. Slot 2
            // stays empty and the page count stays at four.
            file.InsData.UpdateFromLDrawStep(file);

            Assert.Same(second, file.InsData.PageDataList[0].SlotDataList[1].StepItemData);
            Assert.True(file.InsData.PageDataList[0].SlotDataList[2].IsEmptySlot);
            Assert.Equal(4, file.InsData.PageDataList.Count);
        }

        [Fact]
        public void TheV2FormMovesSlotTextsUnderTheirStepOrElseTheirPage()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Instruction><Pages><Page GUID=\"11111111-1111-1111-1111-111111111111\">"
                        + "<Slot><Step GUID=\"22222222-2222-2222-2222-222222222222\" /><Text>a</Text></Slot>"
                        + "<Slot><Text>b</Text></Slot></Page></Pages></Instruction>");

            // ConvertToV2 returns a new document. The assertion on doc below shows the input keeps
            // both of its slot texts.
            var v2 = InstructionV2Converter.ConvertToV2(doc);

            // The first text's slot holds a step, so it is parented to that step's GUID. The
            // second slot has no step, so its text falls back to the page's GUID.
            var texts = v2.SelectNodes("Instruction/ContentItems/Text").Cast<XmlElement>().ToList();
            Assert.Equal("22222222-2222-2222-2222-222222222222", texts[0].GetAttribute("ParentGUID"));
            Assert.Equal("11111111-1111-1111-1111-111111111111", texts[1].GetAttribute("ParentGUID"));
            Assert.Equal(2, doc.SelectNodes("//Slot/Text").Count);
        }
    }
}
