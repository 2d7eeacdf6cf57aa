// Engine stand-in for UnityEngine.GameObject: components, activation, lookup, messages, placeholders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a GameObject's components in a list, with its Transform first, and registers each new
	/// object with Engine so the frame loop and Find can see it. Activation changes go through
	/// ChangeHierarchy, which runs OnDisable before Awake and OnEnable. Placeholder objects differ
	/// most from Unity: asking one for a component it lacks can add that component.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool isPlaceholder;
		internal bool m_isPrefab, m_keepOnLoad;
		internal bool m_activeSelf = true;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			base.SetName(name);
			m_transform = new Transform { m_gameObject = this };
			m_components.Add(m_transform);
			Engine.Register(this);
			if (components != null)
				foreach (Type t in components) AddComponent(t);
		}

		// a placeholder GameObject that is in no scene (a prefab, as Resources.Load returns it)
		internal static GameObject CreatePrefab(string name) => new GameObject(name) { isPlaceholder = true, m_isPrefab = true };

		public GameObject gameObject => this;
		public Transform transform => m_transform;
		public int layer { get; set; }
		public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
		public bool CompareTag(string t) => m_tag == t;
		internal bool inScene => !m_transform.root.gameObject.m_isPrefab;

		public bool activeSelf => m_activeSelf;
		internal bool activeInTree => m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInTree);
		public bool activeInHierarchy => activeInTree && inScene;
		public bool isStatic { get; set; }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			ChangeHierarchy(() => m_activeSelf = value);
		}

		// applies a change that may switch activeInHierarchy of this subtree, then runs Awake/OnEnable/OnDisable
		internal void ChangeHierarchy(Action change)
		{
			var before = new List<(MonoBehaviour mb, bool on)>();
			foreach (GameObject go in m_transform.SelfAndDescendants().Select(t => t.gameObject))
				foreach (Component c in go.m_components)
					if (c is MonoBehaviour mb && IsAlive(mb)) before.Add((mb, go.activeInHierarchy));
			change();
			foreach ((MonoBehaviour mb, bool on) in before)
			{
				if (!IsAlive(mb) || mb.m_gameObject == null) continue;
				bool now = mb.m_gameObject.activeInHierarchy;
				if (on && !now) { mb.EngineDisable(); Engine.StopCoroutines(mb, null); }
			}
			foreach ((MonoBehaviour mb, bool on) in before)
			{
				if (!IsAlive(mb) || mb.m_gameObject == null) continue;
				if (!on && mb.m_gameObject.activeInHierarchy)
				{
					mb.EngineAwake();
					if (mb.enabled && IsAlive(mb) && mb.m_gameObject.activeInHierarchy) mb.EngineEnable();
				}
			}
		}

		public Component AddComponent(Type componentType)
		{
			Type type = Engine.ConcreteType(componentType);
			if (type == null) { Debug.LogError("AddComponent: cannot add " + componentType); return null; }
			if (type == typeof(Transform)) return m_transform;
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && FindComponent(t) == null) AddComponent(t);
			var comp = (Component)Activator.CreateInstance(type, true);
			comp.m_gameObject = this;
			m_components.Add(comp);
			// the prefab's renderer that a placeholder stands in for carries a (blank) material, a skinned one a (blank) mesh
			if (isPlaceholder && comp is Renderer r) r.sharedMaterial = new Material(new Shader());
			if (isPlaceholder && comp is SkinnedMeshRenderer skinned) skinned.sharedMesh = new Mesh();
			if (comp is MonoBehaviour mb)
			{
				Engine.RegisterBehaviour(mb);
				SerializedFields.Fill(mb);
				if (activeInHierarchy && IsAlive(mb))
				{
					mb.EngineAwake();
					if (mb.enabled && IsAlive(mb) && activeInHierarchy) mb.EngineEnable();
				}
			}
			// an engine component's values that the scene sets (a view camera's projection), keyed by object name in Resources/<type name>.json
			else if (SerializedFields.Data(type) is Dictionary<string, object> data) JsonUtility.Apply(comp, data, name, this);
			return comp;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(string className)
		{
			Type t = Engine.FindType(className);
			if (t == null) { Debug.LogError("AddComponent: script '" + className + "' not found"); return null; }
			return AddComponent(t);
		}

		internal Component FindComponent(Type type)
		{
			foreach (Component c in m_components)
				if (IsAlive(c) && type.IsInstanceOfType(c)) return c;
			return null;
		}
		// on a placeholder, a component asked for is added the first time, unless a script it carries fills the same
		// role, or the ask is a type check
		internal Component FindOrAdd(Type type)
		{
			Component c = FindComponent(type);
			// Unity's GetComponent never adds anything, but here a live placeholder gets a missing
			// concrete component on the first ask, unless SameRole or TypeCheck holds, so later
			// asks find that same instance.
			if (c == null && isPlaceholder && !m_destroyed && typeof(Component).IsAssignableFrom(type) && Engine.ConcreteType(type) != null && !SameRole(type) && !TypeCheck(type))
				c = AddComponent(type);
			return c;
		}
		// a game interface both implement, as ChapterZeroButton and ChapterSelectButton do IQuestButton
		bool SameRole(Type type) => m_components.Any(o => IsAlive(o) && o.GetType().GetInterfaces().Intersect(type.GetInterfaces()).Any(i => i.Assembly == type.Assembly && i.Assembly != typeof(GameObject).Assembly));
		// the object under the finger that carries another game script: asked then, a script is a type check ("is this a
		// golem, a footer chara?"), which in Unity a prefab that lacks the script answers with null; not so where the scene
		// data gives that script values for the object (Resources/<type name>.json keyed by its name: the battle's buttons)
		bool TypeCheck(Type type) => Input.RaycastTarget == this && type.Assembly.GetName().Name == "Assembly-CSharp"
			&& m_components.Any(o => IsAlive(o) && o is MonoBehaviour && o.GetType().Assembly == type.Assembly && !o.GetType().IsAssignableFrom(type))
			&& !(SerializedFields.Data(type)?.ContainsKey(name) ?? false);

		public Component GetComponent(Type type) => FindOrAdd(type);
		public T GetComponent<T>() => (T)(object)FindOrAdd(typeof(T));
		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
				if (IsAlive(c) && c.GetType().Name == type) return c;
			// In Unity a lookup by name matches only components already present; here a
			// placeholder also resolves the name across loaded assemblies and may add the
			// component through FindOrAdd.
			Type t = isPlaceholder ? Engine.FindType(type) : null;
			return t != null ? FindOrAdd(t) : null;
		}
		public Component[] GetComponents(Type type) => m_components.Where(c => IsAlive(c) && type.IsInstanceOfType(c)).ToArray();
		public T[] GetComponents<T>() => m_components.Where(c => IsAlive(c) && c is T).Cast<T>().ToArray();

		IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			foreach (Transform t in m_transform.SelfAndDescendants())
				if (includeInactive || t.gameObject.activeInTree)
					foreach (Component c in t.gameObject.m_components)
						if (IsAlive(c) && type.IsInstanceOfType(c)) yield return c;
		}
		public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component c = InChildren(type, includeInactive).FirstOrDefault();
			// on a placeholder, the one that a hidden child already carries rather than a second one on the placeholder
			return c ?? (isPlaceholder ? InChildren(type, true).FirstOrDefault() ?? FindOrAdd(type) : null);
		}
		public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();
		public T[] GetComponentsInChildren<T>() => InChildren(typeof(T), false).Cast<T>().ToArray();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
				if (t.gameObject.FindComponent(typeof(T)) is T found) return found;
			return default;
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (Transform t = m_transform; t != null; t = t.m_parent)
				if (includeInactive || t.gameObject.activeInTree) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => Deliver(new[] { this }, methodName, value, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			var list = new List<GameObject>();
			for (Transform t = m_transform; t != null; t = t.m_parent) list.Add(t.gameObject);
			Deliver(list, methodName, value, options);
		}
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
			=> Deliver(m_transform.SelfAndDescendants().Select(t => t.gameObject).ToList(), methodName, parameter, options);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

		static void Deliver(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in targets.ToList())
			{
				if (!IsAlive(go) || !go.activeInHierarchy) continue;
				foreach (Component c in go.m_components.ToArray())
					if (c is MonoBehaviour mb && IsAlive(mb) && Messages.Call(mb, methodName, value, true)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[0] || (rooted && go.m_transform.m_parent != null)) continue;
				Transform t = parts.Length == 1 ? go.m_transform : go.m_transform.FindExisting(string.Join("/", parts.Skip(1)));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.SceneObjects().Where(g => g.activeInHierarchy && g.m_tag == tag).ToArray();

		public Renderer renderer => GetComponent<Renderer>();
		public Collider collider => GetComponent<Collider>();
		public Camera camera => GetComponent<Camera>();
		public Animation animation => GetComponent<Animation>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Light light => GetComponent<Light>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
	}
}
