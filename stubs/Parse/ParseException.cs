// Stand-in for the Parse SDK: ParseException and its error codes.
using System;

namespace Parse
{
	/// <summary>An error the server (here the local store) reports, with its code.</summary>
	public class ParseException : Exception
	{
		/// <summary>
		/// The Parse SDK's ErrorCode has more codes than this stub declares, such as InvalidACL
		/// (123).
		/// </summary>
		public enum ErrorCode
		{
			OtherCause = -1,
			InternalServerError = 1,
			ConnectionFailed = 100,
			ObjectNotFound = 101,
			InvalidQuery = 102,
			InvalidClassName = 103,
			MissingObjectId = 104,
			InvalidKeyName = 105,
			InvalidPointer = 106,
			InvalidJSON = 107,
			CommandUnavailable = 108,
			NotInitialized = 109,
			IncorrectType = 111,
			Timeout = 124,
			InvalidEmailAddress = 125,
			DuplicateValue = 137,
			ScriptFailed = 141,
			ValidationFailed = 142,
			UsernameMissing = 200,
			PasswordMissing = 201,
			UsernameTaken = 202,
			EmailTaken = 203,
			EmailMissing = 204,
			EmailNotFound = 205,
			SessionMissing = 206,
			MustCreateUserThroughSignup = 207,
			AccountAlreadyLinked = 208,
			InvalidSessionToken = 209,
			LinkedIdMissing = 250,
			InvalidLinkedSession = 251,
			UnsupportedService = 252
		}

		public ParseException(ErrorCode code, string message, Exception cause = null) : base(message, cause)
		{
			Code = code;
		}

		public ErrorCode Code { get; private set; }
	}
}
