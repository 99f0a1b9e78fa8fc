/*
 * Runs a queue of TestCase coroutines one at a time while IsOnTesting is set. Each frame, Update
 * checks whether the previous case has completed. If so, it starts the case at testIndex and
 * points that case's onCompleted at HandleTestCaseCompleted. That handler moves to the next index
 * on success, or stops the run and shows the failing type on failure. Clearing IsOnTesting mid-run
 * fails the active case and resets testIndex to 0. Start queues only TestCase_NewParts.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutomatedTest : MonoBehaviour
{
	public bool IsOnTesting = false;
	public bool IsCurrentTestCompleted
	{
		get;
		set;
	}
	public int testIndex = 0;

	private List<TestCase> testCaseList = new List<TestCase>();
	private TestCase currentTestCase;

	void Start()
	{
		IsCurrentTestCompleted = true;
		testCaseList.Add(new TestCase_NewParts());
	}

	void Update()
	{
		if (IsOnTesting)
		{
			if (IsCurrentTestCompleted)
			{
				IsCurrentTestCompleted = false;
				if (testIndex < testCaseList.Count)
				{
					currentTestCase = testCaseList[testIndex];
				}
				else
				{
					IsOnTesting = false;
					IsCurrentTestCompleted = true;
					OkayWindow.Instantiate("Every tests are passed");
				}

				// Once the queue is exhausted, currentTestCase is already null from the last
				// completion handler, so nothing new is started.
				if (currentTestCase != null)
				{
					currentTestCase.onCompleted = HandleTestCaseCompleted;
					StartCoroutine(currentTestCase.DoTest());
				}
			}
		}
		else
		{
			if (currentTestCase != null)
			{
				HandleTestCaseCompleted(TestResult.Fail);
			}

			testIndex = 0;
		}
	}

	void HandleTestCaseCompleted(TestResult result)
	{
		if (result == TestResult.Success)
		{
			testIndex++;
		}
		else
		{
			IsOnTesting = false;
			OkayWindow.Instantiate("Failed to Test: " + currentTestCase.GetType());
		}
		currentTestCase.Finish();
		currentTestCase = null;

		IsCurrentTestCompleted = true;
	}
}
