using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using AssemblyCSharp;

using Parse;

public class ParseUtils
{
	/// <summary>
	/// Number of retries after the first attempt, so up to 4 attempts in total by default.
	/// </summary>
	private static int maxRetries = 3;

	public static int MaxRetries
	{
		set
		{
			maxRetries = value;
		}
	}

	// Executes the task, retrying until it is completed or max retries are reached.
	// If error is detected, report the exception through FPErrorHandler
	public static IEnumerator ExecuteTask(Func<Task> taskDelegate, string sourceFunction, CoroutineResult<bool> success)
	{
		return ExecuteTask<Task>(taskDelegate, sourceFunction, success, null, null);
	}

	public static IEnumerator ExecuteTask(Func<Task> taskDelegate, string sourceFunction, CoroutineResult<bool> success, CoroutineResult<AggregateException> exception)
	{
		return ExecuteTask<Task>(taskDelegate, sourceFunction, success, null, exception);
	}

	public static IEnumerator ExecuteTask<TResult>(Func<Task<TResult>> taskDelegate, string sourceFunction, CoroutineResult<bool> success, CoroutineResult<TResult> taskResult)
	{
		// The result is copied out only when the task succeeded.
		return ExecuteTask<Task<TResult>>(taskDelegate, sourceFunction, success, (task) => taskResult.val = task.Result, null);
	}

	// Executes the task, retrying until it is completed or max retries are reached.
	// If error is detected, report the exception through FPErrorHandler
	private static IEnumerator ExecuteTask<TTask>(Func<TTask> taskDelegate, string sourceFunction, CoroutineResult<bool> success, Action<TTask> resultHandlerDelegate, CoroutineResult<AggregateException> exception) where TTask : Task
	{
		int waitTime = 1;
		int retriesCount = 0;
		bool isDone = false;
		string errorLogMsg = string.Empty;
		string errorReportMsg = string.Empty;

		while (!isDone)
		{
			Debug.Log (String.Format("ExecuteTask [{0}] retriesCount[{1}] executing...", sourceFunction, retriesCount));
			TTask task = taskDelegate();

			while(!task.IsCompleted)
			{
				yield return null;
			}

			// Only faulted tasks are retried; a cancelled task ends the loop at once and counts as
			// a failure. With maxRetries 3 the check passes for counts 0, 1 and 2 and stops on the
			// fourth failure.
			isDone = task.IsFaulted ? retriesCount++ >= maxRetries : true;
			success.val = !task.IsCanceled && !task.IsFaulted;
			
			Debug.Log(String.Format("ExecuteTask [{0}] retriesCount[{1}] maxCount[{2}] executed done[{3}], success[{4}]", sourceFunction, retriesCount, maxRetries, isDone, success.val));

			if (!success.val)
			{
				errorLogMsg = FormatException(task.Exception, true);

				// if it is not done, we have to retry
				if (!isDone)
				{
					UnityEngine.Debug.LogWarning (errorLogMsg);

					Debug.Log(String.Format("ExecuteTask [{0}]: wait for some time.. [{1}]s ", sourceFunction, waitTime));
					// Waits 1, 2 and 4 seconds between the attempts.
					yield return new WaitForSeconds(waitTime);

					waitTime *= 2;  // exponentially backoff.
				}
				else
				{
					// If it is done, report the exception to handler.
					if (exception != null)
					{
						exception.val = task.Exception;
					}

					errorReportMsg = FormatException(task.Exception, false);
					// The handler gets the exception every time retries run out, even when the
					// caller also receives it through the exception result; a cancelled task has none.
					if (task.Exception != null)
						FPErrorHandler.HandleException(task.Exception);
				}

			}
			else if (resultHandlerDelegate != null)
			{
				resultHandlerDelegate(task);
			}
		}

		// Report the override error.
		if (!success.val)
		{
			Debug.LogError(errorLogMsg);
			FPErrorHandler.ReportError (FPErrorType.DontShowError, sourceFunction, errorReportMsg);
		}
	}

	private static string FormatException(AggregateException ex, bool includeCallstack)
	{
		// Error codes appear only for ParseException entries; the callstack is kept for the log
		// and left out of the report.
		string errorMsg = "Parse task error: " + "\n";

		if (ex == null)
		{
			return errorMsg + "  Error message: task was cancelled." + "\n";
		}

		foreach(Exception exception in ex.InnerExceptions)
		{
			if (exception is ParseException)
			{
				ParseException pex = exception as ParseException;
				errorMsg += "  Error code: " + pex.Code + "\n";
			}

			errorMsg += "  Error message: " + exception.Message + "\n";

			if (includeCallstack)
			{
				errorMsg += "  Callstack: " + "\n" + exception.StackTrace + "\n";
			}

			errorMsg += "\n";
		}

		return errorMsg;
	}

	public static IEnumerator ExecuteQuery<TParseObj>(MonoBehaviour parent, ParseQuery<TParseObj> query, string sourceFunction, CoroutineResult<bool> success, List<TParseObj> results) where TParseObj: ParseObject
	{
		// Parse has a max limit of 100, so we are going to stack every batch of 100 to query.
		query = query.Limit(100);

		// limit to 100 for now.
		bool done = false;
		int skip = 0;

		while(!done)
		{
			CoroutineResult<IEnumerable<TParseObj>> queryResult = new CoroutineResult<IEnumerable<TParseObj>>();
			// The same success flag is reused, so a failed page leaves the caller with partial
			// results and false.
			yield return parent.StartCoroutine(ExecuteTask<IEnumerable<TParseObj>>(()=>query.FindAsync(), sourceFunction, success, queryResult));

			// Check if query succeed.
			if (!success.val)
			{
				// Results from earlier pages stay in the list.
				yield break;
			}

			{
				List<TParseObj> newResults = new List<TParseObj>(queryResult.val);
				// A final page of exactly 100 costs one more query that returns nothing.
				done = newResults.Count < 100;

				results.AddRange(newResults);
			}

			if (!done)
			{
				// Skip sets the offset, so it grows by a page each time.
				skip += 100;
				query = query.Skip(skip);
			}
		}
	}


}
