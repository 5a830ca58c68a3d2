// Stand-in for RSG Promises: a small promise that runs its handlers when it is resolved or rejected.
using System;
using System.Collections.Generic;

namespace RSG
{
	public interface IPromise
	{
		IPromise Then(Action onResolved);
		IPromise Catch(Action<Exception> onRejected);
	}

	public class Promise : IPromise
	{
		enum State { Pending, Resolved, Rejected }

		State state = State.Pending;
		Exception error;
		readonly List<Action> resolved = new List<Action>();
		readonly List<Action<Exception>> rejected = new List<Action<Exception>>();

		public void Resolve()
		{
			if (state != State.Pending)
			{
				throw new InvalidOperationException("The promise is already settled.");
			}
			state = State.Resolved;
			foreach (Action action in resolved)
			{
				action();
			}
			resolved.Clear();
			rejected.Clear();
		}

		public void Reject(Exception ex)
		{
			if (state != State.Pending)
			{
				throw new InvalidOperationException("The promise is already settled.");
			}
			state = State.Rejected;
			error = ex;
			foreach (Action<Exception> action in rejected)
			{
				action(ex);
			}
			resolved.Clear();
			rejected.Clear();
		}

		public IPromise Then(Action onResolved)
		{
			var next = new Promise();
			Action run = () =>
			{
				try
				{
					onResolved();
					next.Resolve();
				}
				catch (Exception ex)
				{
					next.Reject(ex);
				}
			};
			Action<Exception> pass = ex => next.Reject(ex);
			if (state == State.Resolved) run();
			else if (state == State.Rejected) pass(error);
			else { resolved.Add(run); rejected.Add(pass); }
			return next;
		}

		public IPromise Catch(Action<Exception> onRejected)
		{
			var next = new Promise();
			Action<Exception> handle = ex =>
			{
				// Unlike RSG, which rejects the returned promise when onRejected throws, nothing
				// here catches that exception, so it escapes from whichever call ran the handler,
				// Reject or Catch.
				onRejected(ex);
				next.Resolve();
			};
			if (state == State.Rejected) handle(error);
			else if (state == State.Resolved) next.Resolve();
			else { rejected.Add(handle); resolved.Add(next.Resolve); }
			return next;
		}
	}
}
