// Engine stand-in: Object.Instantiate, copying a hierarchy and the fields Unity's serializer would copy, then waking the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Type[] Core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject), typeof(Transform), typeof(RectTransform), typeof(ScriptableObject) };

		internal static Transform TransformOf(Object o) { var go = o as GameObject; return go != null ? go.transform : ((Component)o).transform; }

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = original.CloneShallow();
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			EngineLoop.BeginBatch();
			GameObject root;
			try
			{
				root = CloneTree(srcGo, null, map, pairs);
				root.name = srcGo.name + "(Clone)";
				foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
				if (parent != null) root.transform.SetParent(parent, worldPositionStays);
			}
			finally { EngineLoop.EndBatch(); }
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(src.name, src.transform is RectTransform) { tag = src.tag, layer = src.layer };
			go.activeSelfField = src.activeSelfField;
			map[src] = go;
			var st = src.transform; var dt = go.transform;
			map[st] = dt;
			dt.localPosition = st.localPosition; dt.localScale = st.localScale; dt.localRotation = st.localRotation; dt.localEulerAngles = st.localEulerAngles;
			var srt = st as RectTransform; var drt = dt as RectTransform;
			if (srt != null) { drt.anchorMin = srt.anchorMin; drt.anchorMax = srt.anchorMax; drt.sizeDelta = srt.sizeDelta; drt.pivot = srt.pivot; drt.offsetMin = srt.offsetMin; drt.offsetMax = srt.offsetMax; }
			foreach (var c in src.components.Skip(1))
			{
				if (c.destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.gameObjectField = go;
				nc.SetNameOnly(go.name);
				var b = c as Behaviour;
				if (b != null) ((Behaviour)nc).enabledField = b.enabledField;
				go.components.Add(nc);
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			if (parent != null) { dt.parentField = parent; parent.children.Add(dt); }
			foreach (var child in st.children.ToArray()) CloneTree(child.gameObject, dt, map, pairs);
			return go;
		}

		static bool IsStandIn(Type t) { var ns = t.Namespace ?? ""; return ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro"); }

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && !Core.Contains(t) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (IsStandIn(t) || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
				}
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (var f in SerializedFields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), f.GetValue(dst), map));
		}

		static object Copy(object value, object fallback, Dictionary<Object, Object> map)
		{
			// A null field stays null in the copy; Unity's serializer instead gives a clone an
			// empty string, array or list, or a new instance of a serializable class, in place of
			// null.
			if (value == null) return null;
			var obj = value as Object;
			if (obj != null) { Object mapped; return map.TryGetValue(obj, out mapped) ? mapped : obj; }
			var type = value.GetType();
			if (value is string || type.IsPrimitive || type.IsEnum) return value;
			if (type.IsValueType)
			{
				if (!type.IsSerializable || IsStandIn(type) || type.Assembly == typeof(object).Assembly) return value;
				var boxed = Activator.CreateInstance(type);
				foreach (var f in SerializedFields(type)) f.SetValue(boxed, Copy(f.GetValue(value), f.GetValue(boxed), map));
				return boxed;
			}
			if (value is Delegate) return fallback;
			var array = value as Array;
			if (array != null)
			{
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (var i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), null, map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value) if (!(item is Delegate)) list.Add(Copy(item, null, map));
				return list;
			}
			var dict = value as IDictionary;
			// Dictionaries are copied entry by entry here, whereas Unity's serializer skips
			// Dictionary fields, so under Unity the clone keeps whatever its own constructor or
			// field initializer put there.
			if (dict != null && type.IsGenericType)
			{
				var copy = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry e in dict) copy[Copy(e.Key, null, map)] = Copy(e.Value, null, map);
				return copy;
			}
			if (!type.IsSerializable && !IsStandIn(type)) return fallback;
			var clone = Activator.CreateInstance(type, true);
			foreach (var f in SerializedFields(type)) f.SetValue(clone, Copy(f.GetValue(value), f.GetValue(clone), map));
			return clone;
		}
	}
}
