// Engine stand-in: Unity's object model (Object, GameObject, Component, Transform, Behaviour, MonoBehaviour), run headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61 }

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	/// <summary>
	/// The constructor arguments are dropped in this stub, unlike Unity, where HeaderAttribute,
	/// TooltipAttribute, RangeAttribute and TextAreaAttribute keep them in public fields (header,
	/// tooltip, min and max, minLines and maxLines).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float a, float b) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int a, int b) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
	[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string m) { } }

	public class Object
	{
		static int nextId;
		readonly int id = ++nextId;
		internal bool destroyed;
		string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }
		public HideFlags hideFlags { get; set; }
		public override int GetHashCode() { return id; }
		public override bool Equals(object other)
		{
			if (other == null) return destroyed;
			return ReferenceEquals(this, other);
		}
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a)) return IsNull(b);
			if (IsNull(b)) return false;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		internal Object CloneShallow() { return (Object)MemberwiseClone(); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false); }
		/// <summary>
		/// The rotation argument is ignored here, unlike Unity, which gives the clone that world
		/// rotation as well as the position.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			var o = (T)Cloner.Instantiate(original, parent, false);
			Cloner.TransformOf(o).position = position;
			return o;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineLoop.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored and every live object goes to EngineLoop.DestroyNow,
		/// unlike Unity, which refuses to destroy an asset unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			EngineLoop.DestroyNow(obj);
		}
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			var root = go.transform.root.gameObject;
			root.MoveToScene(SceneManager.DontDestroyOnLoadScene);
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in EngineLoop.LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.components)
					if (type.IsInstanceOfType(c) && (!(c is Behaviour) || ((Behaviour)c).enabled)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfField = true;
		internal Scene sceneField;
		internal bool isAsset;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			AttachNew(typeof(Transform));
			sceneField = EngineLoop.SceneForNewObjects();
			EngineLoop.Register(this);
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool rectTransform)
		{
			this.name = name;
			AttachNew(rectTransform ? typeof(RectTransform) : typeof(Transform));
			sceneField = EngineLoop.SceneForNewObjects();
			EngineLoop.Register(this);
		}

		Component AttachNew(Type t)
		{
			var c = (Component)Activator.CreateInstance(t, true);
			c.gameObjectField = this;
			c.name = name;
			components.Add(c);
			return c;
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public override string name { get { return base.name; } set { base.name = value; foreach (var c in components) c.SetNameOnly(value); } }
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which rejects a tag that is
		/// not defined in its tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return activeSelfField; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !activeSelfField) return false;
				var p = transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		public Scene scene { get { return transform.root.gameObject.sceneField; } }

		public void SetActive(bool value)
		{
			if (activeSelfField == value) return;
			var parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
			if (!parentActive) { activeSelfField = value; return; }
			if (value)
			{
				activeSelfField = true;
				EngineLoop.Activate(this);
			}
			else
			{
				EngineLoop.Deactivate(this);
				activeSelfField = false;
			}
		}

		internal void MoveToScene(Scene s)
		{
			sceneField = s;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(components[0] is RectTransform))
				{
					var old = components[0] as Transform;
					var rt = new RectTransform { gameObjectField = this };
					rt.CopyHierarchyFrom(old);
					components[0] = rt;
					return rt;
				}
				return components[0];
			}
			// No RequireComponent dependencies are added here, unlike Unity's AddComponent, which
			// adds them first; Prefabs.Create adds them itself when it builds from a file.
			var c = AttachNew(type);
			Prefabs.Defaults(c);
			EngineLoop.OnComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		internal IEnumerable<object> GetComponentsInChildren(Type t, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (var c in components) if (!c.destroyed && t.IsInstanceOfType(c)) yield return c;
			foreach (Transform child in transform)
				foreach (var c in child.gameObject.GetComponentsInChildren(t, includeInactive)) yield return c;
		}
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				var c = t.gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		public void SendMessage(string method) { SendMessage(method, null); }
		public void SendMessage(string method, object value)
		{
			foreach (var c in components.ToArray()) if (c is MonoBehaviour) EngineLoop.Call(c, method, value);
		}

		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined just gives an empty array here, unlike Unity, which throws
			// for it.
			return EngineLoop.LiveObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject gameObjectField;
		public GameObject gameObject { get { return gameObjectField; } }
		public Transform transform { get { return gameObjectField == null ? null : gameObjectField.transform; } }
		public override string name { get { return gameObjectField == null ? base.name : gameObjectField.name; } set { if (gameObjectField != null) gameObjectField.name = value; else base.name = value; } }
		internal void SetNameOnly(string n) { base.name = n; }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool enabledField = true;
		public bool enabled
		{
			get { return enabledField; }
			set
			{
				if (enabledField == value) return;
				enabledField = value;
				EngineLoop.OnEnabledChanged(this);
			}
		}
		public bool isActiveAndEnabled { get { return enabledField && gameObject != null && gameObject.activeInHierarchy && !destroyed; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal bool done;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal object waitingFor;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine((IEnumerator)EngineLoop.Call(this, methodName, null));
		}
		public void StopAllCoroutines() { EngineLoop.StopAllCoroutines(this); }
		public void Invoke(string methodName, float time) { EngineLoop.Invoke(this, methodName, time, -1f); }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type t)
		{
			var so = (ScriptableObject)Activator.CreateInstance(t, true);
			EngineLoop.Call(so, "Awake", null);
			EngineLoop.Call(so, "OnEnable", null);
			return so;
		}
	}

	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localEulerAngles { get; set; }
		/// <summary>
		/// eulerAngles is only localEulerAngles here, and both are kept apart from localRotation,
		/// unlike Unity, where they are world and local views of one rotation.
		/// </summary>
		public Vector3 eulerAngles { get { return localEulerAngles; } set { localEulerAngles = value; } }
		public Vector3 position
		{
			// Only offsets are added, without the parents' rotation and scale that Unity applies:
			// a parent at (10,0,0) with localScale 2 and a child at local (1,0,0) gives (11,0,0)
			// here but (12,0,0) in Unity.
			get { return parentField == null ? localPosition + RootOrigin() : parentField.position + localPosition; }
			set { localPosition = parentField == null ? value - RootOrigin() : value - parentField.position; }
		}
		internal virtual Vector3 RootOrigin() { return Vector3.zero; }
		public Transform parent { get { return parentField; } set { SetParent(value); } }
		public Transform root { get { var t = this; while (t.parentField != null) t = t.parentField; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public void SetParent(Transform p) { SetParent(p, true); }
		/// <summary>
		/// worldPositionStays is ignored and localPosition is kept, so the world position follows
		/// the new parent, unlike Unity, which adjusts localPosition to keep the world position
		/// when the flag is true.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentField) return;
			var wasActive = gameObject.activeInHierarchy;
			if (parentField != null) parentField.children.Remove(this);
			else if (p != null) gameObject.MoveToScene(p.gameObject.scene);
			parentField = p;
			if (p != null) p.children.Add(this);
			else gameObject.MoveToScene(EngineLoop.SceneForNewObjects());
			EngineLoop.HierarchyChanged(gameObject, wasActive);
		}
		public Transform Find(string n)
		{
			if (n.Contains("/"))
			{
				var t = this;
				foreach (var part in n.Split('/')) { t = t == null ? null : t.Find(part); }
				return t;
			}
			return children.FirstOrDefault(c => c.name == n);
		}
		public int GetSiblingIndex() { return parentField == null ? 0 : parentField.children.IndexOf(this); }
		public void SetSiblingIndex(int i)
		{
			if (parentField == null) return;
			var list = parentField.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(i, list.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		/// <summary>
		/// relativeTo is ignored and only localEulerAngles changes, while localRotation stays
		/// untouched, unlike Unity's Rotate.
		/// </summary>
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) { localEulerAngles += eulers; }
		/// <summary>
		/// Only the position is subtracted, without the inverse rotation and scale that Unity
		/// applies.
		/// </summary>
		public Vector3 InverseTransformPoint(Vector3 p) { return p - position; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		internal void CopyHierarchyFrom(Transform old)
		{
			parentField = old.parentField;
			if (parentField != null) parentField.children[parentField.children.IndexOf(old)] = this;
			children.AddRange(old.children);
			foreach (var c in children) c.parentField = this;
			localPosition = old.localPosition; localScale = old.localScale; localRotation = old.localRotation;
			name = old.name;
		}
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Here this is just localPosition, whereas in Unity it is measured from the anchor
		/// reference point, so the two differ once the anchors or the parent's pivot move off
		/// centre.
		/// </summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// offsetMin and offsetMax are plain stored values here, unlike Unity, where they are
		/// derived from anchoredPosition and sizeDelta, and setting them changes those values.
		/// </summary>
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }
		public Rect rect
		{
			get
			{
				var size = sizeDelta;
				var p = parentField as RectTransform;
				if (p != null)
				{
					var ps = p.rect.size;
					size = new Vector2(size.x + ps.x * (anchorMax.x - anchorMin.x), size.y + ps.y * (anchorMax.y - anchorMin.y));
				}
				else if (IsScreen) size = new Vector2(Screen.width, Screen.height);
				else if (anchorMin != anchorMax) size = new Vector2(size.x + Screen.width * (anchorMax.x - anchorMin.x), size.y + Screen.height * (anchorMax.y - anchorMin.y));
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
		// A root Canvas is the screen, as in Unity: the screen's size, centred on it.
		bool IsScreen { get { return parentField == null && gameObject.GetComponent<Canvas>() != null; } }
		internal override Vector3 RootOrigin() { return IsScreen ? new Vector3(Screen.width / 2f, Screen.height / 2f, 0) : Vector3.zero; }
		/// <summary>
		/// The corners come from position plus rect only, without the rotation and scale that Unity
		/// applies.
		/// </summary>
		public void GetWorldCorners(Vector3[] corners)
		{
			var r = rect;
			var p = position;
			corners[0] = new Vector3(p.x + r.xMin, p.y + r.yMin, p.z);
			corners[1] = new Vector3(p.x + r.xMin, p.y + r.yMax, p.z);
			corners[2] = new Vector3(p.x + r.xMax, p.y + r.yMax, p.z);
			corners[3] = new Vector3(p.x + r.xMax, p.y + r.yMin, p.z);
		}
	}
}
