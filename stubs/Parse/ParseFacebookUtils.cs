// Stand-in for the Parse SDK: ParseFacebookUtils; Facebook is never logged in, so every log-in fails.
using System;
using System.Threading.Tasks;

namespace Parse
{
	public static class ParseFacebookUtils
	{
		public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime tokenExpiration)
		{
			Func<ParseUser> logIn = () =>
			{
				throw new ParseException(ParseException.ErrorCode.InvalidLinkedSession, "Facebook is not logged in.");
			};
			return Task.Run(logIn);
		}
	}
}
