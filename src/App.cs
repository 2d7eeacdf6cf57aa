/*
 * Static entry point for game audio and a few user settings. Every call goes through a single
 * AppHelper component, which holds the actual audio sources; it is found in the scene or created
 * from a prefab on first use. Sound, BGM and voice clips are loaded by numeric id, either from
 * Resources or through AstHelper, and kept in one cache per kind. The string tag overloads first
 * look up the id in the helper's tag lists. The id of the last looping BGM is remembered so that a
 * jingle can return to it after a timeout.
 */
using System;
using System.Collections.Generic;
using Tallafen.Common;
using UnityEngine;

[ExecuteInEditMode]
public static class App
{
    #region define

    /// <summary>
    /// These three keys are the same PlayerPrefs keys that AppHelper.UserSetting writes as
    /// literals.
    /// </summary>
    public const string strBgmVolume = "UserBgmVolume";
    public const string strSeVolume = "UserSeVolume";
    public const string strVoiceVolume = "UserVoiceVolume";
    private static AppHelper m_appHelper;
    /// <summary>
    /// Clips are cached per id, one dictionary per kind. An entry whose clip compares equal to null
    /// (for example, a destroyed Unity object) is reloaded on the next request.
    /// </summary>
    private static readonly Dictionary<int, AudioClip> m_soundCache = new Dictionary<int, AudioClip>();
    private static readonly Dictionary<int, AudioClip> m_bgmCache = new Dictionary<int, AudioClip>();
    private static readonly Dictionary<int, AudioClip> m_voiceCache = new Dictionary<int, AudioClip>();
    /// <summary>
    /// Holds the string form of the last looping BGM id. It is null after StopBgm, and the jingle
    /// logic reads it to know what to resume.
    /// </summary>
    private static string m_curBgmId;

    /// <summary>
    /// Jingle lengths in seconds, keyed by tag. PlayJingle waits this long before restarting the
    /// previous BGM.
    /// </summary>
    private static Dictionary<string, float> m_jingleDict = new Dictionary<string, float> {
        { "BATTLE_WIN", 6.1f },
        { "BATTLE_LOSE", 4.9f },
    };


    // ------------------------------------------------------------------------
    // Application全体で使える仕様
    // ------------------------------------------------------------------------

    static AppHelper appHelper {
        // The helper is cached in a static field. Unity's overloaded null check means a destroyed
        // helper is searched for again, or recreated from the "AppHelper" prefab.
        // DontDestroyOnLoad keeps it across scene loads.
        get {
            if (m_appHelper == null) {
                m_appHelper = (AppHelper)UnityEngine.Object.FindObjectOfType (typeof (AppHelper));
                if (m_appHelper == null) {
                    var prefab = (GameObject)Resources.Load ("AppHelper");
                    GameObject go = (GameObject)UnityEngine.Object.Instantiate (prefab, prefab.transform.position, Quaternion.identity);
                    go.name = "AppHelper(auto gen)";
                    UnityEngine.Object.DontDestroyOnLoad (go);
                    m_appHelper = go.GetComponent<AppHelper> ();
                }
            }

            return m_appHelper;
        }
    }

    public static Transform helperTransform {
        get {
            return appHelper.transform;
        }
    }

    public static void SetBgmVolume (float volume) {
        appHelper.SetBgmVolume (volume);
    }

    public static float GetBgmVolume () {
        return appHelper.GetBgmVolume ();
    }

    public static float GetCurrentBgmVolume () {
        return appHelper.GetCurrentBgmVolume ();
    }

    public static void PlayBgmByTag (string bgmTag, float volume = 0.7f, bool noLoop = false) {
        // An unknown tag throws from the dictionary indexer before anything plays.
        PlayBgm (appHelper.bgmTagList.map [bgmTag], volume, noLoop);
    }

    public static void PlayBgm (int bgmId, float volume = 0.7f, bool noLoop = false) {
        // Ids 1, 2, 5, 6 and 19 load from Resources; every other id goes through AstHelper. For
        // example, 5 resolves to "Bgm/m0000000005".
        bool assetBundle = (
            bgmId != 1 &&
            bgmId != 2 &&
            bgmId != 5 &&
            bgmId != 6 &&
            bgmId != 19
        );

        // One-shot tracks do not replace the remembered id, so a jingle does not overwrite the BGM
        // that should follow it.
        if (!noLoop) {
            m_curBgmId = bgmId.ToString ();
        }

        var audio = GetBgmAudioClip (bgmId, assetBundle);
        if (audio == null) {
            return;
        }

        appHelper.PlayBgm (audio, volume, noLoop);
    }

