// Stand-in for UnityEngine's audio (AudioClip, AudioSource, AudioListener): there is no sound card, so a source
// keeps its settings and "plays" its clip for the clip's length in frame time (0 for a blank clip), then is done.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length;
	}

	public sealed class AudioListener : Behaviour { }

	public sealed class AudioSource : Behaviour
	{
		float m_start;
		bool m_playing;
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public float maxDistance = 500f;

		public bool isPlaying
		{
			get
			{
				float length = clip != null ? clip.length : 0f;
				if (m_playing && !(loop && length > 0f) && Time.time - m_start >= length) m_playing = false;
				return m_playing;
			}
		}

		public void Play() { m_playing = true; m_start = Time.time; }
		public void Stop() { m_playing = false; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}
}
