// Stand-in for the Parse SDK: ParseUser, users signed up and logged in against the local store.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>
	/// A user (class "_User"). Sign-up keeps the user name unique; log-in checks the stored password.
	/// The current user is kept in memory and in the store folder, so a restart keeps it.
	/// </summary>
	public class ParseUser : ParseObject
	{
		static ParseUser currentUser;
		static bool currentUserLoaded;
		string password;

		public ParseUser() : base(ParseStore.UserClass)
		{
		}

		public string Username
		{
			get { string value; return TryGetValue("username", out value) ? value : null; }
			set { this["username"] = value; }
		}

		public string Email
		{
			get { string value; return TryGetValue("email", out value) ? value : null; }
			set { this["email"] = value; }
		}

		public string Password
		{
			set { password = value; }
		}

		public string SessionToken { get; internal set; }

		public static ParseQuery<ParseUser> Query
		{
			get { return new ParseQuery<ParseUser>(); }
		}

		public static ParseUser CurrentUser
		{
			get
			{
				lock (ParseStore.Lock)
				{
					if (!currentUserLoaded)
					{
						currentUserLoaded = true;
						currentUser = LoadCurrentUserLocked();
					}
					return currentUser;
				}
			}
		}

		internal static void ResetCurrentUser()
		{
			currentUser = null;
			currentUserLoaded = false;
		}

		static ParseUser LoadCurrentUserLocked()
		{
			string file = ParseStore.CurrentUserFile;
			if (!File.Exists(file))
			{
				return null;
			}
			JObject saved = JObject.Parse(File.ReadAllText(file));
			string id = (string)saved["objectId"];
			JObject record = ParseStore.Get(ParseStore.UserClass, id);
			if (record == null)
			{
				return null;
			}
			var user = (ParseUser)FromRecordLocked(ParseStore.UserClass, id, record);
			user.SessionToken = (string)saved["sessionToken"];
			return user;
		}

		static void SetCurrentUserLocked(ParseUser user)
		{
			currentUser = user;
			currentUserLoaded = true;
			string file = ParseStore.CurrentUserFile;
			if (user == null)
			{
				if (File.Exists(file))
				{
					File.Delete(file);
				}
			}
			else
			{
				File.WriteAllText(file, new JObject { ["objectId"] = user.ObjectId, ["sessionToken"] = user.SessionToken }.ToString());
			}
		}

		internal override void BeforeSaveLocked(JObject record)
		{
			string name = (string)record["username"];
			if (name != null && dirtyKeys.Contains("username"))
			{
				bool taken = ParseStore.Class(ParseStore.UserClass).Properties()
					.Any(p => p.Name != ObjectId && (string)p.Value["username"] == name);
				if (taken)
				{
					throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
				}
			}
			string email = (string)record["email"];
			if (!string.IsNullOrEmpty(email) && dirtyKeys.Contains("email"))
			{
				bool taken = ParseStore.Class(ParseStore.UserClass).Properties()
					.Any(p => p.Name != ObjectId && (string)p.Value["email"] == email);
				if (taken)
				{
					throw new ParseException(ParseException.ErrorCode.EmailTaken, "The email address " + email + " has already been taken.");
				}
			}
			if (password != null)
			{
				record["password"] = ParseStore.HashPassword(password);
				password = null;
			}
			if (SessionToken != null)
			{
				record["sessionToken"] = SessionToken;
			}
		}

		internal override void AfterLoadLocked(JObject record)
		{
			if (ParseUser.currentUser != null && ParseUser.currentUser != this && ParseUser.currentUser.ObjectId == ObjectId)
			{
				SessionToken = ParseUser.currentUser.SessionToken;
			}
		}

		public Task SignUpAsync()
		{
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					// These client-side checks throw ParseException with UsernameMissing or
					// PasswordMissing here, whereas the SDK throws InvalidOperationException with
					// these same messages before anything is sent.
					if (string.IsNullOrEmpty(Username))
					{
						throw new ParseException(ParseException.ErrorCode.UsernameMissing, "Cannot sign up user with an empty name.");
					}
					if (string.IsNullOrEmpty(password))
					{
						throw new ParseException(ParseException.ErrorCode.PasswordMissing, "Cannot sign up user with an empty password.");
					}
					if (ObjectId != null)
					{
						throw new InvalidOperationException("Cannot sign up a user that already exists.");
					}
					SessionToken = ParseStore.NewSessionToken();
					try
					{
						SaveLocked(new System.Collections.Generic.HashSet<ParseObject>());
					}
					catch
					{
						SessionToken = null;
						throw;
					}
					SetCurrentUserLocked(this);
				}
			});
		}

		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					string hash = ParseStore.HashPassword(password);
					var match = ParseStore.Class(ParseStore.UserClass).Properties()
						.FirstOrDefault(p => (string)p.Value["username"] == username && (string)p.Value["password"] == hash);
					if (match == null || string.IsNullOrEmpty(username))
					{
						throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "invalid login parameters");
					}
					var record = (JObject)match.Value;
					string token = ParseStore.NewSessionToken();
					record["sessionToken"] = token;
					ParseStore.WriteClass(ParseStore.UserClass);
					var user = (ParseUser)FromRecordLocked(ParseStore.UserClass, match.Name, record);
					user.SessionToken = token;
					SetCurrentUserLocked(user);
					return user;
				}
			});
		}

		public static Task LogOutAsync()
		{
			return Task.Run(() => LogOut());
		}

		public static void LogOut()
		{
			lock (ParseStore.Lock)
			{
				SetCurrentUserLocked(null);
			}
		}

		/// <summary>Nothing is mailed; fails when no user has the address.</summary>
		public static Task RequestPasswordResetAsync(string email)
		{
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					bool known = ParseStore.Class(ParseStore.UserClass).Properties()
						.Any(p => !string.IsNullOrEmpty(email) && (string)p.Value["email"] == email);
					if (!known)
					{
						throw new ParseException(ParseException.ErrorCode.EmailNotFound, "no user found with email " + email);
					}
				}
			});
		}
	}
}
