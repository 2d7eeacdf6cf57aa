// Engine stand-in for UnityEngine.MonoBehaviour: life cycle messages, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Sends each life cycle message once through three flags, so Awake runs at most once and
	/// OnEnable and OnDisable alternate. Coroutines and Invoke are handed to Engine, and Messages
	/// finds and calls these methods by name through reflection, caching each lookup.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_enableCalled;

		internal void EngineAwake()
		{
			if (m_awoken) return;
			m_awoken = true;
			Messages.Call(this, "Awake");
		}
		internal void EngineEnable()
		{
			if (m_enableCalled || !m_awoken) return;
			m_enableCalled = true;
			Messages.Call(this, "OnEnable");
		}
		internal void EngineDisable()
		{
			if (!m_enableCalled) return;
			m_enableCalled = false;
			Messages.Call(this, "OnDisable");
		}
		// Behaviour.enabled toggles
		internal void Enable() { EngineAwake(); EngineEnable(); }
		internal void Disable() => EngineDisable();

		internal override void OnRemoved()
		{
			EngineDisable();
			if (m_awoken) Messages.Call(this, "OnDestroy");
			Engine.StopCoroutines(this, null);
			Engine.CancelInvokes(this, null);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (m_gameObject == null || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
			var routine = m.Invoke(this, args) as IEnumerator;
			if (routine == null || m_gameObject == null || !m_gameObject.activeInHierarchy) return null;
			return Engine.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.m_method == methodName);
		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.m_routine == routine);
		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, null);

		public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => Engine.CancelInvokes(this, null);
		public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);
		public bool IsInvoking() => Engine.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);

		public static void print(object message) => Debug.Log(message);
	}

	// calls messages (Awake, Update, SendMessage targets, ...) by name through reflection, any access level
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Find(Type type, string name)
		{
			lock (s_cache)
			{
				if (s_cache.TryGetValue((type, name), out MethodInfo found)) return found;
				MethodInfo best = null;
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && best == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && (best == null || m.GetParameters().Length < best.GetParameters().Length))
							best = m;
				s_cache[(type, name)] = best;
				return best;
			}
		}

		internal static bool Has(MonoBehaviour target, string name) => Find(target.GetType(), name) != null;

		internal static bool Call(MonoBehaviour target, string name) => Call(target, name, null, false);
		internal static bool Call(MonoBehaviour target, string name, object arg, bool hasArg)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				object a = hasArg ? arg : null;
				if (a == null && pt.IsValueType) a = Activator.CreateInstance(pt);
				args = new[] { a };
			}
			try
			{
				object result = m.Invoke(target, args);
				if (result is IEnumerator routine && Object.IsAlive(target) && target.gameObject.activeInHierarchy)
					Engine.StartCoroutine(target, routine, name);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}
	}
}
