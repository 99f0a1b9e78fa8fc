/*
 * Round-trip test. It opens OpenTestModel.io, saves it as SaveTestModel.io and reopens the saved
 * copy. It then compares the two active models and the instruction data: whether it is present,
 * the page setup fields, the page count and each page's template. Any mismatch marks the test
 * Fail. Both tabs are closed by their file objects before reporting.
 */
using System.Collections;

public class TestCase_SaveModel : TestCase
{
	private LDrawFile originalModel;
	private LDrawFile savedModel;

	public TestCase_SaveModel() : base()
	{
	}

	public override IEnumerator DoTest()
	{
		BLStudio.Instance.onCompleteOpenModel += HandleOnCompleteOpenModel;
		// Cleared before each open, so each wait lasts only until the open-complete event for that
		// file.
		isPassProcess = false;
		BLStudio.Instance.openModelByPath(StudioPathInfoManager.AppTestFolderPath + "OpenTestModel.io");
		while (!isPassProcess)
		{
			yield return null;
		}
		// for wait until every part is generated from the file parser.
		yield return null;

		// Kept before the reopen, because the reopen replaces LoadedFile with the saved copy.
		originalModel = BLStudio.Instance.LoadedFile;

		isPassProcess = false;
		BLStudio.Instance.saveModelToLocalFileSystem(StudioPathInfoManager.AppTestFolderPath + "SaveTestModel.io");
		BLStudio.Instance.openModelByPath(StudioPathInfoManager.AppTestFolderPath + "SaveTestModel.io");
		while (!isPassProcess)
		{
			yield return null;
		}
		// for wait until every part is generated from the file parser.
		yield return null;

		savedModel = BLStudio.Instance.LoadedFile;

		testResult = TestResult.Success;

		if (!originalModel.ActiveModel.compare(savedModel.ActiveModel))
		{
			testResult = TestResult.Fail;
		}

		// Fails when exactly one of the two files has instruction data. When both lack it, no
		// further instruction checks run.
		if (originalModel.InsData == null && savedModel.InsData != null ||
			originalModel.InsData != null && savedModel.InsData == null)
		{
			testResult = TestResult.Fail;
		}
		else if (originalModel.InsData != null)
		{
			if (originalModel.InsData.PageSetupData.CustomSize != savedModel.InsData.PageSetupData.CustomSize)
			{
				testResult = TestResult.Fail;
			}
			if (originalModel.InsData.PageSetupData.IsPortrait != savedModel.InsData.PageSetupData.IsPortrait)
			{
				testResult = TestResult.Fail;
			}
			if (originalModel.InsData.PageSetupData.LengthUnit != savedModel.InsData.PageSetupData.LengthUnit)
			{
				testResult = TestResult.Fail;
			}
			if (originalModel.InsData.PageSetupData.Margins != savedModel.InsData.PageSetupData.Margins)
			{
				testResult = TestResult.Fail;
			}
			if (originalModel.InsData.PageSetupData.PaperType != savedModel.InsData.PageSetupData.PaperType)
			{
				testResult = TestResult.Fail;
			}
			// Counts are compared first so that the per-page loop never indexes past the end of
			// the saved list.
			if (originalModel.InsData.PageDataList.Count != savedModel.InsData.PageDataList.Count)
			{
				testResult = TestResult.Fail;
			}
			else
			{
				for (int i = 0;i < originalModel.InsData.PageDataList.Count;i++)
				{
					if (originalModel.InsData.PageDataList[i].Template != savedModel.InsData.PageDataList[i].Template)
					{
						testResult = TestResult.Fail;
					}
					if (testResult == TestResult.Fail)
					{
						break;
					}
				}
			}
		}

		BLStudio.Instance.onCompleteOpenModel -= HandleOnCompleteOpenModel;
		UnityEngine.Debug.Log(originalModel.FilePath);
		UnityEngine.Debug.Log(savedModel.FilePath);
		// Each tab is looked up by its own file, since both files are open at this point.
		Tabbar.Current.OpenedTabMap[originalModel].close(true);
		Tabbar.Current.OpenedTabMap[savedModel].close(true);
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
