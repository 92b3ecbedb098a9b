// Stand-in for the Unity engine's Android bridge (AndroidJavaClass, AndroidJavaObject). There is
// no Java side: the app's activity is an object that records every call made on it, in order,
// for the host to print and the tests to read.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		/// <summary>Each Call(name, args) as "name: args joined with ','".</summary>
		public readonly List<string> calls = new List<string>();

		public AndroidJavaObject(string className, params object[] args) { }

		public void Call(string methodName, params object[] args)
		{
			var parts = new string[args == null ? 0 : args.Length];
			for (int i = 0; i < parts.Length; i++) parts[i] = Convert.ToString(args[i], CultureInfo.InvariantCulture);
			calls.Add(methodName + ": " + string.Join(",", parts));
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		const string UnityPlayer = "com.unity3d.player.UnityPlayer";
		readonly string name;

		/// <summary>The activity that UnityPlayer.currentActivity gives (a new one after PlayerLoop.Reset).</summary>
		public static AndroidJavaObject currentActivity { get; private set; } = NewActivity();

		static AndroidJavaObject NewActivity() { return new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity"); }
		internal static void Reset() { currentActivity = NewActivity(); }

		public AndroidJavaClass(string className) : base(className) { name = className; }

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			if (name == UnityPlayer && fieldName == "currentActivity" && currentActivity is FieldType activity) return activity;
			throw new Exception("AndroidJavaException: java.lang.NoSuchFieldError: no static field " + fieldName + " in " + name);
		}
	}
}
