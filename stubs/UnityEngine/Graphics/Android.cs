// Stand-in for the Unity engine: the Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI) of a device without Java.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>A Java object on a device that has no Java: calls do nothing and answer defaults.
	/// A call that answers a Java object answers a new stand-in object (so chains such as
	/// currentActivity.getApplicationContext go on). java.io.File answers getUsableSpace,
	/// getFreeSpace and getTotalSpace from the real disk.</summary>
	public class AndroidJavaObject : IDisposable
	{
		readonly string _className;
		readonly object[] _args;

		public AndroidJavaObject(string className, params object[] args)
		{
			_className = className;
			_args = args ?? new object[0];
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			object known;
			if (Known(methodName, out known))
				return (ReturnType)Convert.ChangeType(known, typeof(ReturnType));
			return Answer<ReturnType>(methodName);
		}

		public void CallStatic(string methodName, params object[] args)
		{
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return Answer<FieldType>(fieldName);
		}

		public void Dispose()
		{
		}

		static T Answer<T>(string member)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(member);
			if (typeof(T) == typeof(AndroidJavaClass))
				return (T)(object)new AndroidJavaClass(member);
			return default(T);
		}

		/// <summary>The few answers a device without Java can still give for real.</summary>
		bool Known(string methodName, out object value)
		{
			value = null;
			if (_className == "java.io.File" && _args.Length > 0 && _args[0] is string)
			{
				try
				{
					string path = Path.GetFullPath((string)_args[0]);
					DriveInfo drive = new DriveInfo(Path.GetPathRoot(path));
					if (methodName == "getUsableSpace")
						value = drive.AvailableFreeSpace;
					else if (methodName == "getFreeSpace")
						value = drive.TotalFreeSpace;
					else if (methodName == "getTotalSpace")
						value = drive.TotalSize;
					else if (methodName == "exists")
						value = File.Exists(path) || Directory.Exists(path);
				}
				catch (Exception)
				{
					value = null;
				}
			}
			return value != null;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}
	}
}
