// Engine stand-in for Unity's yield instructions, Coroutine and AsyncOperation.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	/// <summary>
	/// Unity's AsyncOperation also has allowSceneActivation, priority and a completed event; this
	/// stub has none of them, only isDone and progress.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		bool m_isDone;
		float m_progress;
		public bool isDone => m_isDone;
		public float progress { get => m_isDone ? 1f : m_progress; internal set => m_progress = value; }
		internal void SetDone() { m_isDone = true; }
		internal void SetDone(bool done) { m_isDone = done; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, EndOfFrame, Routine, Custom, Async }
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_routine;
		internal readonly string m_method;
		internal bool m_done;
		internal Wait m_wait;
		internal int m_frame;
		internal bool m_yieldedAtEnd, m_nested;
		internal float m_until;
		internal object m_waitOn;
		internal Coroutine m_child;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			m_owner = owner; m_routine = routine; m_method = method;
		}
	}
}
