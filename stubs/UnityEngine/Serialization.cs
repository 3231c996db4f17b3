// Stand-in for the Unity engine's serialization (UnityEngine): which fields of a component are
// serialized (public or [SerializeField], of a serializable type) and how Instantiate copies them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Serialization
	{
		static readonly Dictionary<Type, List<FieldInfo>> cache = new Dictionary<Type, List<FieldInfo>>();

		internal static List<FieldInfo> Fields(Type type)
		{
			List<FieldInfo> list;
			if (cache.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
						list.Add(f);
			cache[type] = list;
			return list;
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType()) && !t.GetElementType().IsArray;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			return !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
				&& !t.IsGenericType;
		}

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
				f.SetValue(dst, Clone(f.GetValue(src), f.FieldType, map));
		}

		static object Clone(object v, Type t, Dictionary<Object, Object> map)
		{
			// A null value stays null in the copy; Unity's serializer turns a null array, list or
			// serializable-class field into an empty array or list or a new instance.
			if (v == null) return null;
			Object o = v as Object;
			if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (t.IsArray)
			{
				Array a = (Array)v;
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(Clone(a.GetValue(i), t.GetElementType(), map), i);
				return r;
			}
			if (v is IList && t.IsGenericType)
			{
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) r.Add(Clone(e, t.GetGenericArguments()[0], map));
				return r;
			}
			if (t.IsValueType && t.Namespace == "UnityEngine") return v;
			object copy = Activator.CreateInstance(v.GetType(), true);
			CopyFields(v, copy, map);
			return copy;
		}
	}
}
