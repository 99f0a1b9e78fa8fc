using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.AutomatedTests
{
    public class AutomatedTestTests
    {
        /// <summary>
        /// The build-mode scene over the test library, with the tests' files (Data/) in the install folder's test
        /// folder, and the scene's runner given the cases to run, as its Start lists them.
        /// </summary>
        private static AutomatedTest LoadRunner(params TestCase[] cases)
        {
            EditorScene.Load(out _);
            Directory.CreateDirectory(StudioPathInfoManager.AppTestFolderPath);
            foreach (var file in Directory.GetFiles(DataDirectory()))
            {
                File.Copy(file, StudioPathInfoManager.AppTestFolderPath + Path.GetFileName(file));
            }

            var runner = Object.FindObjectOfType<AutomatedTest>();
            var list = (List<TestCase>)typeof(AutomatedTest).GetField("testCaseList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(runner);
            list.Clear();
            list.AddRange(cases);
            return runner;
        }

        /// <summary>
        /// Switches the runner on, as the host's --automated-test does, and reads the message it ends with.
        /// </summary>
        private static string Run(AutomatedTest runner)
        {
            runner.IsOnTesting = true;
            OkayWindow message = null;
            EditorScene.RunFramesUntil(() => (message = Object.FindObjectOfType<OkayWindow>()) != null, 60);
            Assert.False(runner.IsOnTesting);
            return message.transform.Find("Panel").Find("Msg").GetComponent<UILabel>().text;
        }

        /// <summary>
        /// Opens a test file and runs frames until the editor has added its parts, as the cases wait for it.
        /// </summary>
        private static LDrawFile Open(string fileName)
        {
            var opened = false;
            BLStudio.VoidDelegate handler = () => opened = true;
            BLStudio.Instance.onCompleteOpenModel += handler;
            BLStudio.Instance.openModelByPath(StudioPathInfoManager.AppTestFolderPath + fileName);
            EditorScene.RunFramesUntil(() => opened);
            BLStudio.Instance.onCompleteOpenModel -= handler;
            return BLStudio.Instance.LoadedFile;
        }

        private static string DataDirectory([CallerFilePath] string thisFile = null)
        {
            return Path.Combine(Path.GetDirectoryName(thisFile), "Data");
        }

        [Fact]
        public void TheOpenSaveConnectingGroupAnimationStepsAndRenderCasesPassOnTheTestModels()
        {
            var runner = LoadRunner(new TestCase_OpenModel(), new TestCase_SaveModel(), new TestCase_ConnectingGroup(), new TestCase_Render_GenerateStepsForAnimation(),
                new TestCase_Render_PhotoReal(), new TestCase_Render_PovRay());

            Assert.Equal("Every tests are passed", Run(runner));
            Assert.Empty(TabbarManager.Instance.OpenedLDrawFileList);
            // The renders wrote images at the render preferences' size (1024 x 768 until one is chosen).
            var png = File.ReadAllBytes(StudioPathInfoManager.AppTestFolderPath + "renderTestResult_PovRay.png");
            Assert.Equal(1024, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            Assert.Equal(768, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
            Assert.True(File.Exists(StudioPathInfoManager.AppTestFolderPath + "renderTestResult_PhotoReal.png"));
        }

        [Fact]
        public void AFailingCaseIsReportedAndTheRunStops()
        {
            // The review sheet lists a part on the test server that the parts catalogue does not know.
            var runner = LoadRunner(new TestCase_NewParts(), new TestCase_OpenModel());
            File.WriteAllText(StudioPathInfoManager.MappingInfoDirectory + "[Studio] Review Status of New Parts.tsv",
                "No\tBL Item No\tLDraw File\tDescription\tDesigner\tStatus\n1\tbx9\tbox9.dat\tBox 9 x 9\tStudio\t7. In TestServer\n");

            Assert.Equal("Failed to Test: TestCase_NewParts", Run(runner));
            // The open case never ran.
            Assert.Empty(TabbarManager.Instance.OpenedLDrawFileList);
        }

        [Fact]
        public void TheAnimationStepsPutASubModelsStepsBeforeTheStepThatPlacesIt()
        {
            LoadRunner();
            var file = Open("RenderTestModel.io");

            var steps = ColladaExporter.SerializeSteps(file.ActiveModel, Matrix4x4.identity);

            // The tower's step, placed at x 40 in red (colour 16 takes it), then the main model's second step.
            Assert.Equal(2, steps.Count);
            var tower = steps[0].SubParts.ToArray();
            Assert.Equal(new[] { 4, 14 }, tower.Select(p => p.ColorCode));
            Assert.Equal(new Vector3(40, -24, 0), tower[1].TransformMatrix.GetPosition());
            Assert.Equal(new Vector3(200, 0, 0), steps[1].SubParts.Single().TransformMatrix.GetPosition());
        }
    }
}
