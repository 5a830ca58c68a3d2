// Stand-in for Unity Test Tools: IntegrationTest.Pass/Fail, recorded in a list the host or a test reads.
using System.Collections.Generic;
using UnityEngine;

public static class IntegrationTest
{
	public class Result
	{
		public string name;
		public GameObject gameObject;
		public bool passed;
		public string reason;
	}

	/// <summary>Every Pass and Fail call, in order.</summary>
	public static readonly List<Result> Results = new List<Result>();

	public static void Pass()
	{
		Pass(null);
	}

	public static void Pass(GameObject go)
	{
		lock (Results)
		{
			Results.Add(new Result { name = go == null ? null : go.name, gameObject = go, passed = true });
		}
	}

	public static void Fail(GameObject go)
	{
		Fail(go, null);
	}

	public static void Fail(GameObject go, string reason)
	{
		lock (Results)
		{
			Results.Add(new Result { name = go == null ? null : go.name, gameObject = go, passed = false, reason = reason });
		}
	}
}
