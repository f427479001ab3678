/*
 * Outcome of a test or step: a result kind, a message that defaults to empty, and optional child
 * results.
 */
using Brivatec.Sdk;
using QuareTor.Sdk;
using System.Collections.Generic;

namespace Pegasus.Test
{
	public class TestResult
	{
		public enum ResultType
		{
			Ok,
			Error,
			Warning
		}

		public ResultType Result;
		public string Message;

		public List<TestResult> ChildResults;

		public TestResult(ResultType result, string message = "")
		{
			Result = result;
			Message = message;
		}
	}
}
