// Stand-in for the Facebook SDK for Unity: FB and its results; Facebook is never logged in.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	/// <summary>A user's token; there is none, since nobody logs in.</summary>
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken
		{
			get { return null; }
		}

		public string UserId { get; private set; }
		public string TokenString { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
	}

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get { return null; } }
	}

	/// <summary>The SDK's entry point. Init succeeds; a log-in is cancelled; Graph calls fail.</summary>
	public static class FB
	{
		public static bool IsLoggedIn
		{
			get { return false; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogOut()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null)
			{
				// The callback runs at once, inside this call, with no dialog and no token. The
				// real SDK shows its login dialog and answers later. Code that waits for that
				// later answer runs here before this call returns.
				callback(new Result { Cancelled = true, ResultDictionary = new Dictionary<string, object> { { "cancelled", true } }, RawResult = "{\"cancelled\":true}" });
			}
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			if (callback != null)
			{
				const string error = "Facebook is not logged in.";
				callback(new Result { Error = error, ResultDictionary = new Dictionary<string, object>(), RawResult = "{\"error\":\"" + error + "\"}" });
			}
		}
	}
}
