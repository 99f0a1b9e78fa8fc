/*
 * Opens RenderTestModel.io and builds a PovConfig from the current render and POV-Ray preferences
 * and the viewport camera. It renders to renderTestResult_PovRay.png and passes once that file
 * appears. It then closes the tab and waits a second before reporting.
 */
using System.Collections;
using UnityEngine;

public class TestCase_Render_PovRay : TestCase
{
	public TestCase_Render_PovRay() : base()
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


		var povPref = Preferences.Instance.PovrayPref;
		PovConfig conf = new PovConfig();
		conf.filePath = StudioPathInfoManager.AppTestFolderPath + "renderTestResult_PovRay.png";
		conf.ImageFormat = RenderPref.ImageExtension(RenderPref.Instance.ImageFormat);
		// Custom dimensions take priority. Otherwise the preset image width and height are used.
		if (RenderPref.Instance.IsCustomSize)
		{
			conf.ImageWidth = RenderPref.Instance.CustomWidth;
			conf.ImageHeight = RenderPref.Instance.CustomHeight;
		}
		else
		{
			conf.ImageWidth = RenderPref.Instance.ImageWidth;
			conf.ImageHeight = RenderPref.Instance.ImageHeight;
		}
		conf.SetCameraSetting(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>(),
			ViewportsManager.Instance.CurrentViewport.OrbitControl);
		conf.RenderQuality = povPref.RenderQuality;

		conf.SetDetails(povPref.IsUseLgeo, povPref.IsStudLogo, povPref.ShadowSoftness, povPref.MaxTraceLevel);
		conf.LightPositionType = povPref.LightPositionType;
		conf.m_floorColor = RenderPref.Instance.Eyesight_FloorColor;
		// The floor is drawn unless a transparent floor is chosen and the output ends in ".png".
		// For example, IsFloorTrans true with this ".png" path gives m_floor false, and
		// IsFloorTrans false gives true.
		conf.m_floor = !povPref.IsFloorTrans || !conf.filePath.EndsWith(".png", System.StringComparison.OrdinalIgnoreCase);

		// For make a consitency it always delete the preexisting files.
		if (System.IO.File.Exists(conf.filePath))
		{
			System.IO.File.Delete(conf.filePath);
		}
		MenuHandler.Current.OnHandleRenderByPov(conf);
		// Checked once per second after the old file was deleted, so success means this render
		// wrote the file.
		while (!System.IO.File.Exists(conf.filePath))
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
