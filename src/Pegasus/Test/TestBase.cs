/*
 * Base for runnable tests. A caller initializes the test with content and a log path, reads
 * GetSteps, calls RunStep for each index and reads GetLastMessage for detail.
 */
using System;

using Brivatec.Sdk;
using QuareTor.Sdk;

namespace Pegasus.Test
{
	public abstract class TestBase
	{
		public enum RunModeType : int
		{
			Editor = 0x02,
			Game = 0x04,
			/// <summary>
			/// Both is Editor 0x02 combined with Game 0x04.
			/// </summary>
			Both = 0x06,
		}
		
		public RunModeType RunMode;
		public TestResult[] Results;
		
		protected string _testName;
		protected string _lastMessage;

		public abstract bool InitializeTest(IContentManager contentManager, string filename);
        public abstract int GetSteps();
		public abstract TestResult RunStep(int stepIndex);

		protected TestBase()
		{

		}

		public virtual string GetStepName(int stepIndex)
		{
			return String.Format("Step {0}", stepIndex + 1);
		}

		public string GetTestName()
		{
			return _testName;
		}

		public string GetLastMessage()
		{
			return _lastMessage;
		}
	}
}
