// Stands in for ex2D's sprite animation: exSpriteAnimClip (frames of atlas elements at a frame
// rate), exSpriteAnimation (plays a clip over frame time on the exSprite beside it, then reports
// that it is not playing) and exSpriteAnimHelper (the bridge component for Unity animations).
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimClip : ScriptableObject
{
	[System.Serializable]
	public class FrameInfo
	{
		public exAtlas atlas;
		public int index = -1;
		public int frames = 1;
	}

	public float frameRate = 60f;
	public List<FrameInfo> frameInfos = new List<FrameInfo>();

	public float length {
		get {
			if (frameInfos == null || frameRate <= 0f) return 0f;
			int n = 0;
			foreach (var f in frameInfos) n += f.frames;
			return n / frameRate;
		}
	}
}

public class exSpriteAnimation : MonoBehaviour
{
	public List<exSpriteAnimClip> animations = new List<exSpriteAnimClip>();
	exSpriteAnimClip m_Playing;
	float m_Time;

	public void AddAnimation(exSpriteAnimClip _clip)
	{
		if (_clip != null && !animations.Contains(_clip)) animations.Add(_clip);
	}

	public void Play(string _name)
	{
		m_Playing = animations.Find(c => c != null && c.name == _name);
		m_Time = 0f;
		ShowFrame();
	}

	public void Stop() { m_Playing = null; m_Time = 0f; }

	public bool IsPlaying(string _name = null)
	{
		return m_Playing != null && (_name == null || m_Playing.name == _name);
	}

	void Update()
	{
		if (m_Playing == null) return;
		m_Time += Time.deltaTime;
		if (m_Time >= m_Playing.length) { m_Time = m_Playing.length; ShowFrame(); m_Playing = null; }
		else ShowFrame();
	}

	void ShowFrame()
	{
		if (m_Playing == null || m_Playing.frameInfos == null) return;
		var sprite = GetComponent<exSprite>();
		if (sprite == null) return;
		float t = 0f;
		foreach (var f in m_Playing.frameInfos) {
			t += f.frames / m_Playing.frameRate;
			if (m_Time < t || f == m_Playing.frameInfos[m_Playing.frameInfos.Count - 1]) {
				sprite.SetSprite(f.atlas, f.index);
				return;
			}
		}
	}
}

public class exSpriteAnimHelper : MonoBehaviour { }
