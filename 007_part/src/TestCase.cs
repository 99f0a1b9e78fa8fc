/*
 * Base for the coroutine tests that AutomatedTest runs. A subclass's DoTest sets testResult and
 * then invokes onCompleted. Finish then detaches that callback and logs the type and result
 * through the stopwatch slot that the constructor reset.
 */
using System.Collections;

public enum TestResult
{
	Success,
	Fail,
}

public abstract class TestCase
{
	public delegate void TestResultDelegate(TestResult testResult);
	public TestResultDelegate onCompleted;
	public bool isPassProcess = false;
	private TestResult m_TestResult;

	public abstract IEnumerator DoTest();

	public TestCase()
	{
		StudioStopWatch.Reset(100, false);
	}

	public TestResult testResult
	{
		get
		{
			return m_TestResult;
		}

		set
		{
			m_TestResult = value;
		}
	}

	public void Finish()
	{
		onCompleted = null;
		StudioStopWatch.Check(100, string.Empty + GetType() + ": " + testResult, 0L);
	}
}
