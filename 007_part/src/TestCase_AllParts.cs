/*
 * Checks every item in every BL-mode category against the master palette. An item fails if its
 * LDraw file path is missing, if its loaded model's description still ends in ".dat", or if it has
 * no connectivity physics. Failures are logged per item, and the shared result turns Fail without
 * stopping the loop.
 */
using System.Collections;
using Script.Physics;
using System.Collections.Generic;

public class TestCase_AllParts : TestCase
{
	public TestCase_AllParts() : base()
	{
	}

	public override IEnumerator DoTest()
	{
		testResult = TestResult.Success;

		string msg = string.Empty;
		BucketLibrary.Instance.CurrentPalette = BucketLibrary.Instance.MasterPalette;

		foreach (Bucket bucket in BucketLibrary.Instance.CategoriesForBLMode)
		{
			foreach (BucketItem item in bucket.AllBucketItemList)
			{
				TestResult tempTestResult = TestResult.Success;

				string ldrawItemNo = item.ModelFileName;

				// file open
				if (LDrawPathLibrary.Instance.getPartPath(ldrawItemNo) == null)
				{
					tempTestResult = TestResult.Fail;
					msg = "LDrawFile is not existing";
				}
				else
				{
					// Yields a frame at a time until both the model and its physics report loaded.
					// There is no timeout, so a model that never loads holds the coroutine here.
					while (!ModelLibrary.Instance.isModelLoaded(ldrawItemNo) ||
					       !ConnectivityDatabaseService.Instance.IsPhysicsForModelLoaded(ldrawItemNo))
					{
						yield return null;
					}

					LDrawModel model = ModelLibrary.Instance.GetModelForFileName(ldrawItemNo);
					// the descriptiong can be changed whenever reloading the ldraw model.
					while (!model.IsFullyLoadedWithPhysicalInfo)
					{
						yield return null;
					}

					if (model.Description.EndsWith(".dat"))
					{
						tempTestResult = TestResult.Fail;
						msg = "Model description is wrong.";
					}

					if (ConnectivityDatabaseService.Instance.GetPhysicsListForModel(ldrawItemNo) == null ||
						ConnectivityDatabaseService.Instance.GetPhysicsListForModel(ldrawItemNo).Count == 0)
					{
						tempTestResult = TestResult.Fail;
						msg = "Problem in getting connectivity: " + item.Description;
					}
				}

				// Only a failing item touches testResult. One failure therefore marks the whole
				// run Fail, while later successes cannot reset it.
				if (tempTestResult == TestResult.Fail)
				{
					UnityEngine.Debug.Log(item.ModelFileName + ": " + msg);
					testResult = tempTestResult;
				}
			}
		}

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
