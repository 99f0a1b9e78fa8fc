/*
 * Opens OpenTestModel.io and waits for the open-complete event. It then counts connected groups
 * among the active model's parts and passes only when there are exactly four. Afterwards it closes
 * the tab and waits a second before reporting.
 */
using System.Collections;
using System.Collections.Generic;

public class TestCase_ConnectingGroup : TestCase
{
	public TestCase_ConnectingGroup() : base()
	{
	}

	public override IEnumerator DoTest()
	{
		BLStudio.Instance.onCompleteOpenModel += HandleOnCompleteOpenModel;
		BLStudio.Instance.openModelByPath(StudioPathInfoManager.AppTestFolderPath + "OpenTestModel.io");
		while (!isPassProcess)
		{
			yield return null;
		}
		// for wait until every part is generated from the file parser.
		yield return null;

		List<LDrawPart> partList =
			new List<LDrawPart>(BLStudio.Instance.LoadedFile.ActiveModel.SubLDrawPartsList);

		int connectingGroupCount = 0;
		// Each pass takes the first remaining part, removes every part returned as connected to
		// it, and counts one group. The count is only correct if the returned set covers the whole
		// group.
		while (partList.Count != 0)
		{
			LDrawPart part = partList[0];
			var shares = GlobalConnectivityManager.Instance.getConnectedParts(part);

			foreach (LDrawPart share in shares)
			{
				partList.Remove(share);
			}

			connectingGroupCount++;
		}

		if (connectingGroupCount == 4)
		{
			testResult = TestResult.Success;
		}
		else
		{
			testResult = TestResult.Fail;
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
