/*
 * Base Unity component for playing one kind of episode scene: subclasses implement Play and
 * HandleEvent, and must receive an EpisodePlayer through SetEpisodePlayer before any scene lookup
 * runs, because the lookups read its episode and current index. Scene settings such as background,
 * BGM and volume may hold a "continue" value, so GetSceneProperty reads the current body through
 * reflection and, if it says continue, walks back through earlier scenes of the same body type
 * until it finds a concrete value, else returns a default. The resolved values drive the
 * background sprite and the App BGM calls. A name-keyed dictionary records GameObjects animated
 * with iTween so they can later be stopped, paused or resumed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

namespace Tallafen.Episode
{
    public abstract class EpisodeScenePlayer : MonoBehaviour
    {
        /// <summary>
        /// Assigned in the Inspector; ActiveCamera and DeactiveCamera switch this object on and off
        /// through the camera property.
        /// </summary>
        [SerializeField]
        GameObject m_camera;
        public GameObject camera
        {
            get { return m_camera; }
        }

        /// <summary>
        /// Set by SetEpisodePlayer. GetCurrentEpisodeScene and IsLastScene check it for null, but
        /// GetSceneProperty and GetScenePropertyForInt dereference it directly, so it must be set
        /// before those run.
        /// </summary>
        protected EpisodePlayer m_episodePlayer;

        // ITween呼び出したオブジェクトを一時保存
        protected Dictionary<string, GameObject> calledITweenObjects = new Dictionary<string, GameObject>();

        /// <summary>
        /// エピソード内容の実行
        /// </summary>
        public abstract void Play();

        /// <summary>
        /// エピソード内容の実行中、プレイヤー操作に依存して動くイベント
        /// </summary>
        public abstract void HandleEvent();

        /// <summary>
        /// EpisodeScenePlayerにエピソードを登録する
        /// </summary>
        /// <param name="episodePlatyer"></param>
        public void SetEpisodePlayer(EpisodePlayer episodePlatyer)
        {
            this.m_episodePlayer = episodePlatyer;
        }

        /// <summary>
        /// 現在のシーンを返す
        /// </summary>
        /// <returns>シーン</returns>
        public EpisodeScene GetCurrentEpisodeScene()
        {
            // Every link is checked so a missing player, episode or scene list gives null instead
            // of an exception; with 3 scenes and an index of 3 the count test fails and null is
            // returned.
            if (m_episodePlayer != null && m_episodePlayer.episode != null && m_episodePlayer.episode.episodeScenes != null && m_episodePlayer.episode.episodeScenes.Count > m_episodePlayer.currentEpisodeIndex)
            {
                return m_episodePlayer.episode.episodeScenes[m_episodePlayer.currentEpisodeIndex];
            }
            return null;
        }

        /// <summary>
        /// エピソードカメラをアクティブ
        /// 親子関係を実装するため子クラスで継承
        /// </summary>
        public virtual void ActiveCamera()
        {
            camera.SetActive(true);
        }

        /// <summary>
        /// エピソードカメラを非アクティブ
        /// 親子関係を実装するため子クラスで継承
        /// </summary>
        public virtual void DeactiveCamera()
        {
            camera.SetActive(false);
        }

        /// <summary>
        /// 現在のシーン以降で最も近くにある背景を取得する
        /// </summary>
        /// <returns>背景プレファブのID</returns>
        protected string GetSceneBgProperty(EpisodeSceneBody targetEpisodeSceneBody, int startIndex)
        {
            // A startIndex of -1 means the current index, and BG_ID_NONE is the default, so if no
            // scene up to scene 0 names a concrete background the result is NONE and the
            // background gets hidden.
            return GetSceneProperty<EpisodeSceneBody>(targetEpisodeSceneBody.GetType(), targetEpisodeSceneBody, "bgId", EpisodeSceneBody.BG_ID_CONTINUE, EpisodeSceneBody.BG_ID_NONE, startIndex);
        }

        /// <summary>
        /// 背景を表示する（なしなら隠し、継続ならそのまま）
        /// </summary>
        protected void ShowBackground(SpriteRenderer bgSprite, EpisodeSceneBody body)
        {
            string bgId = GetSceneBgProperty(body, -1);
            // Only NONE hides the sprite; CONTINUE keeps it active with whatever image it already
            // shows, since no new image is loaded for it.
            bgSprite.gameObject.SetActive(bgId != EpisodeSceneBody.BG_ID_NONE);
            if (bgId != EpisodeSceneBody.BG_ID_NONE && bgId != EpisodeSceneBody.BG_ID_CONTINUE)
            {
                EpisodeUtil.SetBackgroundImage(bgSprite.gameObject, bgId, Episode.BACKGROUND_TYPE_DEFAULT);
            }
        }

        /// <summary>
        /// 現在のシーン以降で最も近くにあるBGMを取得する
        /// </summary>
        /// <returns>BGMのID</returns>
        protected string GetSceneBgmProperty(EpisodeSceneBody targetEpisodeSceneBody)
        {
            // CONTINUE is passed as both the continue and the default value, so when no scene
            // names a BGM the result is CONTINUE and PlayBgm only adjusts the volume of the track
            // already playing.
            return GetSceneProperty<EpisodeSceneBody>(targetEpisodeSceneBody.GetType(), targetEpisodeSceneBody, "bgmId", EpisodeSceneBody.BGM_ID_CONTINUE, EpisodeSceneBody.BGM_ID_CONTINUE);
        }

        /// <summary>
        /// 現在のシーン以降で最も近くにあるBGM、SEの音量を取得する
        /// </summary>
        /// <typeparam name="T">BGM、SEのサウンドを保持するクラス</typeparam>
        /// <param name="volumePropertyName">音量プロパティ名</param>
        /// <param name="episodeBodyType">EpisodeSceneBodyの型</param>
        /// <param name="targetEpisodeSceneBody">エピソード本体</param>
        /// <returns>BGM、SEの音量</returns>
        protected float GetSceneVolumeProperty<T>(string volumePropertyName, Type episodeBodyType, EpisodeSceneBody targetEpisodeSceneBody)
        {
            // If every scene back to 0 says VOLUME_CONTINUE, VOLUME_DEFAULT is returned and
            // parsed.
            string volumeString = GetSceneProperty<T>(targetEpisodeSceneBody.GetType(), targetEpisodeSceneBody, volumePropertyName, EpisodeSceneBody.VOLUME_CONTINUE, EpisodeSceneBody.VOLUME_DEFAULT);

            // The stored volume is a string. float.Parse uses the invariant culture and throws on
            // text it cannot read.
            return float.Parse(volumeString, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 現在のシーン以降で最も近くにあるBGMの音量を取得する
        /// </summary>
        /// <returns>BGMの音量</returns>
        protected float GetSceneBgmVolumeProperty(EpisodeSceneBody targetEpisodeSceneBody)
        {
            return GetSceneVolumeProperty<EpisodeSceneBody>("bgmVolume", targetEpisodeSceneBody.GetType(), targetEpisodeSceneBody);
        }

        /// <summary>
        /// T decides which scenes in the list count, while the property is looked up on the runtime
        /// type of targetEpisodeSceneBody. Example: current index 3, scene 3 says continue, scene
        /// 2's body is not a T, scene 1 holds a concrete value; the loop skips scene 2 and returns
        /// scene 1's value.
        /// </summary>
        protected string GetSceneProperty<T>(Type episodeBodyType, EpisodeSceneBody targetEpisodeSceneBody, string propertyName, string continueValue, string defaultValue, int startIndex = -1)
        {
            // 指定した型の情報を取得
            Type type = Type.GetType(episodeBodyType.FullName);
            // 戻り値を初期化
            string returnValue = continueValue;

            // Any startIndex other than -1 replaces the current index as the point the search
            // starts from.
            int serchIndex = m_episodePlayer.currentEpisodeIndex;
            if(startIndex != -1){
                serchIndex = startIndex;
            }

            if (serchIndex == m_episodePlayer.currentEpisodeIndex)
            {
                // At the current index the value comes from the body passed in, not from the list
                // entry. The getter's result is cast to string, so the named property must return
                // a string.
                returnValue = (string)type.GetProperty(propertyName).GetGetMethod().Invoke(targetEpisodeSceneBody, new object[] { });
            }else
            // 現在のシーンが指定したクラス
            if (m_episodePlayer.episode.episodeScenes.Count > serchIndex)
            {
                EpisodeScene eScene = m_episodePlayer.episode.episodeScenes[serchIndex];
                // If the scene here is not a T, returnValue stays continueValue, which forces the
                // backward search below.
                if (eScene.bodyObject is T)
                {
                    EpisodeSceneBody targetEScene = (EpisodeSceneBody)eScene.bodyObject;
                    returnValue = (string)type.GetProperty(propertyName).GetGetMethod().Invoke(targetEScene, new object[] { });
                }
            }
            // String == compares values, so an equal string from any source counts as continue.
            if (returnValue == continueValue)
            {
                // 先頭のシーンになるまでループ
                for (int i = serchIndex - 1; i >= 0; i--)
                {
                    // Skips indices past the end of the list, which happens when startIndex
                    // exceeds the scene count.
                    if (m_episodePlayer.episode.episodeScenes.Count <= i)
                    {
                        continue;
                    }

                    EpisodeScene eScene = m_episodePlayer.episode.episodeScenes[i];

                    // 指定したクラスで継続値でなければ返す
                    if (eScene.bodyObject is T)
                    {
                        EpisodeSceneBody targetEScene = (EpisodeSceneBody)eScene.bodyObject;
                        string value = (string)type.GetProperty(propertyName).GetGetMethod().Invoke(targetEScene, new object[] { });
                        // The first concrete value found going backward wins, even if it equals
                        // defaultValue.
                        if (value != continueValue)
                        {
                            return value;
                        }
                    }
                }
                // 何も見つからなかった場合
                return defaultValue;
            }
            else
            {
                return returnValue;
            }
        }

        /// <summary>
        /// Same search as GetSceneProperty for int properties; the (int) unboxing cast needs the
        /// property to return exactly int.
        /// </summary>
        protected int GetScenePropertyForInt<T>(Type episodeBodyType, EpisodeSceneBody targetEpisodeSceneBody, string propertyName, int continueValue, int defaultValue, int startIndex = -1)
        {
            // 指定した型の情報を取得
            Type type = Type.GetType(episodeBodyType.FullName);
            // 戻り値を初期化
            int returnValue = continueValue;

            int serchIndex = m_episodePlayer.currentEpisodeIndex;
            if (startIndex != -1)
            {
                serchIndex = startIndex;
            }

            // 現在のシーンが指定したクラス
            if (serchIndex == m_episodePlayer.currentEpisodeIndex)
            {
                returnValue = (int)type.GetProperty(propertyName).GetGetMethod().Invoke(targetEpisodeSceneBody, new object[] { });
            }
            else if (m_episodePlayer.episode.episodeScenes.Count > serchIndex)
            {
                EpisodeScene eScene = m_episodePlayer.episode.episodeScenes[serchIndex];
                if (eScene.bodyObject is T)
                {
                    EpisodeSceneBody targetEScene = (EpisodeSceneBody)eScene.bodyObject;
                    returnValue = (int)type.GetProperty(propertyName).GetGetMethod().Invoke(targetEScene, new object[] { });
                }
            }
            if (returnValue == continueValue)
            {
                // 先頭のシーンになるまでループ
                for (int i = serchIndex - 1; i >= 0; i--)
                {
                    if (m_episodePlayer.episode.episodeScenes.Count <= i)
                    {
                        continue;
                    }

                    EpisodeScene eScene = m_episodePlayer.episode.episodeScenes[i];

                    // 指定したクラスで継続値でなければ返す
                    if (eScene.bodyObject is T)
                    {
                        EpisodeSceneBody targetEScene = (EpisodeSceneBody)eScene.bodyObject;
                        int value = (int)type.GetProperty(propertyName).GetGetMethod().Invoke(targetEScene, new object[] { });
                        if (value != continueValue)
                        {
                            return value;
                        }
                    }
                }
                // 何も見つからなかった場合
                return defaultValue;
            }
            else
            {
                return returnValue;
            }
        }

        protected void PlayBgm(EpisodeSceneBody targetEpisodeSceneBody)
        {
            // Id and volume are resolved separately, so each may come from a different earlier
            // scene.
            string bgmId = GetSceneBgmProperty(targetEpisodeSceneBody);
            float volume = GetSceneBgmVolumeProperty(targetEpisodeSceneBody);

            PlayBgm(bgmId, volume);
        }

        protected void PlayBgm(string bgmId, float volume)
        {
            if (bgmId == EpisodeSceneBody.BGM_ID_NONE)
            {
                StopBgm();
                return;
            }
            // 継続の場合は音量のみ変更
            if (bgmId == EpisodeSceneBody.BGM_ID_CONTINUE)
            {
                // The current track keeps playing; only its volume changes.
                App.SetBgmVolume(volume);
                return;
            }

            // The first character is dropped and the rest parsed, so an id of one leading
            // character followed by "12" plays track 12; a non-numeric remainder makes int.Parse
            // throw.
            int id = int.Parse(bgmId.Substring(1));

            App.PlayBgm(id, volume, false);
        }

        protected void StopBgm()
        {
            App.StopBgm();
        }

        protected void StopiTween(string name)
        {
            if (calledITweenObjects.ContainsKey(name))
            {
                GameObject keyedGObj = calledITweenObjects[name];
                // Unity's == treats destroyed objects as null, so a destroyed object's entry is
                // neither stopped nor removed and stays in the dictionary under its name.
                if (keyedGObj != null)
                {
                    iTween.Stop(keyedGObj);
                    calledITweenObjects.Remove(name);
                }
            }
        }

        protected void PauseiTween(string name)
        {
            if (calledITweenObjects.ContainsKey(name))
            {
                GameObject keyedGObj = calledITweenObjects[name];
                if (keyedGObj != null)
                {

                    // Unlike StopiTween, the entry is kept so ResumeiTween can find the same
                    // object.
                    iTween.Pause(keyedGObj);
                }
            }
        }

        protected void ResumeiTween(string name)
        {
            if (calledITweenObjects.ContainsKey(name))
            {
                GameObject keyedGObj = calledITweenObjects[name];
                if (keyedGObj != null)
                {

                    iTween.Resume(keyedGObj);
                }
            }
        }

        protected void AddCalledITweenObjects(string name, GameObject gObj)
        {
            // A repeated name is ignored and the first object kept; to register a new object under
            // a used name, StopiTween must remove the old entry first.
            if (!calledITweenObjects.ContainsKey(name))
            {
                calledITweenObjects.Add(name, gObj);
            }
        }

        protected void PlaySkipSound()
        {
            App.PlaySound("OK", 1, false);
        }

        /// <summary>
        /// 現在のエピソードが最後のエピソードシーンであるかを返す
        /// </summary>
        /// <returns>true:最後のシーン false:続くシーンがある</returns>
        protected bool IsLastScene()
        {
            // False when no player is set; otherwise true only at index Count-1, so with 4 scenes
            // index 3 is last.
            return (m_episodePlayer != null && m_episodePlayer.currentEpisodeIndex == m_episodePlayer.episode.episodeScenes.Count-1);
        }
    }
}
