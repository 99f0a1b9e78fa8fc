/*
 * Reads the new-parts review TSV and checks only the rows whose status column marks them as on the
 * test server. For each such row it checks the part mapping from item number to LDraw file. It
 * then checks that the file exists, that the model's description is no longer a ".dat" name, and
 * that connectivity data loads. Failures are logged with the item number and file name, and they
 * mark the overall result Fail while checking continues.
 */
using System.Collections;
using Script.Physics;
using Studio.DataModel.Info;

public class TestCase_NewParts : TestCase
{
	public TestCase_NewParts() : base()
	{

	}

	public override IEnumerator DoTest()
	{
		string inputFilePath = StudioPathInfoManager.MappingInfoDirectory + "[Studio] Review Status of New Parts.tsv";
		string[] lines = System.IO.File.ReadAllLines(inputFilePath);
		testResult = TestResult.Success;

		string msg = string.Empty;

		// Starts at 1 to skip the header row. Each row needs at least six tab-separated columns.
		for (int i = 1; i < lines.Length; i++)
		{
			string[] tokens = lines[i].Split('\t');

			// Both ids are lowercased before they are compared with partInfo.LDrawItemNo and used
			// for path lookups.
			string blItemNo = tokens[1].ToLower();
			string ldrawFileName = tokens[2].ToLower();
			string status = tokens[5];

			TestResult tempResult = TestResult.Success;

			if (!status.Equals("7. In TestServer"))
			{
				continue;
			}

			// PartInfo
			PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo);
			// The checks run as an else-if chain, so the first failure skips the rest. The
			// file-loading checks run only once the mapping matches and the file path exists.
			if (partInfo == null)
			{
				tempResult = TestResult.Fail;
				msg = "PartInfo is null";
			}
			else if (!partInfo.LDrawItemNo.Equals(ldrawFileName))
			{
				tempResult = TestResult.Fail;
				msg = "LDrawFilename is not matching: " + ldrawFileName + ", " + partInfo.LDrawItemNo;
			}
			// file open
			else if (LDrawPathLibrary.Instance.getPartPath(ldrawFileName) == null)
			{
				tempResult = TestResult.Fail;
				msg = "LDrawFile is not existing";
			}
			else
			{
				// Loading is awaited frame by frame with no timeout. The model must also become
				// fully loaded with physical info before its description can be read.
				while (!ModelLibrary.Instance.isModelLoaded(ldrawFileName) ||
					   !ConnectivityDatabaseService.Instance.IsPhysicsForModelLoaded(ldrawFileName))
				{
					yield return null;
				}

				LDrawModel model = ModelLibrary.Instance.GetModelForFileName(ldrawFileName);
				// the descriptiong can be changed whenever reloading the ldraw model.
				while (!model.IsFullyLoadedWithPhysicalInfo)
				{
					yield return null;
				}

				if (model.Description.EndsWith(".dat"))
				{
					tempResult = TestResult.Fail;
					msg = "Model description is wrong.";
				}

				if (ConnectivityDatabaseService.Instance.GetPhysicsListForModel(ldrawFileName) == null ||
					ConnectivityDatabaseService.Instance.GetPhysicsListForModel(ldrawFileName).Count == 0)
				{
					tempResult = TestResult.Fail;
					msg = "Problem in getting connectivity";
				}
			}

			if (tempResult == TestResult.Fail)
			{
				UnityEngine.Debug.Log(blItemNo + ", " + ldrawFileName + ": " + msg);
				testResult = tempResult;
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
