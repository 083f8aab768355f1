// Engine stand-in: the Android Java bridge (AndroidJavaObject, AndroidJavaClass) and Social; each Java call prints what it is given, a call typed AndroidJavaObject answers a new empty Java reference, any other typed call the type's default.
using System;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		static string Show(object a) { return a is string ? "\"" + a + "\"" : a == null ? "null" : a.ToString(); }
		static T Answer<T>(string className, string member)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + member);
			return default(T);
		}
		static void Print(string className, string method, object[] args)
		{
			Console.WriteLine("[java] " + className + "." + method + "(" + string.Join(", ", (args ?? new object[0]).Select(a => Show(a)).ToArray()) + ")");
		}

		public void Call(string methodName, params object[] args) { Print(className, methodName, args); }
		public T Call<T>(string methodName, params object[] args) { Print(className, methodName, args); return Answer<T>(className, methodName); }
		public void CallStatic(string methodName, params object[] args) { Print(className, methodName, args); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(className, fieldName); }
		public void Dispose() { }
		public override string ToString() { return className; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	/// <summary>The social platform; the one a platform library activates shows its own UI.</summary>
	public static class Social
	{
		public static ISocialPlatform Active { get; set; }

		public static void ShowAchievementsUI()
		{
			if (Active != null) Active.ShowAchievementsUI();
			else Console.WriteLine("Social.ShowAchievementsUI: no social platform is active");
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		void ShowAchievementsUI();
	}
}
