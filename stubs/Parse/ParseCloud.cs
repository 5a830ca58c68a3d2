// Stand-in for the Parse SDK: ParseCloud, the app's server functions run over the local store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>
	/// The server functions the app calls, run for the signed-in user (the caller) over the local store.
	/// Users are named by e-mail. A friend invite lands in the invitee's "recievedInvites"; accepting it
	/// makes both users "friends" and drops it from the caller's received and the inviter's "sentInvites";
	/// rejecting drops it; removing a friend ends the friendship on both sides. An event e-mail is kept in
	/// the class "EventEmail" (nothing is mailed). A name the server has not fails as an unknown function.
	/// </summary>
	public static class ParseCloud
	{
		static readonly Dictionary<string, Func<string, IDictionary<string, object>, string>> functions = new Dictionary<string, Func<string, IDictionary<string, object>, string>>
		{
			{ "SendFriendInvite", (me, p) => Invite(me, UserId(p, "userToInvite")) },
			{ "AcceptFriendRequest", (me, p) => Accept(me, UserId(p, "acceptedFromUser")) },
			{ "RejectFriendRequest", (me, p) => Reject(me, UserId(p, "rejectedFromUser")) },
			{ "RemoveFriend", (me, p) => Unfriend(me, UserId(p, "RemovedFromUser")) },
			{ "SendEventEmailForUserSubscription", (me, p) => Mail("SendEventEmailForUserSubscription", p) },
		};

		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			return Task.Run(() =>
			{
				Func<string, IDictionary<string, object>, string> function;
				if (!functions.TryGetValue(name, out function))
				{
					throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\"");
				}
				string result;
				lock (ParseStore.Lock)
				{
					ParseUser caller = ParseUser.CurrentUser;
					if (caller == null)
					{
						throw new ParseException(ParseException.ErrorCode.SessionMissing, "No user is logged in.");
					}
					result = function(caller.ObjectId, parameters ?? new Dictionary<string, object>());
					ParseStore.WriteClass(ParseStore.UserClass);
				}
				T converted;
				if (!ParseStore.TryConvert(result, out converted))
				{
					throw new ParseException(ParseException.ErrorCode.OtherCause, "The result of " + name + " is not a " + typeof(T).Name + ".");
				}
				return converted;
			});
		}

		static string Invite(string me, string invitee)
		{
			Relate(invitee, "recievedInvites", me, true);
			return "Invited " + invitee;
		}

		static string Accept(string me, string inviter)
		{
			Reject(me, inviter);
			Relate(me, "friends", inviter, true);
			Relate(inviter, "friends", me, true);
			return "Friends with " + inviter;
		}

		static string Reject(string me, string inviter)
		{
			Relate(me, "recievedInvites", inviter, false);
			Relate(inviter, "sentInvites", me, false);
			return "Rejected " + inviter;
		}

		static string Unfriend(string me, string friend)
		{
			Relate(me, "friends", friend, false);
			Relate(friend, "friends", me, false);
			return "Removed " + friend;
		}

		/// <summary>The id of the user whose e-mail is the parameter's value.</summary>
		static string UserId(IDictionary<string, object> parameters, string key)
		{
			object email;
			parameters.TryGetValue(key, out email);
			var user = ParseStore.Class(ParseStore.UserClass).Properties().FirstOrDefault(p => email != null && (string)p.Value["email"] == email.ToString());
			if (user == null)
			{
				throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No user has the e-mail " + email + ".");
			}
			return user.Name;
		}

		/// <summary>Adds the other user to (or removes them from) a user relation of the owner.</summary>
		static void Relate(string owner, string key, string other, bool add)
		{
			JObject record = ParseStore.Get(ParseStore.UserClass, owner);
			string className;
			List<string> ids = ParseStore.RelationIds(record, key, out className);
			ids.Remove(other);
			if (add)
			{
				ids.Add(other);
			}
			record[key] = new JObject { ["__type"] = "Relation", ["className"] = ParseStore.UserClass, ["objectIds"] = new JArray(ids) };
			record["updatedAt"] = ParseStore.FormatDate(DateTime.UtcNow);
		}

		static string Mail(string eventName, IDictionary<string, object> parameters)
		{
			var mail = new ParseObject("EventEmail");
			mail["event"] = eventName;
			foreach (var parameter in parameters)
			{
				mail[parameter.Key] = parameter.Value;
			}
			mail.SaveLocked(new HashSet<ParseObject>());
			return "Kept " + mail.ObjectId;
		}
	}
}
