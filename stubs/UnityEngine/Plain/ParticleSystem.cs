// Stand-in for UnityEngine.ParticleSystem: no particles are simulated; a system "plays" for its duration in frame
// time (0 for a blank one, as the effect art is missing) and then reports that it is done.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		float m_start;
		bool m_playing;
		internal float m_duration;
		internal bool m_loop;
		public float startSize = 1f;

		public bool isPlaying
		{
			get
			{
				if (m_playing && !m_loop && Time.time - m_start >= m_duration) m_playing = false;
				return m_playing;
			}
		}

		// As in Unity, Play, Stop and Clear act on the child systems too.
		public void Play(bool withChildren = true) { foreach (ParticleSystem p in Targets(withChildren)) { p.m_playing = true; p.m_start = Time.time; } }
		public void Stop(bool withChildren = true) { foreach (ParticleSystem p in Targets(withChildren)) p.m_playing = false; }
		public void Clear(bool withChildren = true) { }

		ParticleSystem[] Targets(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
	}
}
