/*
 * Caches comment counts and comment lists per object id and refreshes them from FPManager at most
 * once per kGetFromWebInterval seconds while online. Each cache entry keeps separate timestamps
 * for its count and its list. Every successful fetch or post pushes the new count to all
 * registered listeners. GetCommentCount starts its own coroutine. GetComments and PostComment are
 * coroutines the caller must start, and they report through the CoroutineResult and list passed
 * in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;

public class CommentsController : MonoBehaviourSingleton<CommentsController>
{
	int kGetFromWebInterval = 300; // 5 mins

	public interface CommentCountListener
	{
		void OnCommentCountUpdate(string id, int commentCount);
	}
	
	/// <summary>
	/// Per-id cache entry; a time of 0 means that part has never been fetched.
	/// </summary>
	class ObjectComments
	{
		public float timeCommentCount;
		public int count;
		public float timeComments;
		public List<FPComment> comments = new List<FPComment>();
	};

	Dictionary<string, ObjectComments> comments = new Dictionary<string, ObjectComments>();
	List<CommentCountListener> listeners = new List<CommentCountListener>();

	/// <summary>
	/// True when offline, or when the value was fetched before and the interval has not passed.
	/// With a fetch at time 100 and an interval of 300, Time.time 350 uses the cache and 400
	/// refetches.
	/// </summary>
	private static bool ShouldUseCached(float timestamp, float interval)
	{
		return !ApplicationController.instance.HasInternetConnection() ||
				(timestamp != 0 && (Time.time < (timestamp + interval)));
	}
	
	private ObjectComments GetObjectComments(string id)
	{
		ObjectComments objectComments;
		if (!comments.TryGetValue(id, out objectComments))
			comments[id] = objectComments = new ObjectComments();

		return objectComments;
	}

	public void GetCommentCount(CommentCountListener listener, string id)
	{
		StartCoroutine(GetCommentCountCo(listener, id));
	}
	
	IEnumerator GetCommentCountCo(CommentCountListener listener, string id)
	{
		// A listener is added once and from then on hears count updates for every id, not just
		// this one.
		if (!listeners.Contains(listener))
			listeners.Add(listener);

		ObjectComments objectComments = GetObjectComments(id);
		if (ShouldUseCached(objectComments.timeCommentCount, kGetFromWebInterval))
		{
			// A cached answer goes only to the requesting listener; when a fetch fails, no
			// listener is notified.
			listener.OnCommentCountUpdate(id, objectComments.count);
		}
		else
		{
			CoroutineResult<bool> success = new CoroutineResult<bool>();
			CoroutineResult<int> count = new CoroutineResult<int>();
			yield return StartCoroutine(FPManager.Instance.CountComments(id, success, count));
			if (success.val)
			{
				objectComments.count = count.val;
				objectComments.timeCommentCount = Time.time;

				NotifyListeners(id, objectComments.count);
			}
		}
	}
	
	public IEnumerator GetComments(string id, CoroutineResult<bool> success, List<FPComment> resultComments)
	{			
		ObjectComments objectComments = GetObjectComments(id);
		if (ShouldUseCached(objectComments.timeComments, kGetFromWebInterval))
		{	
			success.val = true;
			// Appends to whatever the caller's list already holds.
			resultComments.AddRange(objectComments.comments);
			yield break;
		}

		yield return StartCoroutine(FPManager.Instance.GetComments(id, success, resultComments));
		if (success.val)
		{
			// Keeps the caller's list as the cache and also stamps the count time, so a later
			// count request is served from the cache.
			objectComments.comments = resultComments;
			objectComments.count = resultComments.Count;
			objectComments.timeComments = objectComments.timeCommentCount = Time.time;

			NotifyListeners(id, objectComments.count);
		}
	}
	
	public IEnumerator PostComment(string id, FPComment comment, CoroutineResult<bool> success)
	{
		ObjectComments objectComments = GetObjectComments(id);
		yield return StartCoroutine(FPManager.Instance.PostComment(comment, success));
		if (success.val)
		{
			// Updates the cache locally without changing either timestamp.
			objectComments.comments.Add(comment);
			objectComments.count++;
			NotifyListeners(id, objectComments.count);
		}
	}

	void NotifyListeners(string id, int commentCount)
	{
		foreach (var l in listeners)
			l.OnCommentCountUpdate(id, commentCount);
	}
}