    public class DebugBgmDataset {
        public string bgmId;
        public bool noLoop;
    }

    public static DebugBgmDataset debugBgmDataset;

    public static void DebugPlayBgm (AudioClip bgm, bool noLoop) {}

    public static void StopBgm () {
        m_curBgmId = null;
        appHelper.StopBgm ();
    }

    public static string GetBgmId () {
        return m_curBgmId;
    }

    public static void PlayJingle (string jingleId, string afterBgmId = null, float jingleVolume = 1f, float afterBgmVolume = 1f) {
        // The id is captured before the jingle plays. When afterBgmId is null, this is the numeric
        // id string from m_curBgmId; otherwise it is a tag.
        string tmpBgmId = afterBgmId ?? m_curBgmId;

        PlayBgmByTag (jingleId, jingleVolume, true);

        if (tmpBgmId == null) {
            return;
        }

        float duration;
        if (!m_jingleDict.TryGetValue (jingleId, out duration)) {
            // Tags not in the table wait 5 seconds. For example, "BATTLE_WIN" waits 6.1 seconds.
            duration = 5f;
        } 

        // The branch matches how tmpBgmId was chosen: a remembered id is parsed back to an int,
        // while a caller-supplied value is treated as a tag.
        Util.SetTimeout (() => {
            if (afterBgmId == null) {
                PlayBgm (int.Parse (tmpBgmId), afterBgmVolume);
            } else {
                PlayBgmByTag (tmpBgmId, afterBgmVolume);
            }
        },duration);

    }

    public static void PlaySound (int soundId, float volume = 1f, bool stopSound = false) {

        if (stopSound) {
            StopSound();
        }

        var audio = GetSoundAudioClip (soundId);
        if (audio == null) {
            return;
        }

        appHelper.PlaySound (audio, volume);
    }

    public static void StopSound () {
        appHelper.StopSound ();
    }

    public static void PlaySound (string soundTag, float volume = 1f, bool stopBgm = false) {
        PlaySound (appHelper.soundTagList.map [soundTag], volume, stopBgm);
    }

    public static void PlaySound3D (GameObject sourceObject, int soundId) {
        var audio = GetSoundAudioClip (soundId);
        if (audio == null) {
            return;
        }

        var audioSource = sourceObject.GetComponent<AudioSource> ();
        if (audioSource == null) {
            audioSource = sourceObject.AddComponent<AudioSource> ();
            // A new source gets a 30-unit max distance. An existing source keeps its own settings.
            audioSource.maxDistance = 30;
        } else {
            // If the same clip is already playing, it is not restarted, so repeated calls (for
            // example, every frame) do not stutter.
            if (audioSource.isPlaying && audioSource.clip == audio) {
                return;
            }
        }

        audioSource.Stop ();
        audioSource.clip = audio;
        audioSource.volume = 0.3f;
        audioSource.Play ();
    }

    public static void StopSound3D (GameObject sourceObject) {
        var audioSource = sourceObject.GetComponent<AudioSource>();
        if (audioSource != null) {
            audioSource.Stop ();
        }
    }

    public static void PlayVoice (int voiceId, float volume = 1f, bool stopBgm = false) {
        if (stopBgm) {
            // This goes through App.StopBgm, so the remembered BGM id is also cleared.
            StopBgm ();
        }

        var clip = GetVoiceAudioClip (voiceId);
        if (clip == null) {
            return;
        }

        appHelper.PlayVoice (clip, volume);
    }

    public static void PlayVoice (string voiceTag, float volume = 1f, bool stopBgm = false) {
        PlayVoice (appHelper.voiceTagList.map [voiceTag], volume, stopBgm);
    }

    private static AudioClip m_CheckSe = (AudioClip)Resources.Load (string.Format ("Sound/se000", new object[] { }));
    private static AudioClip m_CheckVoice = (AudioClip)Resources.Load (string.Format ("Voice/v1085", new object[] { }));

