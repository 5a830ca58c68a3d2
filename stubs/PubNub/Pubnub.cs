// Stand-in for the PubNub SDK: Pubnub, an in-process publish/subscribe bus (instances in one process see each other).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace PubNubMessaging.Core
{
	/// <summary>
	/// A PubNub client. Channels live in the process: a message published on a channel reaches every
	/// Pubnub instance subscribed to it (the sender too), under the same keys. Callbacks run on the main
	/// thread in a later frame, as the SDK's do. With T = string a callback gets JSON text, with T = object
	/// the same parsed into lists and dictionaries:
	/// subscribe message [message, "timetoken", "channel"]; connect [1, "Connected", "channel"];
	/// disconnect [1, "Unsubscribed from channel", "channel"]; publish [1, "Sent", "timetoken"];
	/// here-now [{"uuids": [...], "occupancy": n}, "channel"].
	/// </summary>
	public class Pubnub
	{
		class Subscription
		{
			public Pubnub Client;
			public string Channel;
			public Action<string> Deliver;
		}

		static readonly List<Subscription> subscriptions = new List<Subscription>();

		readonly string publishKey;
		readonly string subscribeKey;

		public Pubnub(string publishKey, string subscribeKey) : this(publishKey, subscribeKey, "", "", false)
		{
		}

		public Pubnub(string publishKey, string subscribeKey, string secretKey, string cipherKey, bool sslOn)
		{
			this.publishKey = publishKey ?? "";
			this.subscribeKey = subscribeKey ?? "";
			SessionUUID = Guid.NewGuid().ToString();
		}

		/// <summary>The client's id, as here-now lists it.</summary>
		public string SessionUUID { get; set; }

		static string[] Channels(string channel)
		{
			if (string.IsNullOrEmpty(channel) || channel.Trim().Length == 0)
			{
				throw new ArgumentException("Missing Channel");
			}
			return channel.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).Distinct().ToArray();
		}

		static string TimeToken()
		{
			return ((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks).ToString();
		}

		/// <summary>The callback in the form its type asks for.</summary>
		static Action<string> Wrap<T>(Action<T> callback)
		{
			if (callback == null)
			{
				return json => { };
			}
			return json =>
			{
				object value;
				if (typeof(T) == typeof(string))
				{
					value = json;
				}
				else if (typeof(T) == typeof(object))
				{
					value = Plain(JToken.Parse(json));
				}
				else
				{
					value = JToken.Parse(json).ToObject<T>();
				}
				callback((T)value);
			};
		}

		/// <summary>JSON as lists, dictionaries and plain values.</summary>
		static object Plain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Array:
					return token.Select(Plain).ToList();
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach (var property in ((JObject)token).Properties())
					{
						dict[property.Name] = Plain(property.Value);
					}
					return dict;
				default:
					return ((JValue)token).Value;
			}
		}

		public bool Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
		{
			var deliver = Wrap(userCallback);
			var connect = Wrap(connectCallback);
			foreach (string name in Channels(channel))
			{
				lock (subscriptions)
				{
					subscriptions.RemoveAll(s => s.Client == this && s.Channel == name);
					subscriptions.Add(new Subscription { Client = this, Channel = name, Deliver = deliver });
				}
				string json = new JArray(1, "Connected", name).ToString(Formatting.None);
				PubnubDispatcher.Post(() => connect(json));
			}
			return true;
		}

		public bool Unsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
		{
			var disconnect = Wrap(disconnectCallback);
			var user = Wrap(userCallback);
			foreach (string name in Channels(channel))
			{
				int removed;
				lock (subscriptions)
				{
					removed = subscriptions.RemoveAll(s => s.Client == this && s.Channel == name);
				}
				if (removed == 0)
				{
					string notSubscribed = new JArray(0, "Channel Not Subscribed", name).ToString(Formatting.None);
					PubnubDispatcher.Post(() => user(notSubscribed));
					continue;
				}
				string json = new JArray(1, "Unsubscribed from " + name, name).ToString(Formatting.None);
				PubnubDispatcher.Post(() => disconnect(json));
			}
			return true;
		}

		public bool Publish<T>(string channel, object message, Action<T> userCallback, Action<PubnubClientError> errorCallback)
		{
			if (string.IsNullOrEmpty(channel) || channel.Contains(","))
			{
				throw new ArgumentException("Missing Channel or Message");
			}
			if (publishKey.Length == 0)
			{
				var error = new PubnubClientError(0, "Invalid publish key", channel);
				if (errorCallback != null)
				{
					PubnubDispatcher.Post(() => errorCallback(error));
				}
				return false;
			}
			string token = TimeToken();
			// The message travels as JSON, as it does over the network.
			JToken body = message is string && IsJson((string)message) ? JToken.Parse((string)message) : JToken.FromObject(message ?? "");
			string json = new JArray(body, token, channel).ToString(Formatting.None);
			List<Subscription> receivers;
			lock (subscriptions)
			{
				receivers = subscriptions.Where(s => s.Channel == channel && s.Client.subscribeKey == subscribeKey).ToList();
			}
			foreach (Subscription receiver in receivers)
			{
				Action<string> deliver = receiver.Deliver;
				PubnubDispatcher.Post(() => deliver(json));
			}
			var sent = Wrap(userCallback);
			string reply = new JArray(1, "Sent", token).ToString(Formatting.None);
			PubnubDispatcher.Post(() => sent(reply));
			return true;
		}

		static bool IsJson(string text)
		{
			string t = text.Trim();
			return (t.StartsWith("{") && t.EndsWith("}")) || (t.StartsWith("[") && t.EndsWith("]"));
		}

		public bool HereNow<T>(string channel, Action<T> userCallback, Action<PubnubClientError> errorCallback)
		{
			if (string.IsNullOrEmpty(channel))
			{
				throw new ArgumentException("Missing Channel");
			}
			List<string> uuids;
			lock (subscriptions)
			{
				uuids = subscriptions.Where(s => s.Channel == channel && s.Client.subscribeKey == subscribeKey)
					.Select(s => s.Client.SessionUUID).Distinct().ToList();
			}
			var info = new JObject { ["uuids"] = new JArray(uuids), ["occupancy"] = uuids.Count };
			string json = new JArray(info, channel).ToString(Formatting.None);
			var reply = Wrap(userCallback);
			PubnubDispatcher.Post(() => reply(json));
			return true;
		}

		/// <summary>Leaves every channel; nothing more is delivered to this client.</summary>
		public void EndPendingRequests()
		{
			lock (subscriptions)
			{
				subscriptions.RemoveAll(s => s.Client == this);
			}
		}
	}

	/// <summary>An error passed to an error callback.</summary>
	public class PubnubClientError
	{
		public PubnubClientError(int statusCode, string message, string channel)
		{
			StatusCode = statusCode;
			Message = message;
			Description = message;
			Channel = channel;
		}

		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		public string Description { get; private set; }
		public string Channel { get; private set; }

		public override string ToString()
		{
			return "StatusCode=" + StatusCode + ", Message=" + Message + ", Channel=" + Channel;
		}
	}

	/// <summary>Runs the clients' callbacks on the main thread, once a frame.</summary>
	public class PubnubDispatcher : MonoBehaviour
	{
		static readonly Queue<Action> pending = new Queue<Action>();
		static PubnubDispatcher instance;

		internal static void Post(Action action)
		{
			lock (pending)
			{
				pending.Enqueue(action);
			}
			if (instance == null)
			{
				var go = new GameObject("PubnubDispatcher");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<PubnubDispatcher>();
			}
		}

		/// <summary>Runs the callbacks waiting now (the frame loop calls it through Update).</summary>
		public static void RunPending()
		{
			while (true)
			{
				Action action;
				lock (pending)
				{
					if (pending.Count == 0)
					{
						return;
					}
					action = pending.Dequeue();
				}
				action();
			}
		}

		void Update()
		{
			RunPending();
		}
	}
}
