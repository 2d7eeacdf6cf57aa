// Engine stand-in: the frame loop the host and tests drive (life cycle, coroutines, Invoke, Destroy, scene loads, touch).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Runs the whole frame loop, driven by a host or test calling Step with a time step. Objects
	/// and behaviours register themselves as they are made, and Step walks them in a fixed order.
	/// Coroutines, Invoke entries and timed destroys sit in lists that each frame scans and prunes
	/// at its end. A scene load asked for during a frame waits until that frame ends. Press,
	/// Release, Move, Type and PressGUI queue input that the next Step hands on to Input,
	/// TouchScreenKeyboard and GUI, and Reset clears all of it between runs.
	/// </summary>
	public static class Engine
	{
		public static Action<string> SceneLoader;
		public static string[] SceneNames = new string[0];

		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<(Object obj, float due)> s_destroy = new List<(Object, float)>();
		static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
		static string s_pendingLevel;
		static bool s_pendingAdditive, s_inFrame, s_endPhase;

		sealed class InvokeEntry { public MonoBehaviour owner; public string name; public float due, rate; public int frame; public bool dead; }

		internal static void Register(GameObject go) => s_objects.Add(go);
		internal static void RegisterBehaviour(MonoBehaviour mb) => s_behaviours.Add(mb);
		internal static List<GameObject> SceneObjects() => s_objects.Where(g => Object.IsAlive(g) && g.inScene).ToList();

		public static void Post(Action action) { if (action != null) s_posted.Enqueue(action); }
		public static void Press(GameObject target) => Input.s_pendingPress = target;
		public static void Release() => Input.s_pendingRelease = true;
		// the pressed finger moves by offset (screen pixels from the centre) and is now over target
		public static void Move(GameObject target, Vector3 offset) { Input.s_target = target; Input.s_moved = offset; }
		public static void Type(string text) => TouchScreenKeyboard.s_typed = text;
		// The GUI controls the last OnGUI pass showed; a tap on a button or text field by its text (false if none shows it).
		public static IEnumerable<string> GUIControls() => GUI.s_drawn.ToArray();
		public static bool PressGUI(string text)
		{
			if (!GUI.s_drawn.Contains("GUI button  \"" + text + "\"") && !GUI.s_drawn.Contains("GUI field  \"" + text + "\"")) return false;
			GUI.s_tapped = text;
			return true;
		}
		public static void SetApplicationPause(bool paused) => SendToAll("OnApplicationPause", paused);

		public static void LoadScene(string name) => LoadScene(name, false);
		internal static void LoadScene(string name, bool additive)
		{
			if (s_inFrame) { s_pendingLevel = name; s_pendingAdditive = additive; }
			else PerformLoad(name, additive);
		}

		static void PerformLoad(string name, bool additive)
		{
			if (!additive)
				foreach (GameObject go in SceneObjects())
					if (go.transform.m_parent == null && !go.m_keepOnLoad) DestroyNow(go);
			SceneNames = SceneNames ?? new string[0];
			int index = Array.IndexOf(SceneNames, name);
			if (index < 0) { SceneNames = SceneNames.Concat(new[] { name }).ToArray(); index = SceneNames.Length - 1; }
			Application.s_loadedLevelName = name;
			Application.s_loadedLevel = index;
			try { SceneLoader?.Invoke(name); }
			catch (Exception e) { Debug.LogException(e); }
			if (!additive) SendToAll("OnLevelWasLoaded", Application.s_loadedLevel);
		}

		static void SendToAll(string message, object arg)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Object.IsAlive(mb) && mb.gameObject.activeInHierarchy) Messages.Call(mb, message, arg, true);
		}

		/// <summary>
		/// Unlike Unity, physics advances once per Step, after Update and Invoke, rather than in
		/// fixed steps before Update, and no FixedUpdate message is ever sent.
		/// </summary>
		public static void Step(float deltaTime)
		{
			s_inFrame = true;
			try
			{
				Time.Advance(deltaTime);
				while (s_posted.TryDequeue(out Action a))
				{
					try { a(); } catch (Exception e) { Debug.LogException(e); }
				}
				Input.BeginFrame();
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
					if (!mb.m_started && Object.IsAlive(mb) && mb.isActiveAndEnabled) { mb.m_started = true; Messages.Call(mb, "Start"); }
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
					if (mb.m_started && Object.IsAlive(mb) && mb.isActiveAndEnabled) Messages.Call(mb, "Update");
				Animation.FireEvents();
				RunInvokes();
				Animator.Tick();
				Physics.Tick();
				RunCoroutines(false);
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
					if (mb.m_started && Object.IsAlive(mb) && mb.isActiveAndEnabled) Messages.Call(mb, "LateUpdate");
				GUI.s_drawing.Clear();
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
					if (mb.m_started && Object.IsAlive(mb) && mb.isActiveAndEnabled) Messages.Call(mb, "OnGUI");
				(GUI.s_drawn, GUI.s_drawing) = (GUI.s_drawing, GUI.s_drawn);
				RunCoroutines(true);
				ProcessDestroys();
				if (s_pendingLevel != null)
				{
					string level = s_pendingLevel;
					s_pendingLevel = null;
					PerformLoad(level, s_pendingAdditive);
				}
				s_objects.RemoveAll(g => g.m_destroyed);
				s_behaviours.RemoveAll(b => b.m_destroyed);
			}
			finally { s_inFrame = false; }
		}

		public static void Reset()
		{
			foreach (GameObject go in s_objects.ToArray())
				if (Object.IsAlive(go) && go.transform.m_parent == null) DestroyNow(go);
			s_objects.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroy.Clear();
			while (s_posted.TryDequeue(out _)) { }
			s_pendingLevel = null;
			TouchScreenKeyboard.s_typed = null;
			GUI.s_tapped = null; GUI.s_drawn.Clear();
			Time.Reset();
			Input.Reset();
			Application.s_loadedLevelName = "";
			Application.s_loadedLevel = 0;
		}

		// ---- types ----
		internal static Type ConcreteType(Type t)
		{
			if (t == null) return null;
			if (t == typeof(Renderer)) return typeof(MeshRenderer);
			if (t == typeof(Collider)) return typeof(BoxCollider);
			if (t == typeof(Collider2D)) return typeof(BoxCollider2D);
			if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || !typeof(Component).IsAssignableFrom(t)) return null;
			return t;
		}

		internal static Type FindType(string name, bool ignoreCase = false)
		{
			lock (s_types)
			{
				string key = ignoreCase ? "~" + name.ToLowerInvariant() : name;
				if (s_types.TryGetValue(key, out Type found)) return found;
				StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
				Type best = null;
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = asm.GetTypes(); }
					catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
					foreach (Type t in types)
						if ((string.Equals(t.Name, name, comparison) || string.Equals(t.FullName, name, comparison)) && typeof(Component).IsAssignableFrom(t)) { best = t; break; }
					if (best != null) break;
				}
				s_types[key] = best;
				return best;
			}
		}

		// ---- destroy ----
		internal static void ScheduleDestroy(Object obj, float delay) => s_destroy.Add((obj, Time.time + Math.Max(0f, delay)));

		static void ProcessDestroys()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				var due = s_destroy.Where(d => d.due <= Time.time).ToList();
				if (due.Count == 0) break;
				s_destroy.RemoveAll(d => d.due <= Time.time);
				foreach (var d in due) DestroyNow(d.obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj)) return;
			if (obj is GameObject go)
			{
				List<Transform> subtree = go.transform.SelfAndDescendants().ToList();
				foreach (Transform t in subtree)
					foreach (Component c in t.gameObject.m_components.ToArray())
						if (Object.IsAlive(c)) c.OnRemoved();
				go.transform.Detach();
				foreach (Transform t in subtree)
				{
					foreach (Component c in t.gameObject.m_components) c.m_destroyed = true;
					t.gameObject.m_destroyed = true;
				}
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not allowed.");
			else if (obj is Component comp)
			{
				comp.OnRemoved();
				comp.m_destroyed = true;
				comp.gameObject?.m_components.Remove(comp);
			}
			else obj.m_destroyed = true;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			var c = new Coroutine(owner, routine, method);
			s_coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			object current;
			try
			{
				if (!c.m_routine.MoveNext()) { Finish(c); return; }
				current = c.m_routine.Current;
			}
			catch (Exception e) { Debug.LogException(e); Finish(c); return; }
			if (c.m_done) return;
			c.m_frame = Time.frameCount;
			c.m_yieldedAtEnd = s_endPhase;
			c.m_waitOn = current;
			switch (current)
			{
				case null: c.m_wait = Coroutine.Wait.NextFrame; break;
				case WaitForSeconds w: c.m_wait = Coroutine.Wait.Seconds; c.m_until = Time.time + w.m_seconds; break;
				case WaitForEndOfFrame _: c.m_wait = Coroutine.Wait.EndOfFrame; break;
				case Coroutine other: c.m_wait = Coroutine.Wait.Routine; c.m_child = other; break;
				case CustomYieldInstruction _: c.m_wait = Coroutine.Wait.Custom; break;
				case AsyncOperation _: c.m_wait = Coroutine.Wait.Async; break;
				case IEnumerator nested:
					var child = new Coroutine(c.m_owner, nested, null) { m_nested = true };
					c.m_wait = Coroutine.Wait.Routine; c.m_child = child; c.m_waitOn = child;
					s_coroutines.Add(child);
					Advance(child);
					break;
				default: c.m_wait = Coroutine.Wait.NextFrame; break;
			}
		}

		// a routine that ends resumes at once whatever waits on it, as a nested coroutine's caller
		static void Finish(Coroutine c)
		{
			c.m_done = true;
			foreach (Coroutine w in s_coroutines.ToArray())
				if (!w.m_done && w.m_wait == Coroutine.Wait.Routine && w.m_child == c && Object.IsAlive(w.m_owner) && w.m_owner.gameObject.activeInHierarchy)
					Advance(w);
		}

		static bool Ready(Coroutine c, bool endPhase)
		{
			int frame = Time.frameCount;
			switch (c.m_wait)
			{
				case Coroutine.Wait.NextFrame: return !endPhase && frame > c.m_frame;
				case Coroutine.Wait.Seconds: return !endPhase && frame > c.m_frame && Time.time >= c.m_until;
				case Coroutine.Wait.EndOfFrame: return endPhase && (frame > c.m_frame || !c.m_yieldedAtEnd);
				case Coroutine.Wait.Routine: return c.m_child.m_done;
				case Coroutine.Wait.Custom:
					try { return !endPhase && !((CustomYieldInstruction)c.m_waitOn).keepWaiting; }
					catch (Exception e) { Debug.LogException(e); return true; }
				case Coroutine.Wait.Async: return !endPhase && ((AsyncOperation)c.m_waitOn).isDone;
			}
			return true;
		}

		static void RunCoroutines(bool endPhase)
		{
			s_endPhase = endPhase;
			try
			{
				foreach (Coroutine c in s_coroutines.ToArray())
				{
					if (c.m_done) continue;
					if (!Object.IsAlive(c.m_owner) || !c.m_owner.gameObject.activeInHierarchy) { c.m_done = true; continue; }
					if (Ready(c, endPhase)) Advance(c);
				}
				s_coroutines.RemoveAll(c => c.m_done);
			}
			finally { s_endPhase = false; }
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
				if (c.m_owner == (object)owner && !c.m_done && (match == null || match(c)))
					for (Coroutine x = c; x != null && !x.m_done; x = x.m_wait == Coroutine.Wait.Routine && x.m_child.m_nested ? x.m_child : null)
						x.m_done = true;
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
			=> s_invokes.Add(new InvokeEntry { owner = owner, name = name, due = Time.time + time, rate = rate, frame = Time.frameCount });

		static void RunInvokes()
		{
			foreach (InvokeEntry e in s_invokes.ToArray())
			{
				if (e.dead) continue;
				if (!Object.IsAlive(e.owner)) { e.dead = true; continue; }
				if (Time.frameCount <= e.frame || Time.time < e.due) continue;
				if (e.rate > 0f) e.due += e.rate; else e.dead = true;
				if (!Messages.Call(e.owner, e.name))
				{
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
					e.dead = true;
				}
			}
			s_invokes.RemoveAll(e => e.dead);
		}

		internal static void CancelInvokes(MonoBehaviour owner, string name)
		{
			foreach (InvokeEntry e in s_invokes)
				if (e.owner == (object)owner && (name == null || e.name == name)) e.dead = true;
		}

		internal static bool IsInvoking(MonoBehaviour owner, string name)
			=> s_invokes.Any(e => !e.dead && e.owner == (object)owner && (name == null || e.name == name));
	}
}
