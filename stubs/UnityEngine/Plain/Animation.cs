// Stand-in for UnityEngine's legacy Animation (Animation, AnimationState, AnimationClip) and Mecanim Animator:
// they keep their clips, states and parameters; a clip plays for its length in frame time (0 for a blank one,
// as all art is missing here) and then reports that it is done. Nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public float length;
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }

		// The animation events of a clip (Resources/AnimationClip.json: clip name → the methods its events call, in order).
		static Dictionary<string, object> s_events;
		internal static List<object> Events(string clipName)
		{
			if (s_events == null)
			{
				TextAsset text = Resources.Data("AnimationClip");
				s_events = text != null ? JsonUtility.ParseObject(text.text) : new Dictionary<string, object>();
			}
			return clipName != null && s_events.TryGetValue(clipName, out object events) ? events as List<object> : null;
		}
		internal readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
		public void AddEvent(AnimationEvent evt) { m_events.Add(evt); }
		public AnimationEvent[] events { get { return m_events.ToArray(); } }
	}

	// An event of a clip: the function that the scripts of the animated object get when the clip's time passes `time`.
	public sealed class AnimationEvent
	{
		public string functionName;
		public float time;
	}

	public sealed class AnimationState
	{
		float m_time, m_stamp;
		bool m_enabled;
		internal readonly int m_owner;
		internal AnimationState(AnimationClip clip, string name, int owner) { this.clip = clip; this.name = name; m_owner = owner; }

		internal AnimationClip clip { get; private set; }
		internal string name { get; private set; }
		public float speed = 1f;
		internal float length { get { return clip != null ? clip.length : 0f; } }

		// The time runs with frame time (scaled) while the state is enabled, clamped to the clip.
		public float time
		{
			get { return m_enabled ? Mathf.Clamp(m_time + (Time.time - m_stamp) * speed, 0f, length) : m_time; }
			set { m_time = value; m_stamp = Time.time; }
		}

		internal bool enabled
		{
			get { return m_enabled; }
			set { if (value == m_enabled) return; m_time = time; m_stamp = Time.time; m_enabled = value; }
		}

		internal bool isPlaying { get { return m_enabled && (speed > 0f ? time < length : speed < 0f ? time > 0f : length > 0f); } }
	}

	public sealed class Animation : Behaviour
	{
		List<AnimationState> m_states = new List<AnimationState>();
		Queue<string> m_queue = new Queue<string>();
		AnimationClip m_clip;

		// A copy made by Instantiate gets its own states (same clips and speeds, stopped) the first time it is used.
		List<AnimationState> States
		{
			get
			{
				int id = GetInstanceID();
				if (m_states.Count > 0 && m_states[0].m_owner != id)
				{
					m_states = m_states.ConvertAll(s => new AnimationState(s.clip, s.name, id) { speed = s.speed });
					m_queue = new Queue<string>();
				}
				return m_states;
			}
		}

		// As in Unity: a default clip that a data file names (`"playAutomatically": clip` in a script's file) plays by itself
		// when the object is instantiated.
		public bool playAutomatically = true;
		internal static void SetDefaultClip(GameObject go, string clipName)
		{
			(go.GetComponents<Animation>().FirstOrDefault() ?? go.AddComponent<Animation>()).clip = new AnimationClip { name = clipName };
		}
		internal void PlayOnStart() { if (playAutomatically && enabled && m_clip != null && !string.IsNullOrEmpty(m_clip.name)) Play(); }

		// Without a clip of its own (the art is missing) the default clip is blank: length 0.
		public AnimationClip clip
		{
			get { if (m_clip == null) clip = new AnimationClip { name = "" }; return m_clip; }
			set { m_clip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); }
		}

		public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			States.RemoveAll(s => s.name == newName);
			m_states.Add(new AnimationState(clip, newName, GetInstanceID()));
		}

		public bool isPlaying { get { Advance(); return m_states.Exists(s => s.isPlaying); } }

		public bool IsPlaying(string name)
		{
			Advance();
			AnimationState s = this[name];
			return s != null && s.isPlaying;
		}

		public bool Play() { return Play(clip.name); }

		// As in Unity: plays the named state from its current time (rewound if it had finished), stopping the others.
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			// A clip that is known here only by its events (its art is missing): a blank one of that name.
			if (s == null && AnimationClip.Events(animation) != null) { AddClip(new AnimationClip { name = animation }, animation); s = this[animation]; }
			if (s == null) return false;
			m_queue.Clear();
			foreach (AnimationState o in m_states) if (o != s) o.enabled = false;
			if (!s.isPlaying)
			{
				float t = s.time;
				if (s.speed >= 0f && t >= s.length) s.time = 0f;
				else if (s.speed < 0f && t <= 0f) s.time = s.length;
			}
			s.enabled = true;
			FireEvents(s);
			if (s.clip != null && s.clip.m_events.Count > 0) { s_watched.RemoveAll(w => w.state == s); s_watched.Add((this, s, 0)); }
			return true;
		}

		// The clip's events call their methods on this object's scripts when it ends: a blank clip (all here) ends at once, so the next frame.
		void FireEvents(AnimationState s)
		{
			List<object> events = AnimationClip.Events(s.clip != null && !string.IsNullOrEmpty(s.clip.name) ? s.clip.name : s.name);
			if (events == null) return;
			Engine.Post(() =>
			{
				if (!IsAlive(this) || !s.enabled || s.isPlaying) return;
				foreach (object method in events) gameObject.SendMessage((string)method, SendMessageOptions.DontRequireReceiver);
			});
		}


		// The states playing a clip with events, and how many of its events have fired.
		static readonly List<(Animation anim, AnimationState state, int fired)> s_watched = new List<(Animation, AnimationState, int)>();

		// Once a frame: each playing clip's events whose time has passed call their function on the object's scripts.
		internal static void FireEvents()
		{
			foreach (var w in s_watched.ToArray())
			{
				int i = s_watched.IndexOf(w);
				if (!IsAlive(w.anim) || !w.state.enabled) { s_watched.RemoveAt(i); continue; }
				List<AnimationEvent> due = w.state.clip.m_events.Where(e => e.time <= w.state.time).Skip(w.fired).ToList();
				if (w.fired + due.Count >= w.state.clip.m_events.Count) s_watched.RemoveAt(i);
				else s_watched[i] = (w.anim, w.state, w.fired + due.Count);
				foreach (AnimationEvent e in due) w.anim.gameObject.SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
			}
		}

		// A data file's clips for the object (clip name → the function its event calls at the clip's end), as the scene's
		// Animation would hold them; the clips are blank (length 0), as the art is missing.
		internal static void AddEventClips(GameObject go, Dictionary<string, object> clips)
		{
			Animation anim = go.GetComponents<Animation>().FirstOrDefault() ?? go.AddComponent<Animation>();
			foreach (var c in clips)
			{
				if (anim[c.Key] != null) continue;
				var clip = new AnimationClip { name = c.Key };
				clip.AddEvent(new AnimationEvent { functionName = (string)c.Value });
				anim.AddClip(clip, c.Key);
			}
		}

		public void PlayQueued(string animation)
		{
			if (this[animation] == null) return;
			if (isPlaying) m_queue.Enqueue(animation); else Play(animation);
		}

		public void Stop()
		{
			foreach (AnimationState s in States) { s.enabled = false; s.time = 0f; }
			m_queue.Clear();
		}

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null) { s.enabled = false; s.time = 0f; }
		}

		// Starts the next queued state once nothing plays any more.
		void Advance()
		{
			while (States.Count > 0 && m_queue.Count > 0 && !m_states.Exists(s => s.isPlaying))
			{
				AnimationState next = this[m_queue.Dequeue()];
				if (next == null) continue;
				foreach (AnimationState o in m_states) o.enabled = false;
				next.time = 0f;
				next.enabled = true;
			}
		}
	}

	public enum AnimatorCullingMode { AlwaysAnimate = 0, BasedOnRenderers = 1 }

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal int m_nameHash;
		internal float m_normalizedTime;
		public int nameHash { get { return m_nameHash; } }
		public float normalizedTime { get { return m_normalizedTime; } }
		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return h == m_nameHash || Animator.StringToHash("Base Layer." + name) == m_nameHash;
		}
	}

	public sealed class Animator : Behaviour
	{
		readonly Dictionary<int, object> m_params = new Dictionary<int, object>();
		int m_state;
		public float speed = 1f;
		public RuntimeAnimatorController runtimeAnimatorController;
		public AnimatorCullingMode cullingMode;

		// Unity's hash of a state or parameter name: CRC-32 of its UTF-8 bytes.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}

		public void SetBool(string name, bool value) { m_params[StringToHash(name)] = value; if (value) PlayClip(StringToHash(name)); }
		public void SetBool(int id, bool value) { m_params[id] = value; }
		public void SetInteger(string name, int value) { m_params[StringToHash(name)] = value; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { m_params[id] = true; PlayClip(id); }

		// A controller's clips with the animation events a job relies on (Resources/RuntimeAnimatorController.json): a
		// trigger named there enters the base-layer state of that name, whose clip plays for its length; each event goes
		// to the object's scripts (as SendMessage) at its time, and at the end the state is left. A bool set true that is
		// named there enters the state its entry names ("state"), as the controller's transition on that bool would. An
		// object whose controller has clips of its own has them under its name (less "(Clone)"), in place of these.
		static Dictionary<string, object> s_clips;
		static readonly List<Animator> s_playing = new List<Animator>();
		Dictionary<string, object> m_clip;
		float m_clipStart;
		int m_nextEvent;

		void PlayClip(int id)
		{
			// (a prefab's Animator, blank here, carries the prefab's controller)
			if (runtimeAnimatorController == null && !gameObject.isPlaceholder) return;
			if (s_clips == null)
			{
				TextAsset text = Resources.Data("RuntimeAnimatorController");
				s_clips = (text != null ? JsonUtility.ParseObject(text.text) : null) ?? new Dictionary<string, object>();
			}
			var clips = s_clips.TryGetValue(gameObject.name.Replace("(Clone)", ""), out object own)
				&& own is Dictionary<string, object> table && !table.ContainsKey("length") ? table : s_clips;
			foreach (var clip in clips)
				if (StringToHash(clip.Key) == id)
				{
					m_clip = (Dictionary<string, object>)clip.Value;
					m_state = StringToHash("Base Layer." + (m_clip.TryGetValue("state", out object state) ? state : clip.Key));
					m_clipStart = Time.time;
					m_nextEvent = 0;
					if (!s_playing.Contains(this)) s_playing.Add(this);
				}
		}

		// each frame, for the clips that play (speed honoured, 0 holds the clip)
		internal static void Tick()
		{
			foreach (Animator a in s_playing.ToArray())
			{
				if (!IsAlive(a) || a.m_clip == null) { s_playing.Remove(a); continue; }
				if (a.speed == 0f || !a.gameObject.activeInHierarchy) { a.m_clipStart += Time.deltaTime; continue; }
				float t = (Time.time - a.m_clipStart) * a.speed;
				var events = a.m_clip.TryGetValue("events", out object e) ? (List<object>)e : new List<object>();
				while (a.m_clip != null && a.m_nextEvent < events.Count)
				{
					var ev = (Dictionary<string, object>)events[a.m_nextEvent];
					if (Convert.ToSingle(ev["time"]) > t) break;
					a.m_nextEvent++;
					a.gameObject.SendMessage((string)ev["functionName"], ev.TryGetValue("intParameter", out object n) ? (object)Convert.ToInt32(n) : null, SendMessageOptions.DontRequireReceiver);
				}
				if (a.m_clip != null && t >= Convert.ToSingle(a.m_clip["length"]))
				{
					a.m_clip = null;
					a.m_state = 0;
					s_playing.Remove(a);
				}
			}
		}
		public void ResetTrigger(string name) { m_params[StringToHash(name)] = false; }

		// A state named without its layer is taken to be on the base layer, so IsName and nameHash see its full path.
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			m_state = StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName);
		}

		// A state entered from its start plays its clip (one that Resources/RuntimeAnimatorController.json names, with its events).
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			m_state = stateNameHash;
			if (normalizedTime < 1f) PlayClip(stateNameHash);
		}

		// With no controller content every state is blank (length 0), so it has always played to its end.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { m_nameHash = m_state, m_normalizedTime = 1f };
		}
	}
}