    public static AudioClip GetSoundAudioClip (int soundId) {
        AudioClip a;
        if (!m_soundCache.TryGetValue (soundId, out a) || a == null) {
            // Ids 30000 to 39999 come from the 3d folder with five digits (31234 gives
            // "Sound/3d/se31234"). Other ids use at least three digits (7 gives "Sound/se007").
            if (soundId >= 30000 && soundId < 40000) {
                a = (AudioClip)Resources.Load (string.Format ("Sound/3d/se{0:00000}", soundId));
            } else {
                a = (AudioClip)Resources.Load (string.Format ("Sound/se{0:000}", soundId));
            }
            if (a == null) {
                return null;
            }

            // The key can still exist holding a null clip, and Dictionary.Add would throw on that
            // duplicate, so the stale entry is removed first.
            if (m_soundCache.ContainsKey (soundId)) {
                m_soundCache.Remove (soundId);
            }

            m_soundCache.Add (soundId, a);
        }

        return a;
    }


    /// <summary>
    /// Follows the same cache-or-load rule as GetSoundAudioClip. The caller decides the source
    /// through the assetBundle flag.
    /// </summary>
    public static AudioClip GetBgmAudioClip (int bgmId, bool assetBundle) {
        AudioClip a;
        if (!m_bgmCache.TryGetValue (bgmId, out a) || a == null) {
            if (assetBundle) {
                a = (AudioClip) AstHelper.Load (Ast.Bgm, bgmId);
            } else {
                a = (AudioClip) Resources.Load (string.Format ("Bgm/m{0:0000000000}", bgmId));
            }

            if (a == null) {
                return null;
            }

            if (m_bgmCache.ContainsKey (bgmId)) {
                m_bgmCache.Remove (bgmId);
            }

            m_bgmCache.Add (bgmId, a);
        }

        return a;
    }

    public static AudioClip GetVoiceAudioClip (int voiceId) {
        AudioClip a;
        if (!m_voiceCache.TryGetValue (voiceId, out a) || a == null) {
            // Voices always load through AstHelper with the NinaVoice key, whatever the id range.
            a = (AudioClip) AstHelper.Load (Ast.NinaVoice, voiceId);

            if (a == null) {
                return null;
            }

            if (m_voiceCache.ContainsKey (voiceId)) {
                m_voiceCache.Remove (voiceId);
            }

            m_voiceCache.Add (voiceId, a);
        }

        return a;
    }

    public static void UpdateSettingData (JSONObject settingJson) {
        appHelper.UpdateSettingData (settingJson);
    }

    public static void PlayVoiceWithBgmVolumeDown (AudioClip audio) {
        appHelper.PlayVoiceWithBgmVolumeDown (audio);
    }

    public static void PlayAudioClip (AudioClip audio, float volume = 1f) {
        appHelper.PlayVoice (audio, volume);
    }

    public static void StopVoice () {
        appHelper.StopVoice ();
    }

    public static void PauseBgm () {
        appHelper.PauseBgm ();
    }

    public static void ResumeBgm () {
        appHelper.ResumeBgm ();
    }


    public static AppHelper.UserSetting GetUserSetting () {
        // Reading appHelper makes sure the helper object exists before the static setting is
        // returned.
        var helper = appHelper;
        return AppHelper.userSetting;
    }

    public static string GetUserHash () {
        return appHelper.GetUserHash ();
    }

    public static void SetUserHash (string userhash) {
        appHelper.SetUserHash (userhash);
    }
    #endregion
    /// <summary>
    /// Unrecognised keys are ignored. Setting "se" or "voice" plays a fixed check clip at full
    /// requested volume, so the new level is heard straight away.
    /// </summary>
    public static void setPrefsVolume (string soundId, float volume) {
        switch (soundId) {
            case "bgm":
                AppHelper.userSetting.bgm = volume;
                break;
            case "se":
                AppHelper.userSetting.se = volume;
                appHelper.PlaySound (m_CheckSe, 1f);
                break;
            case "voice":
                AppHelper.userSetting.voice = volume;
                appHelper.PlayVoice (m_CheckVoice, 1f);
                break;
        }
    }
}
