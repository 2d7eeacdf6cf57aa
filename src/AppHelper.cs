/*
 * Holds the three audio sources for BGM, sound effects and voice, and applies the user's stored
 * volume levels to every play. Final volume is the stored user level (0 to 100) divided by 100,
 * times the volume the caller requested. Awake must run before any play call, since it picks the
 * sources by component order. A voice can temporarily lower the BGM and then fade it back using a
 * timeout and an iTween value tween. The same object also caches the user hash stored in
 * PlayerPrefs.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class AppHelper : MonoBehaviour
{
	private AudioSource m_bgmAudioSource;
	private AudioSource m_soundAudioSource;
	private AudioSource m_voiceAudioSource;

	public BgmTagList bgmTagList;
	public SoundTagList soundTagList;
	public VoiceTagList voiceTagList;

	private string m_userHash;

	/// <summary>
	/// This is the caller's requested factor, not the final source volume. PauseBgm and ResumeBgm
	/// rebuild the volume from it.
	/// </summary>
	private float currentBgmVolume = 1f;

	public class UserSetting
	{
        #region property

        private const float m_MaxVolume = 100f;

		public bool stopper = false;
		/// <summary>
		/// -1 marks "not loaded yet". The first read loads the value from PlayerPrefs, or stores
		/// and returns 100 if the key is missing.
		/// </summary>
		private float m_bgm = -1f;
		private float m_se = -1f;
		private float m_voice = -1f;
		
		public int frameRate = 40;
		
		public float bgm {
			get {
				if (m_bgm == -1f) {
					if (PlayerPrefs.HasKey ("UserBgmVolume")) {
						m_bgm = PlayerPrefs.GetFloat ("UserBgmVolume");
					} else {
						m_bgm = m_MaxVolume;
						PlayerPrefs.SetFloat ("UserBgmVolume", m_bgm);
					}
				}
				return m_bgm;
			}
			set {
				m_bgm = value;
				PlayerPrefs.SetFloat ("UserBgmVolume", m_bgm);
			}
		}
		
		public float se {
			get {
				if (m_se == -1f) {
					if (PlayerPrefs.HasKey ("UserSeVolume")) {
						m_se = PlayerPrefs.GetFloat ("UserSeVolume");
					} else {
						m_se = m_MaxVolume;
						PlayerPrefs.SetFloat ("UserSeVolume", m_se);
					}
				}
				return m_se;
			}
			set {
				m_se = value;
				PlayerPrefs.SetFloat ("UserSeVolume", m_se);
				
			}
		}
		
		public float voice {
            get
            {
                if (m_voice == -1f)
                {
                    if (PlayerPrefs.HasKey("UserVoiceVolume"))
                    {
                        m_voice = PlayerPrefs.GetFloat("UserVoiceVolume");
                    }
                    else
                    {
                        m_voice = m_MaxVolume;
                        PlayerPrefs.SetFloat("UserVoiceVolume", m_voice);
                    }
                }
                return m_voice;
            }
            set
            {
                m_voice = value;
                PlayerPrefs.SetFloat("UserVoiceVolume", m_voice);

            }
        }	

        #endregion
	}

	/// <summary>
	/// A single static instance shared by every AppHelper and read by App.
	/// </summary>
	public static UserSetting userSetting = new UserSetting();
	
	private void Awake ()
	{
		AudioSource[] audioSources = GetComponents<AudioSource> ();
		// The object needs at least three AudioSource components, in the order BGM, sound, voice,
		// plus its own AudioListener. Every other listener in the scene is disabled, so this one
		// is the only active listener.
		m_bgmAudioSource = audioSources [0];
		m_soundAudioSource = audioSources [1];
		m_voiceAudioSource = audioSources [2];

		AudioListener[] audioListeners = (AudioListener[])UnityEngine.Object.FindObjectsOfType (typeof(AudioListener));
		foreach (AudioListener audioListener in audioListeners) {
			audioListener.enabled = false;
		}
		GetComponent<AudioListener> ().enabled = true;
	}

	public void UpdateSettingData (JSONObject settingJson)
	{
		// The "frameRate" field must be a numeric string, otherwise int.Parse throws.
		userSetting.frameRate = int.Parse (settingJson.GetField ("frameRate").str);
		
		Application.targetFrameRate = userSetting.frameRate;
		
		if( m_bgmAudioSource.isPlaying )
			SetBgmVolume( currentBgmVolume );
	}
		
	public void PlayBgm (AudioClip bgm, float volume, bool noLoop)
	{
		// Comparing by clip name means a clip with the same name keeps playing without a restart;
		// only its volume and loop flag change.
		if (m_bgmAudioSource.isPlaying && m_bgmAudioSource.clip.name.Equals(bgm.name)) {
            SetBgmVolume(volume);
            m_bgmAudioSource.loop = !noLoop;
			return;
		}

		m_bgmAudioSource.Stop();
		m_bgmAudioSource.clip = bgm;
		m_bgmAudioSource.loop = !noLoop;
		SetBgmVolume (volume);
		m_bgmAudioSource.Play ();
	}

	public void SetBgmVolume (float volume)
	{
		currentBgmVolume = volume;
		
		// For example, a stored level of 80 with a requested 0.7 gives 80 / 100 × 0.7 = 0.56.
		m_bgmAudioSource.volume = userSetting.bgm / 100f * currentBgmVolume;
	}
	
	public float GetCurrentBgmVolume()
	{
		return currentBgmVolume;
	}

	public float GetBgmVolume()
	{
		return m_bgmAudioSource.volume;
	}

	public void StopBgm ()
	{
		m_bgmAudioSource.Stop ();
	}

	public void PauseBgm ()
	{
		// The volume drops to a tenth rather than stopping, so playback keeps its position. For
		// example, 100 with a requested 0.7 gives 0.07. ResumeBgm restores it from
		// currentBgmVolume.
		m_bgmAudioSource.volume = userSetting.bgm / 100f * currentBgmVolume / 10f;
	}

	public void ResumeBgm ()
	{
		SetBgmVolume (currentBgmVolume);
	}
	
	
	public void PlaySound (AudioClip sound, float volume)
	{
		
		m_soundAudioSource.volume = userSetting.se / 100f * volume;
		m_soundAudioSource.PlayOneShot (sound);
	}

	public void StopSound ()
	{
		m_soundAudioSource.Stop ();
	}

	private bool m_PlayVoiceWithBgmVolumeDown;
	private float m_VoiceStartTime;
	private float m_VoiceLength;
	private float m_BeforeBgmVolume = 1f;
	public void PlayVoiceWithBgmVolumeDown(AudioClip audio)
	{
		// If a lowered-BGM voice is already running, the earlier pre-voice volume is kept instead
		// of being overwritten with the already-lowered one.
		if (m_PlayVoiceWithBgmVolumeDown) {

			m_voiceAudioSource.Stop();
			m_PlayVoiceWithBgmVolumeDown = false;
		} else {
			m_BeforeBgmVolume = m_bgmAudioSource.volume;

			SetBgmVolume(0.1f);	
		}
		// The extra 0.1 seconds gives a margin past the clip's end before the BGM is restored.
		m_VoiceLength = audio.length + 0.1f;

		m_voiceAudioSource.volume = userSetting.voice / 100f;
		m_VoiceStartTime = Time.time;
        m_voiceAudioSource.PlayOneShot(audio);

		m_PlayVoiceWithBgmVolumeDown = true;

		Util.SetTimeout (()=>{
			if(!m_PlayVoiceWithBgmVolumeDown)
			 return;

			// A newer call resets m_VoiceStartTime, so a timeout left over from an earlier voice
			// finds too little elapsed time and does nothing.
			if( Time.time - m_VoiceStartTime >= m_VoiceLength)
			{
				m_PlayVoiceWithBgmVolumeDown = false;

				SmoothChangeVolume(m_BeforeBgmVolume);
			}
		}, m_VoiceLength);
	}


	private void SmoothChangeVolume(float volume)
	{

		// Running tweens on this object are cancelled first, so two fades never write to the BGM
		// volume at once.
		iTween.Stop (gameObject);
		
		float from = m_bgmAudioSource.volume;
		float to = volume;
		iTween.ValueTo(gameObject, iTween.Hash("from", from, "to", to, "time", 0.2f, "easetype", iTween.EaseType.linear,
		                                       "onupdate", (Action<float>)((float nowValue) => {
			m_bgmAudioSource.volume = nowValue;
		})));

	}




	
	public void PlayVoice (AudioClip sound, float volume)
	{
		m_voiceAudioSource.volume = userSetting.voice / 100f * volume;
		m_voiceAudioSource.PlayOneShot (sound);
	}

	public void StopVoice ()
	{
		m_voiceAudioSource.Stop ();

		// Stopping a voice early restores the BGM at once, instead of waiting for the pending
		// timeout.
		if (m_PlayVoiceWithBgmVolumeDown) {

			m_PlayVoiceWithBgmVolumeDown = false;

			SmoothChangeVolume(m_BeforeBgmVolume);
		}
	}

	public string GetUserHash ()
	{
		// The hash is read from PlayerPrefs only once, then served from the field.
		if (m_userHash == null) {
			m_userHash = PlayerPrefs.GetString ("user.hashkey");
		}
		return m_userHash;
	}

	public void SetUserHash (string userhash)
	{
		m_userHash = userhash;
		PlayerPrefs.SetString ("user.hashkey", userhash);
	}
}
