/*
 * Opens OpenTestModel.io, waits for the open-complete event plus one extra frame, and treats
 * reaching that point as success. It then unsubscribes, closes the tab and waits a second before
 * reporting.
 */
using System.Collections;

public class TestCase_OpenModel : TestCase
{
	public TestCase_OpenModel() : base()
	{
	}

	public override IEnumerator DoTest()
	{
		BLStudio.Instance.onCompleteOpenModel += HandleOnCompleteOpenModel;
		// Resets the flag so that a leftover true cannot skip the wait.
		isPassProcess = false;
		BLStudio.Instance.openModelByPath(StudioPathInfoManager.AppTestFolderPath + "OpenTestModel.io");
		while (!isPassProcess)
		{
			yield return null;
		}
		// for wait until every part is generated from the file parser.
		yield return null;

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
