// Engine stand-in: plain prefab files (*.prefab in Resources) read into prefab assets, and scenes built from the same format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// The plain prefab format. One object a line, children indented under their parent; a component a line starting with '+'
	/// under its object, its values as key=value (more of them may follow on deeper indented lines); '#' starts a comment line.
	/// <code>
	/// QuestionModal                          an object: its name (quoted when it holds spaces), then inactive, tag=T, layer=N,
	///                                        prefab=Path (a copy of that prefab, with this name, to which the lines below add)
	///   +Animator Intro=OnIntroFinished      on an Animator, Trigger=Message or Trigger=Message(argument) declares an animation event
	///   +AdComm.QuestionModal Btn_Yes=Btn_Yes Txt_Header=Header
	///   - Header
	///     +TextMeshProUGUI text="Are you sure?"
	///   - Btn_Yes
	///     +Button
	/// </code>
	/// Values go by the member's type: text (quoted when it holds spaces), numbers, true/false, enum names (A|B), colours as
	/// #RRGGBB[AA] or r,g,b[,a], vectors as x,y[,z], lists as [a, b], dictionaries as {key=value ...}, serializable classes as {Field=value ...}, null.
	/// An object or component is named by its path in the file: '.' is the object itself, '/' the root, a/b a path from the
	/// object itself, from the root or from a top-level object, else from the first object named a. res:Path loads a resource (another prefab);
	/// for an asset kind that has no file (Sprite, AudioClip, Material...) a value names a blank placeholder asset.
	/// Whatever the file leaves out keeps Unity's serializer default: serialized strings empty, lists, arrays and
	/// serializable classes (UnityEvents) new and empty.
	/// </summary>
	public static class Prefabs
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register()
		{
			EngineLoop.AssetLoaders[".prefab"] = (file, type) => Load(file);
		}

		/// <summary>Reads a prefab file into a prefab asset: objects outside every scene, copied by Instantiate.</summary>
		public static GameObject Load(string file)
		{
			var roots = EngineLoop.BuildAsset(() => Build(Parse(File.ReadAllText(file), file)));
			if (roots.Length != 1) throw new FormatException(file + ": a prefab holds one root object, not " + roots.Length);
			return roots[0];
		}

		/// <summary>Builds the objects of a scene file into the scene being loaded (the active one otherwise); Awake and OnEnable run as at a scene load.</summary>
		public static GameObject[] BuildFile(string file)
		{
			EngineLoop.BeginBatch();
			try { return Build(Parse(File.ReadAllText(file), file)); }
			finally { EngineLoop.EndBatch(); }
		}

		/// <summary>Builds the objects of a file under Resources (path without extension) into the scene being loaded.</summary>
		public static GameObject[] Build(string resourcePath)
		{
			return BuildFile(Path.Combine(EngineLoop.ResourcesPath, resourcePath.Replace('/', Path.DirectorySeparatorChar) + ".prefab"));
		}

		class Node
		{
			public string Name, Tag, File, Prefab;
			public bool Active = true;
			public int Layer, Line, Indent;
			public readonly List<Comp> Comps = new List<Comp>();
			public readonly List<Node> Children = new List<Node>();
			public GameObject Go;
		}

		class Comp
		{
			public string Type;
			public int Line, Indent;
			public readonly List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();
		}

		static List<Node> Parse(string text, string file)
		{
			var roots = new List<Node>();
			var stack = new List<Node>();
			Comp lastComp = null;
			var lines = text.Replace("\r", "").Split('\n');
			for (var i = 0; i < lines.Length; i++)
			{
				var raw = lines[i];
				var body = raw.TrimStart(' ', '\t');
				if (body.Length == 0 || body.StartsWith("#")) continue;
				var indent = raw.Length - body.Length;
				var where = file + ":" + (i + 1);
				while (stack.Count > 0 && stack[stack.Count - 1].Indent >= indent) stack.RemoveAt(stack.Count - 1);
				if (body.StartsWith("+"))
				{
					if (stack.Count == 0) throw new FormatException(where + ": a component outside an object");
					var tokens = Tokenize(body.Substring(1), where);
					if (tokens.Count == 0) throw new FormatException(where + ": a component without a type");
					lastComp = new Comp { Type = tokens[0], Line = i + 1, Indent = indent };
					AddValues(lastComp, tokens.Skip(1), where);
					stack[stack.Count - 1].Comps.Add(lastComp);
				}
				else if (body.StartsWith("-") || indent == 0)
				{
					var tokens = Tokenize(body.StartsWith("-") ? body.Substring(1) : body, where);
					if (tokens.Count == 0) throw new FormatException(where + ": an object without a name");
					var node = new Node { Name = Unquote(tokens[0]), Line = i + 1, Indent = indent, File = file };
					foreach (var flag in tokens.Skip(1))
					{
						if (flag == "inactive") node.Active = false;
						else if (flag.StartsWith("tag=")) node.Tag = Unquote(flag.Substring(4));
						else if (flag.StartsWith("layer=")) node.Layer = int.Parse(flag.Substring(6), CultureInfo.InvariantCulture);
						else if (flag.StartsWith("prefab=")) node.Prefab = Unquote(flag.Substring(7));
						else throw new FormatException(where + ": unknown object flag " + flag);
					}
					if (stack.Count == 0) roots.Add(node); else stack[stack.Count - 1].Children.Add(node);
					stack.Add(node);
					lastComp = null;
				}
				else
				{
					if (lastComp == null || indent <= lastComp.Indent) throw new FormatException(where + ": values outside a component");
					AddValues(lastComp, Tokenize(body, where), where);
				}
			}
			return roots;
		}

		static void AddValues(Comp comp, IEnumerable<string> tokens, string where)
		{
			foreach (var t in tokens)
			{
				var eq = t.IndexOf('=');
				if (eq <= 0) throw new FormatException(where + ": expected key=value, got " + t);
				comp.Values.Add(new KeyValuePair<string, string>(t.Substring(0, eq), t.Substring(eq + 1)));
			}
		}

		/// <summary>Splits at blanks (and at commas when inside is set) outside quotes and brackets.</summary>
		static List<string> Tokenize(string s, string where, bool commas = false)
		{
			var list = new List<string>();
			var sb = new StringBuilder();
			int depth = 0;
			bool quoted = false;
			for (var i = 0; i < s.Length; i++)
			{
				var c = s[i];
				if (quoted)
				{
					sb.Append(c);
					if (c == '\\' && i + 1 < s.Length) sb.Append(s[++i]);
					else if (c == '"') quoted = false;
					continue;
				}
				if (c == '"') quoted = true;
				else if (c == '[' || c == '{' || c == '(') depth++;
				else if (c == ']' || c == '}' || c == ')') depth--;
				else if (depth == 0 && (char.IsWhiteSpace(c) || (commas && c == ',')))
				{
					if (sb.Length > 0) { list.Add(sb.ToString()); sb.Length = 0; }
					continue;
				}
				sb.Append(c);
			}
			if (quoted || depth != 0) throw new FormatException(where + ": unbalanced quotes or brackets in " + s);
			if (sb.Length > 0) list.Add(sb.ToString());
			return list;
		}

		static string Unquote(string s)
		{
			if (s.Length < 2 || s[0] != '"' || s[s.Length - 1] != '"') return s;
			var sb = new StringBuilder();
			for (var i = 1; i < s.Length - 1; i++)
			{
				var c = s[i];
				if (c != '\\' || i + 2 >= s.Length) { sb.Append(c); continue; }
				c = s[++i];
				sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
			}
			return sb.ToString();
		}

		class Context
		{
			public List<Node> Roots;
			public Node Root;
			public GameObject Self;
			public string Where;
		}

		static GameObject[] Build(List<Node> roots)
		{
			foreach (var root in roots) Create(root, null);
			foreach (var root in roots) Configure(root, root, roots);
			return roots.Select(r => r.Go).ToArray();
		}

		static void Create(Node node, Transform parent)
		{
			GameObject go;
			if (node.Prefab == null) go = new GameObject(node.Name, true);
			else
			{
				var prefab = Resources.Load<GameObject>(node.Prefab);
				if (prefab == null) throw new FileNotFoundException(node.File + ":" + node.Line + ": no prefab " + node.Prefab);
				go = Object.Instantiate(prefab);
				go.name = node.Name;
			}
			node.Go = go;
			go.activeSelfField = node.Active;
			if (node.Tag != null) go.tag = node.Tag;
			if (node.Layer != 0 || node.Prefab == null) go.layer = node.Layer;
			if (parent != null) go.transform.SetParent(parent, false);
			var required = new List<Component>();
			foreach (var comp in node.Comps)
			{
				var type = FindType(comp.Type);
				if (type == null) { Debug.LogError(node.File + ":" + comp.Line + ": no component type " + comp.Type); continue; }
				if (type == typeof(Transform) || type == typeof(RectTransform)) continue;
				var added = required.FirstOrDefault(c => c.GetType() == type);
				if (added != null) { required.Remove(added); continue; }
				foreach (var r in RequiredComponents(type))
					if (go.GetComponent(r) == null && !r.IsAbstract) { var c = go.AddComponent(r); required.Add(c); }
				go.AddComponent(type);
			}
			foreach (var child in node.Children) Create(child, go.transform);
		}

		static void Configure(Node node, Node root, List<Node> roots)
		{
			var counts = new Dictionary<Type, int>();
			foreach (var comp in node.Comps)
			{
				var type = FindType(comp.Type);
				if (type == null) continue;
				int n; counts.TryGetValue(type, out n); counts[type] = n + 1;
				var target = node.Go.components.Where(c => type.IsInstanceOfType(c)).Skip(n).FirstOrDefault();
				var ctx = new Context { Roots = roots, Root = root, Self = node.Go, Where = node.File + ":" + comp.Line };
				foreach (var kv in comp.Values)
				{
					try { Set(target, kv.Key, kv.Value, ctx); }
					catch (Exception e) { Debug.LogError(ctx.Where + ": " + comp.Type + "." + kv.Key + ": " + e.Message); }
				}
			}
			foreach (var child in node.Children) Configure(child, root, roots);
		}

		static IEnumerable<Type> RequiredComponents(Type type)
		{
			foreach (var data in CustomAttributeData.GetCustomAttributes(type))
				if (data.Constructor.DeclaringType == typeof(RequireComponent))
					foreach (var arg in data.ConstructorArguments)
						if (arg.Value is Type) yield return (Type)arg.Value;
			if (type.BaseType != null && type.BaseType != typeof(object))
				foreach (var t in RequiredComponents(type.BaseType)) yield return t;
		}

		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static bool assembliesLoaded;

		static Type FindType(string name)
		{
			Type found;
			if (types.TryGetValue(name, out found)) return found;
			found = Search(name);
			if (found == null && !assembliesLoaded)
			{
				assembliesLoaded = true;
				var dir = Path.GetDirectoryName(new Uri(typeof(Prefabs).Assembly.CodeBase).LocalPath); // the build folder, not a test runner's shadow copy
				foreach (var dll in Directory.GetFiles(dir, "*.dll"))
					try { Assembly.LoadFrom(dll); } catch (Exception) { }
				found = Search(name);
			}
			if (found != null) types[name] = found;
			return found;
		}

		static Type Search(string name)
		{
			var matches = new List<Type>();
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] all;
				try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in all)
					if (typeof(Component).IsAssignableFrom(t) && (t.FullName == name || t.Name == name)) matches.Add(t);
			}
			var exact = matches.FirstOrDefault(t => t.FullName == name);
			if (exact != null) return exact;
			if (matches.Count > 1) throw new FormatException("component type " + name + " is ambiguous: " + string.Join(", ", matches.Select(t => t.FullName).ToArray()));
			return matches.FirstOrDefault();
		}

		/// <summary>Unity's serializer defaults for a new game component: serialized strings empty; lists, arrays and serializable classes new.</summary>
		internal static void Defaults(Component c)
		{
			if (c.GetType().Namespace != null && (c.GetType().Namespace.StartsWith("UnityEngine") || c.GetType().Namespace.StartsWith("TMPro"))) return;
			FillDefaults(c, 0);
		}

		static void FillDefaults(object obj, int depth)
		{
			// Filling stops once nesting passes depth 7, a shallower cut-off than the depth of 10
			// after which Unity's serializer stops.
			if (depth > 7) return;
			foreach (var f in Cloner.SerializedFields(obj.GetType()))
			{
				if (f.GetValue(obj) != null) continue;
				var value = DefaultValue(f.FieldType);
				if (value == null) continue;
				f.SetValue(obj, value);
				if (!(value is string) && !(value is IList)) FillDefaults(value, depth + 1);
			}
		}

		static object DefaultValue(Type t)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || t.IsAbstract || t.IsInterface || t.IsGenericType || !t.IsSerializable) return null;
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
			if (typeof(IDictionary).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return null;
			return Activator.CreateInstance(t, true);
		}

		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static void Set(object target, string key, string value, Context ctx)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(key, Members | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(target, Convert(value, f.FieldType, ctx)); return; }
				var p = t.GetProperty(key, Members | BindingFlags.DeclaredOnly);
				if (p != null && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0) { p.SetValue(target, Convert(value, p.PropertyType, ctx), null); return; }
			}
			var animator = target as Animator;
			if (animator != null)
			{
				var open = value.IndexOf('(');
				animator.TriggerEvents.Add(new Animator.TriggerEvent
				{
					Trigger = key,
					Message = open < 0 ? value : value.Substring(0, open),
					Argument = open < 0 ? null : Unquote(value.Substring(open + 1, value.Length - open - 2))
				});
				return;
			}
			throw new MissingMemberException(target.GetType().FullName + " has no field or property " + key);
		}

		static object Convert(string value, Type type, Context ctx)
		{
			if (value == "null" && !type.IsValueType) return null;
			if (type == typeof(string)) return Unquote(value);
			if (type.IsArray)
			{
				var items = Items(value, ctx).Select(v => Convert(v, type.GetElementType(), ctx)).ToArray();
				var array = Array.CreateInstance(type.GetElementType(), items.Length);
				for (var i = 0; i < items.Length; i++) array.SetValue(items[i], i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var v in Items(value, ctx)) list.Add(Convert(v, type.GetGenericArguments()[0], ctx));
				return list;
			}
			if (typeof(Object).IsAssignableFrom(type)) return Reference(value, type, ctx);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				var dict = (IDictionary)Activator.CreateInstance(type);
				var args = type.GetGenericArguments();
				foreach (var t in Entries(value, ctx)) dict[Convert(t.Key, args[0], ctx)] = Convert(t.Value, args[1], ctx);
				return dict;
			}
			value = Unquote(value);
			var inv = CultureInfo.InvariantCulture;
			if (type.IsEnum) return Enum.Parse(type, value.Replace('|', ','), true);
			if (type == typeof(bool)) return bool.Parse(value);
			if (type == typeof(int)) return int.Parse(value, inv);
			if (type == typeof(long)) return long.Parse(value, inv);
			if (type == typeof(float)) return float.Parse(value, inv);
			if (type == typeof(double)) return double.Parse(value, inv);
			if (type == typeof(Color)) return ParseColor(value);
			if (type == typeof(Vector2)) { var v = Floats(value); return new Vector2(v[0], v[1]); }
			if (type == typeof(Vector3)) { var v = Floats(value); return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0); }
			if (value.StartsWith("{") && value.EndsWith("}"))
			{
				var obj = Activator.CreateInstance(type, true);
				if (!type.IsValueType) FillDefaults(obj, 1);
				foreach (var t in Entries(value, ctx)) Set(obj, t.Key, t.Value, ctx);
				return obj;
			}
			return System.Convert.ChangeType(value, type, inv);
		}

		static IEnumerable<KeyValuePair<string, string>> Entries(string value, Context ctx)
		{
			if (!value.StartsWith("{") || !value.EndsWith("}")) throw new FormatException("expected {key=value ...}, got " + value);
			foreach (var t in Tokenize(value.Substring(1, value.Length - 2), ctx.Where, true))
			{
				var eq = t.IndexOf('=');
				if (eq <= 0) throw new FormatException("expected key=value, got " + t);
				yield return new KeyValuePair<string, string>(t.Substring(0, eq), t.Substring(eq + 1));
			}
		}

		static IEnumerable<string> Items(string value, Context ctx)
		{
			if (!value.StartsWith("[") || !value.EndsWith("]")) throw new FormatException("expected a list [a, b], got " + value);
			return Tokenize(value.Substring(1, value.Length - 2), ctx.Where, true);
		}

		static float[] Floats(string value)
		{
			return value.Split(',').Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
		}

		static Color ParseColor(string value)
		{
			if (value.StartsWith("#"))
			{
				var hex = value.Substring(1);
				Func<int, float> at = i => int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f;
				return new Color(at(0), at(2), at(4), hex.Length >= 8 ? at(6) : 1f);
			}
			var v = Floats(value);
			return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
		}

		/// <summary>An object, a component on it, a resource, or a blank placeholder asset, as the member's type asks.</summary>
		static Object Reference(string value, Type type, Context ctx)
		{
			value = Unquote(value);
			if (value.StartsWith("res:"))
			{
				var asset = Resources.Load(value.Substring(4), type);
				if (asset == null) throw new FileNotFoundException("no resource " + value.Substring(4) + " of type " + type.Name);
				return asset;
			}
			if (type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract) throw new FormatException("no placeholder of abstract type " + type.Name);
				var blank = (Object)Activator.CreateInstance(type, true);
				blank.name = value;
				return blank;
			}
			var go = Find(value, ctx);
			if (go == null) throw new MissingMemberException("no object " + value);
			if (type == typeof(GameObject) || type == typeof(Object)) return go;
			var c = go.GetComponent(type);
			if (c == null) throw new MissingMemberException("object " + value + " holds no " + type.Name);
			return c;
		}

		static GameObject Find(string path, Context ctx)
		{
			if (path == ".") return ctx.Self;
			if (path == "/") return ctx.Root.Go;
			var rooted = path.StartsWith("/");
			path = path.TrimStart('/');
			var found = rooted ? null : ctx.Self.transform.Find(path);
			if (found == null) found = ctx.Root.Go.transform.Find(path);
			if (found != null) return found.gameObject;
			var parts = path.Split(new[] { '/' }, 2);
			foreach (var root in new[] { ctx.Root }.Concat(ctx.Roots))
			{
				if (root.Name == parts[0] && root != ctx.Root)
				{
					found = parts.Length == 1 ? root.Go.transform : root.Go.transform.Find(parts[1]);
					if (found != null) return found.gameObject;
				}
				var named = Named(root.Go.transform, parts[0]);
				if (named != null && parts.Length > 1) named = named.Find(parts[1]);
				if (named != null) return named.gameObject;
			}
			return null;
		}

		static Transform Named(Transform t, string name)
		{
			if (t.name == name) return t;
			foreach (var child in t.children)
			{
				var found = Named(child, name);
				if (found != null) return found;
			}
			return null;
		}
	}
}
