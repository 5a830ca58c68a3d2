// Stand-in for Fabric (Crashlytics, Answers): calls are taken and nothing is sent.
using System;
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void Log(string message) { }
		public static void SetUserIdentifier(string identifier) { }
		public static void SetKeyValue(string key, string value) { }
		public static void RecordCustomException(string name, string reason, string stackTrace) { }
	}
}

namespace Fabric.Answers
{
	public static class Answers
	{
		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null) { }
	}
}
