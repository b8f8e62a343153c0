// Stand-in for the engine's object model: Object, GameObject, Component, Transform, Behaviour and
// MonoBehaviour, with the player loop that calls their messages. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Equality, the bool conversion and ToString are the only Object members that behave
	/// differently from Unity here. ToString gives the bare name, while Unity's ToString adds the
	/// type in parentheses, as in "Cube (UnityEngine.GameObject)".
	/// </summary>
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static Object Instantiate(Object original)
		{
			// Only a GameObject can be cloned in this stub, because a Component argument fails the
			// cast with an InvalidCastException. Unity instead clones the component's whole object
			// and returns the copy of that component.
			return EngineLoop.Clone((GameObject)original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return EngineLoop.Clone((GameObject)original, position, rotation);
		}

		public static void Destroy(Object o)
		{
			if (!ReferenceEquals(o, null)) EngineLoop.destroyQueue.Add(o);
		}

		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o is Component ? ((Component)o).gameObject : (GameObject)o;
			go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public override string ToString() { return name; }
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool isPrefab;
		internal bool dontDestroyOnLoad;
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			EngineLoop.objects.Add(this);
		}

		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy
		{
			get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue) return;
			bool was = activeInHierarchy;
			if (!value) EngineLoop.DisableTree(this);
			activeSelfValue = value;
			if (!was && activeInHierarchy) EngineLoop.AwakeTree(this);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components) if (!c.destroyed && c is T) return c as T;
			return null;
		}

		public T GetComponentInChildren<T>() where T : class
		{
			if (!activeInHierarchy) return null;
			T t = GetComponent<T>();
			if (t != null) return t;
			foreach (Transform child in transform.children)
			{
				t = child.gameObject.GetComponentInChildren<T>();
				if (t != null) return t;
			}
			return null;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy && !isPrefab && !EngineLoop.loading) EngineLoop.Awake(c);
			return c;
		}

		/// <summary>"/Name" finds a root object; a plain name finds any active object by that name.</summary>
		public static GameObject Find(string path)
		{
			string[] parts = path.TrimStart('/').Split('/');
			foreach (GameObject go in EngineLoop.objects.ToArray())
			{
				if (go.destroyed || go.isPrefab || !go.activeInHierarchy) continue;
				if (path.StartsWith("/") && go.transform.parent != null) continue;
				if (go.name != parts[0]) continue;
				Transform t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.GetComponent<Renderer>(); } }
		public Collider collider { get { return gameObject.GetComponent<Collider>(); } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }

		/// <summary>Copies what the engine would serialize from a prefab's component.</summary>
		internal virtual void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			for (Type t = GetType(); t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || t.Namespace == "UnityEngine") continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					// A field whose type CopyValue declines keeps the new instance's initializer.
					// CopyValue declines by returning ok false, as it does for a plain class or
					// struct marked Serializable. Unity copies such fields member by member.
					object v = EngineLoop.CopyValue(f.GetValue(source), f.FieldType, map, out bool ok);
					if (ok) f.SetValue(this, v);
				}
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Transform : Component, IEnumerable
	{
		internal Transform parentValue;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentValue; }
			set
			{
				// Keeps the world position, rotation and scale, as the engine does.
				Vector3 p = position; Quaternion r = rotation; Vector3 s = lossyScale;
				SetParentRaw(value);
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
				position = p;
			}
		}

		internal void SetParentRaw(Transform value)
		{
			if (parentValue != null) parentValue.children.Remove(this);
			parentValue = value;
			if (value != null) value.children.Add(this);
		}

		public Transform root { get { return parentValue == null ? this : parentValue.root; } }

		public Vector3 position
		{
			get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
			set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
			set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			return position + rotation * Vector3.Scale(lossyScale, p);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => !c.destroyed && c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			Transform s = (Transform)source;
			localPosition = s.localPosition; localRotation = s.localRotation; localScale = s.localScale;
		}
	}

	public class Behaviour : Component
	{
		bool enabledValue = true;
		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				// Disabling sends OnDisable, but setting enabled back to true sends nothing here.
				// Unity sends OnEnable in that case.
				if (enabledValue && !value && gameObject.activeInHierarchy) EngineLoop.Send(this, "OnDisable");
				enabledValue = value;
			}
		}
		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			enabledValue = ((Behaviour)source).enabledValue;
			base.CopyFrom(source, map);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal List<Invocation> invocations = new List<Invocation>();

		internal class Invocation { public string method; public float time; public float repeat; }

		public void Invoke(string method, float time)
		{
			invocations.Add(new Invocation { method = method, time = Time.time + time, repeat = -1 });
		}

		public void InvokeRepeating(string method, float time, float repeatRate)
		{
			invocations.Add(new Invocation { method = method, time = Time.time + time, repeat = repeatRate });
		}

		public void CancelInvoke(string method) { invocations.RemoveAll(i => i.method == method); }
	}

	/// <summary>
	/// The player loop: scene objects, messages, Destroy at frame end, and the hooks that the host
	/// and the device stand-ins run each frame.
	/// </summary>
	public static class EngineLoop
	{
		public static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static bool loading;
		/// <summary>Script execution order (project setting): lower runs first.</summary>
		public static Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
		/// <summary>The host builds scene N here (Application.LoadLevel).</summary>
		public static Action<int> sceneBuilder;
		public static int frameCount;
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static int pendingLevel = -1;

		/// <summary>All objects made until EndScene exist before the first Awake of the scene.</summary>
		public static void BeginScene() { loading = true; }

		public static void EndScene()
		{
			loading = false;
			foreach (GameObject go in objects.ToArray())
				if (!go.isPrefab && go.transform.parent == null && go.activeInHierarchy) AwakeTree(go);
		}

		/// <summary>Marks a tree as a prefab: outside the scene, never awake, cloned by Instantiate.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			foreach (GameObject g in Tree(go)) g.isPrefab = true;
			return go;
		}

		public static void LoadLevel(int level) { pendingLevel = level; }

		/// <summary>The live objects of the scene, prefabs left out.</summary>
		public static List<GameObject> SceneObjects() { return objects.Where(go => !go.isPrefab && !go.destroyed).ToList(); }

		/// <summary>Forgets every object, prefabs too (a fresh player).</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.isPrefab || go.transform.parent != null) continue;
				DisableTree(go);
				foreach (GameObject g in Tree(go)) g.destroyed = true;
			}
			objects.Clear(); destroyQueue.Clear(); pendingLevel = -1; loading = false;
			Time.time = 0; Time.deltaTime = 0; frameCount = 0;
		}

		public static void Tick(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			frameCount++;
			Network.Poll();
			Microphone.Advance();
			Speaker.Advance(deltaTime);
			List<MonoBehaviour> live = Behaviours();
			foreach (MonoBehaviour b in live)
				if (Runs(b) && !b.started) { b.started = true; Send(b, "Start"); }
			foreach (MonoBehaviour b in live) if (Runs(b)) Send(b, "Update");
			foreach (MonoBehaviour b in live) if (!b.destroyed && b.gameObject.activeInHierarchy) RunInvocations(b);
			foreach (MonoBehaviour b in live) if (Runs(b)) Send(b, "LateUpdate");
			FlushDestroy();
			if (pendingLevel >= 0)
			{
				int level = pendingLevel;
				pendingLevel = -1;
				foreach (GameObject go in objects.ToArray())
					if (!go.isPrefab && !go.dontDestroyOnLoad && go.transform.parent == null) Object.Destroy(go);
				FlushDestroy();
				BeginScene();
				sceneBuilder(level);
				EndScene();
			}
		}

		static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabled && b.awoken && b.gameObject.activeInHierarchy; }

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				if (!go.isPrefab && !go.destroyed)
					foreach (Component c in go.components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			return list.OrderBy(b => executionOrder.TryGetValue(b.GetType(), out int o) ? o : 0).ToList();
		}

		static void RunInvocations(MonoBehaviour b)
		{
			foreach (MonoBehaviour.Invocation i in b.invocations.ToArray())
			{
				if (Time.time < i.time || !b.invocations.Contains(i)) continue;
				if (i.repeat < 0) b.invocations.Remove(i);
				else { i.time += i.repeat; if (i.time < Time.time) i.time = Time.time + i.repeat; }
				Send(b, i.method);
			}
		}

		static void FlushDestroy()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] queue = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in queue)
				{
					if (o.destroyed) continue;
					if (o is GameObject)
					{
						GameObject go = (GameObject)o;
						if (go.activeInHierarchy) DisableTree(go);
						// No OnDestroy is sent to the behaviours of a destroyed tree in this stub,
						// while Unity sends it.
						foreach (GameObject g in Tree(go)) { g.destroyed = true; foreach (Component c in g.components) c.destroyed = true; objects.Remove(g); }
						go.transform.SetParentRaw(null);
					}
					else if (o is Component)
					{
						Component c = (Component)o;
						// A destroyed component gets OnDisable here but never OnDestroy, unlike in
						// Unity.
						if (c is MonoBehaviour && c.gameObject.activeInHierarchy && ((MonoBehaviour)c).enabled) Send(c, "OnDisable");
						c.destroyed = true;
						c.gameObject.components.Remove(c);
					}
					else o.destroyed = true;
				}
			}
		}

		internal static IEnumerable<GameObject> Tree(GameObject go)
		{
			yield return go;
			foreach (Transform t in go.transform.children.ToArray())
				foreach (GameObject g in Tree(t.gameObject)) yield return g;
		}

		internal static void AwakeTree(GameObject go)
		{
			if (loading || go.isPrefab) return;
			foreach (GameObject g in Tree(go).ToArray())
				if (g.activeInHierarchy) foreach (Component c in g.components.ToArray()) Awake(c);
		}

		internal static void Awake(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || b.awoken || b.destroyed) return;
			b.awoken = true;
			// Only Awake is sent in this stub. Unity follows Awake with OnEnable for an enabled
			// behaviour, and this stub never sends OnEnable anywhere.
			Send(b, "Awake");
		}

		internal static void DisableTree(GameObject go)
		{
			if (!go.activeInHierarchy || go.isPrefab) return;
			foreach (GameObject g in Tree(go).ToArray())
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c).awoken && ((MonoBehaviour)c).enabled) Send(c, "OnDisable");
		}

		/// <summary>Calls a message on a component; an exception is printed and the loop goes on.</summary>
		public static bool Send(Component c, string message, params object[] args)
		{
			MethodInfo m = FindMethod(c.GetType(), message);
			if (m == null) return false;
			object[] a = m.GetParameters().Length == 0 ? null : args;
			Guard(() => m.Invoke(c, a));
			return true;
		}

		/// <summary>Sends a message to every active behaviour of the scene.</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (MonoBehaviour b in Behaviours()) if (Runs(b)) Send(b, message, args);
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			lock (methods)
			{
				if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
				methods[(type, name)] = m;
				return m;
			}
		}

		public static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				Debug.LogException(e);
			}
		}

		internal static GameObject Clone(GameObject original, Vector3? position, Quaternion? rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			bool wasLoading = loading;
			loading = true;
			GameObject clone = CloneTree(original, null, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
				if (pair.Key is Component) ((Component)pair.Value).CopyFrom((Component)pair.Key, map);
			clone.name = original.name + "(Clone)";
			if (position.HasValue) clone.transform.localPosition = position.Value;
			if (rotation.HasValue) clone.transform.localRotation = rotation.Value;
			loading = wasLoading;
			if (clone.activeInHierarchy) AwakeTree(clone);
			return clone;
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.activeSelfValue = source.activeSelfValue;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.SetParentRaw(parent);
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType());
				n.gameObject = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		internal static object CopyValue(object value, Type type, Dictionary<Object, Object> map, out bool ok)
		{
			ok = true;
			if (value == null) return null;
			if (value is Object) return map.TryGetValue((Object)value, out Object o) ? o : value;
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || (type.IsValueType && type.Namespace == "UnityEngine")) return value;
			if (type.IsArray && Serializable(type.GetElementType()))
			{
				Array src = (Array)value;
				Array dst = Array.CreateInstance(type.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), type.GetElementType(), map, out _), i);
				return dst;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && Serializable(type.GetGenericArguments()[0]))
			{
				IList dst = (IList)Activator.CreateInstance(type);
				foreach (object v in (IList)value) dst.Add(CopyValue(v, type.GetGenericArguments()[0], map, out _));
				return dst;
			}
			ok = false;
			return null;
		}

		static bool Serializable(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Namespace == "UnityEngine");
		}
	}
}
