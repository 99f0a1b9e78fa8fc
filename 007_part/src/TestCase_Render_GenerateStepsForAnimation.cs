/*
 * Opens RenderTestModel.io and serializes the active model's steps with an identity transform. The
 * test passes when at least one step comes back. It then closes the tab and waits a second before
 * reporting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestCase_Render_GenerateStepsForAnimation : TestCase
{
	public TestCase_Render_GenerateStepsForAnimation() : base()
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

		List<LDrawStep> stepList = ColladaExporter.SerializeSteps(BLStudio.Instance.LoadedFile.ActiveModel, Matrix4x4.identity);

		// Both a null list and an empty list count as failure.
		if (stepList == null || stepList.Count == 0)
		{
			testResult = TestResult.Fail;
		}
		else
		{
			testResult = TestResult.Success;
		}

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
