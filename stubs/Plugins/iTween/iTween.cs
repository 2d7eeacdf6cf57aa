// Stands in for the iTween tweening plugin: each tween is a component added to the target that
// runs over frame time (Time.deltaTime), applying eased values to the transform or, for ValueTo,
// handing the current value to onupdate. Callbacks are delegates (invoked) or method names (sent
// with SendMessage to the *target object, with the *params argument). Written from iTween's
// documented arguments (time, delay, easetype, looptype, islocal, path, on* callbacks).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
		easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc, linear, spring,
		easeInBounce, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack, easeInOutBack,
		easeInElastic, easeOutElastic, easeInOutElastic, punch
	}

	public enum LoopType { none, loop, pingPong }

	enum Kind { Value, Move, Scale, Rotate, PunchScale }

	Kind m_Kind;
	Dictionary<string, object> m_Args;
	float m_Time, m_Delay, m_Elapsed;
	EaseType m_Ease;
	LoopType m_Loop;
	bool m_Local, m_Reverse, m_Started, m_Stopped, m_Paused;
	object m_From, m_To;
	Vector3[] m_Path;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0) { Debug.LogError("Tween Error: Hash requires an even number of arguments!"); return null; }
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }
	public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale); }
	public static void RotateTo(GameObject target, Vector3 rotation, float time) { Launch(target, Hash("rotation", rotation, "time", time), Kind.Rotate); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, Kind.PunchScale); }

	public static void Stop(GameObject target)
	{
		if (target == null) return;
		foreach (var t in target.GetComponents<iTween>()) if (!t.m_Stopped) { t.m_Stopped = true; Destroy(t); }
	}

	public static void Pause(GameObject target)
	{
		if (target == null) return;
		foreach (var t in target.GetComponents<iTween>()) t.m_Paused = true;
	}

	public static void Resume(GameObject target)
	{
		if (target == null) return;
		foreach (var t in target.GetComponents<iTween>()) t.m_Paused = false;
	}

	static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		if (target == null || args == null) return;
		var a = new Dictionary<string, object>();
		foreach (DictionaryEntry e in args) {
			object v = e.Value;
			if (v is int || v is double || v is long) v = Convert.ToSingle(v);
			a[e.Key.ToString().ToLowerInvariant()] = v;
		}
		var t = target.AddComponent<iTween>();
		t.m_Kind = kind;
		t.m_Args = a;
		t.m_Time = a.ContainsKey("time") ? (float)a["time"] : 1f;
		t.m_Delay = a.ContainsKey("delay") ? (float)a["delay"] : 0f;
		t.m_Local = a.ContainsKey("islocal") && (bool)a["islocal"];
		t.m_Ease = kind == Kind.PunchScale ? EaseType.punch : EaseType.easeOutExpo;
		object ease;
		if (a.TryGetValue("easetype", out ease)) {
			if (ease is EaseType) t.m_Ease = (EaseType)ease;
			else if (ease is string) t.m_Ease = (EaseType)Enum.Parse(typeof(EaseType), (string)ease, true);
		}
		object loop;
		if (a.TryGetValue("looptype", out loop)) {
			if (loop is LoopType) t.m_Loop = (LoopType)loop;
			else if (loop is string) t.m_Loop = (LoopType)Enum.Parse(typeof(LoopType), (string)loop, true);
		}
	}

	object Arg(string key) { object v; return m_Args.TryGetValue(key, out v) ? v : null; }

	void Update()
	{
		if (m_Stopped || m_Paused || m_Args == null) return;
		float dt = Time.deltaTime;
		if (!m_Started) {
			if (m_Delay > 0f) { m_Delay -= dt; if (m_Delay > 0f) return; dt = -m_Delay; }
			m_Started = true;
			Begin();
			Callback("onstart", null);
			if (m_Stopped) return;
		}
		m_Elapsed += dt;
		float p = m_Time > 0f ? Mathf.Clamp01(m_Elapsed / m_Time) : 1f;
		Apply(m_Reverse ? 1f - p : p);
		if (m_Stopped || p < 1f) return;
		if (m_Loop == LoopType.none) {
			m_Stopped = true;
			Destroy(this);
			Callback("oncomplete", null);
			return;
		}
		m_Elapsed = 0f;
		if (m_Loop == LoopType.pingPong) m_Reverse = !m_Reverse;
		Callback("oncomplete", null);
	}

	void Begin()
	{
		Transform tr = transform;
		switch (m_Kind) {
		case Kind.Value:
			m_From = Arg("from");
			m_To = Arg("to");
			break;
		case Kind.Move: {
			Vector3 from = m_Local ? tr.localPosition : tr.position;
			var path = Arg("path");
			if (path is Vector3[]) {
				var pts = new List<Vector3> { from };
				pts.AddRange((Vector3[])path);
				m_Path = pts.ToArray();
			}
			m_From = from;
			m_To = Target(from, "position");
			break;
		}
		case Kind.Scale:
			m_From = tr.localScale;
			m_To = Target(tr.localScale, "scale");
			break;
		case Kind.Rotate: {
			Vector3 from = m_Local ? tr.localEulerAngles : tr.eulerAngles;
			Vector3 to = Target(from, "rotation");
			to = new Vector3(from.x + Mathf.DeltaAngle(from.x, to.x), from.y + Mathf.DeltaAngle(from.y, to.y), from.z + Mathf.DeltaAngle(from.z, to.z));
			m_From = from;
			m_To = to;
			break;
		}
		case Kind.PunchScale:
			m_From = tr.localScale;
			m_To = Arg("amount") is Vector3 ? (Vector3)Arg("amount") : Target(Vector3.zero, "amount");
			break;
		}
	}

	Vector3 Target(Vector3 current, string vectorKey)
	{
		object v = Arg(vectorKey);
		Vector3 to = v is Vector3 ? (Vector3)v : current;
		if (Arg("x") is float) to.x = (float)Arg("x");
		if (Arg("y") is float) to.y = (float)Arg("y");
		if (Arg("z") is float) to.z = (float)Arg("z");
		return to;
	}

	void Apply(float p)
	{
		Transform tr = transform;
		if (m_Kind == Kind.PunchScale) {
			float k = p >= 1f ? 0f : Mathf.Sin(p * Mathf.PI * 4f) * (1f - p);
			tr.localScale = (Vector3)m_From + (Vector3)m_To * k;
			Callback("onupdate", p);
			return;
		}
		float e = Ease(m_Ease, p);
		switch (m_Kind) {
		case Kind.Value: Callback("onupdate", Lerp(m_From, m_To, e)); return;
		case Kind.Move: {
			Vector3 pos = m_Path != null ? PathPoint(m_Path, e) : (Vector3)Lerp(m_From, m_To, e);
			if (m_Local) tr.localPosition = pos; else tr.position = pos;
			break;
		}
		case Kind.Scale: tr.localScale = (Vector3)Lerp(m_From, m_To, e); break;
		case Kind.Rotate: {
			Vector3 r = (Vector3)Lerp(m_From, m_To, e);
			if (m_Local) tr.localEulerAngles = r; else tr.eulerAngles = r;
			break;
		}
		}
		Callback("onupdate", e);
	}

	static object Lerp(object from, object to, float e)
	{
		if (from is float && to is float) return (float)from + ((float)to - (float)from) * e;
		if (from is Vector3 && to is Vector3) { Vector3 a = (Vector3)from, b = (Vector3)to; return a + (b - a) * e; }
		if (from is Vector2 && to is Vector2) { Vector2 a = (Vector2)from, b = (Vector2)to; return a + (b - a) * e; }
		if (from is Color && to is Color) {
			Color a = (Color)from, b = (Color)to;
			return new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
		}
		if (from is Rect && to is Rect) {
			Rect a = (Rect)from, b = (Rect)to;
			return new Rect(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e, a.width + (b.width - a.width) * e, a.height + (b.height - a.height) * e);
		}
		return e >= 1f ? to : from;
	}

	// Catmull-Rom spline through the points, the ends doubled as control points.
	static Vector3 PathPoint(Vector3[] pts, float t)
	{
		if (pts.Length == 1) return pts[0];
		int sections = pts.Length - 1;
		int i = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
		float u = t * sections - i;
		Vector3 a = pts[Mathf.Max(i - 1, 0)], b = pts[i], c = pts[i + 1], d = pts[Mathf.Min(i + 2, pts.Length - 1)];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}

	void Callback(string key, object value)
	{
		object cb = Arg(key);
		if (cb == null) return;
		object param = Arg(key + "params");
		var d = cb as Delegate;
		if (d != null) {
			var ps = d.GetType().GetMethod("Invoke").GetParameters();
			object[] call = null;
			if (ps.Length > 0) {
				Type pt = ps[0].ParameterType;
				object arg = value != null && pt.IsInstanceOfType(value) ? value : param;
				if (arg == null && pt.IsValueType) arg = Activator.CreateInstance(pt);
				call = new[] { arg };
			}
			try { d.DynamicInvoke(call); }
			catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
			return;
		}
		var targetObj = Arg(key + "target") as GameObject ?? gameObject;
		if (targetObj == null) return;
		object message = key == "onupdate" && m_Kind == Kind.Value ? value : param;
		if (message != null) targetObj.SendMessage(cb.ToString(), message, SendMessageOptions.DontRequireReceiver);
		else targetObj.SendMessage(cb.ToString(), SendMessageOptions.DontRequireReceiver);
	}

	static float Ease(EaseType type, float t)
	{
		const float s = 1.70158f, s2 = s * 1.525f;
		float u;
		switch (type) {
		case EaseType.linear: return t;
		case EaseType.easeInQuad: return t * t;
		case EaseType.easeOutQuad: return t * (2f - t);
		case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
		case EaseType.easeInCubic: return t * t * t;
		case EaseType.easeOutCubic: u = t - 1f; return u * u * u + 1f;
		case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
		case EaseType.easeInQuart: return t * t * t * t;
		case EaseType.easeOutQuart: u = 1f - t; return 1f - u * u * u * u;
		case EaseType.easeInOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - 8f * Mathf.Pow(1f - t, 4f);
		case EaseType.easeInQuint: return t * t * t * t * t;
		case EaseType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
		case EaseType.easeInOutQuint: return t < 0.5f ? 16f * Mathf.Pow(t, 5f) : 1f - 16f * Mathf.Pow(1f - t, 5f);
		case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
		case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
		case EaseType.easeInOutSine: return 0.5f * (1f - Mathf.Cos(Mathf.PI * t));
		case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
		case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
		case EaseType.easeInOutExpo:
			if (t <= 0f || t >= 1f) return t;
			return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
		case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
		case EaseType.easeOutCirc: u = t - 1f; return Mathf.Sqrt(1f - u * u);
		case EaseType.easeInOutCirc:
			return t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * t * t)) : 0.5f * (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
		case EaseType.spring:
			return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
		case EaseType.easeInBounce: return 1f - Bounce(1f - t);
		case EaseType.easeOutBounce: return Bounce(t);
		case EaseType.easeInOutBounce: return t < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * t)) : 0.5f * Bounce(2f * t - 1f) + 0.5f;
		case EaseType.easeInBack: return t * t * ((s + 1f) * t - s);
		case EaseType.easeOutBack: u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f;
		case EaseType.easeInOutBack:
			if (t < 0.5f) { u = 2f * t; return 0.5f * u * u * ((s2 + 1f) * u - s2); }
			u = 2f * t - 2f; return 0.5f * (u * u * ((s2 + 1f) * u + s2) + 2f);
		case EaseType.easeInElastic:
			if (t <= 0f || t >= 1f) return t;
			return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f);
		case EaseType.easeOutElastic:
			if (t <= 0f || t >= 1f) return t;
			return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * 2f * Mathf.PI / 0.3f) + 1f;
		case EaseType.easeInOutElastic:
			if (t <= 0f || t >= 1f) return t;
			u = 2f * t - 1f;
			if (u < 0f) return -0.5f * Mathf.Pow(2f, 10f * u) * Mathf.Sin((u - 0.1125f) * 2f * Mathf.PI / 0.45f);
			return Mathf.Pow(2f, -10f * u) * Mathf.Sin((u - 0.1125f) * 2f * Mathf.PI / 0.45f) * 0.5f + 1f;
		case EaseType.punch: return t >= 1f ? 0f : Mathf.Sin(t * Mathf.PI * 4f) * (1f - t);
		}
		return t;
	}

	static float Bounce(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
	}
}
