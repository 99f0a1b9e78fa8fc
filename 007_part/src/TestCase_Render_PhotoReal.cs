/*
 * Opens RenderTestModel.io and requests a render to renderTestResult_PhotoReal.png from the
 * current viewport camera using the Eyesight renderer. The test passes once that file exists on
 * disk. It then closes the tab and waits a second before reporting.
 */
using System.Collections;
using UnityEngine;

public class TestCase_Render_PhotoReal : TestCase
{
	public TestCase_Render_PhotoReal() : base()
	{
	}

	public override IEnumerator DoTest()
	{
		BLStudio.Instance.onCompleteOpenModel += HandleOnCompleteOpenModel;
		BLStudio.Instance.openModelByPath(StudioPathInfoManager.AppTestFolderPath + "RenderTestModel.io");
		while (!isPassProcess)
		{
			yield return null;
		}
		// for wait until every part is generated from the file parser.
		yield return null;

		string imagePath = StudioPathInfoManager.AppTestFolderPath + "renderTestResult_PhotoReal.png";
		// For make a consitency it always delete the preexisting files.
		if (System.IO.File.Exists(imagePath))
		{
			System.IO.File.Delete(imagePath);
		}
		RenderManager.Instance.TargetFileNames.Add(imagePath);
		RenderPref.Instance.RendererType = RenderPref.RendererT.Eyesight;
		MenuHandler.Current.OnHandleRenderByEyesight(imagePath, null, null, new KOGCameraInfo(
			ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>()));

		// Polls once per second. Deleting the old file first means only a newly written image can
		// end this loop; the image's content is not inspected.
		while (!System.IO.File.Exists(imagePath))
		{
			yield return new WaitForSeconds(1);
		}
			
		testResult = TestResult.Success;

		BLStudio.Instance.onCompleteOpenModel -= HandleOnCompleteOpenModel;
		Tabbar.Current.OpenedTabMap[TabbarManager.Instance.currentOpeningLDrawFile].close(true);
		yield return new UnityEngine.WaitForSeconds(1);

		if (onCompleted != null)
		{
			onCompleted(testResult);
		}
	}

	void HandleOnCompleteOpenModel()
	{
		isPassProcess = true;
	}
}
