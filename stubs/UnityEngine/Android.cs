// Stand-in for the Unity engine's bridge to Android's Java classes (UnityEngine): AndroidJavaClass
// and AndroidJavaObject dispatch by Java class name to the C# stand-ins of the app's Java plugin
// and of the device in stubs/Android, marked with [JavaClass].
using System;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public class JavaClass : Attribute
	{
		public readonly string name;
		public JavaClass(string name) { this.name = name; }
	}

	public class AndroidJavaObject : IDisposable
	{
		internal readonly Type type;
		public readonly string className;

		public AndroidJavaObject(string className)
		{
			this.className = className;
			foreach (Type t in typeof(AndroidJavaObject).Assembly.GetTypes())
			{
				JavaClass j = t.GetCustomAttribute<JavaClass>();
				if (j != null && j.name == className) type = t;
			}
			if (type == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
		}

		MethodInfo Method(string name)
		{
			MethodInfo m = type.GetMethod(name, BindingFlags.Public | BindingFlags.Static);
			if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + className + "." + name);
			return m;
		}

		public void CallStatic(string method, params object[] args) { Method(method).Invoke(null, args); }
		public T CallStatic<T>(string method, params object[] args) { return (T)Method(method).Invoke(null, args); }
		public T GetStatic<T>(string field)
		{
			PropertyInfo p = type.GetProperty(field, BindingFlags.Public | BindingFlags.Static);
			if (p == null) throw new Exception("java.lang.NoSuchFieldError: " + className + "." + field);
			return (T)p.GetValue(null);
		}
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
