/*
 * Plays an episode's scenes in order through per-type scene players, and in static helpers fetches
 * episode data, maps its JSON onto the data classes by reflection, and gathers and loads asset
 * bundles. Playback begins when a caller sets state to Start; each HandleEvent then either starts
 * the first scene or forwards to the current scene player, which calls NextScene when its scene is
 * done. Reaching past the last scene sets Finish. The data classes receive JSON keys only through
 * matching public properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Episode
{
	/// <summary>
	/// エピソードのシーンを先頭から順に、シーン種別ごとのプレイヤーで再生する
	/// EpisodeControllerが毎フレームHandleEventを呼び、最後のシーンを終えるとFinishになる
	/// </summary>
	public class EpisodePlayer
	{
		public enum State
		{
			None,
			Start,
			Playing,
			Finish,
		}

		private Episode m_episode;
		private int m_currentEpisodeIndex;
		private Dictionary<int, EpisodeScenePlayer> m_episodeScenePlayers = new Dictionary<int, EpisodeScenePlayer>();
		private Dictionary<int, Action<EpisodeScenePlayer>> m_episodeSceneCallbacks = new Dictionary<int, Action<EpisodeScenePlayer>>();
		private string m_username;
		private Dictionary<string, string> m_charaNames = new Dictionary<string, string>();
		private State m_state = State.None;
		private EpisodeScenePlayer m_currentPlayer;

		public EpisodePlayer(Episode episode)
		{
			m_episode = episode;
		}

		public Episode episode { get { return m_episode; } }
		public int currentEpisodeIndex { get { return m_currentEpisodeIndex; } }
		public Dictionary<int, EpisodeScenePlayer> episodeScenePlayers { get { return m_episodeScenePlayers; } }
		public Dictionary<int, Action<EpisodeScenePlayer>> episodeSceneCallbacks { get { return m_episodeSceneCallbacks; } set { m_episodeSceneCallbacks = value; } }
		public string username { get { return m_username; } set { m_username = value; } }
		public Dictionary<string, string> charaNames { get { return m_charaNames; } set { m_charaNames = value; } }
		public State state { get { return m_state; } set { m_state = value; } }

		/// <summary>
		/// 毎フレームの処理：Startで先頭シーンを再生し、再生中は現在のシーンプレイヤーを進める
		/// </summary>
		public void HandleEvent()
		{
			// None and Finish do nothing, so playback begins only after the state setter is given
			// Start.
			switch (m_state)
			{
			case State.Start:
				m_currentEpisodeIndex = 0;
				// Playing is set before the first scene starts, so an episode with no playable
				// scene reaches Finish within this same call.
				m_state = State.Playing;
				PlayCurrentScene();
				break;
			case State.Playing:
				if (m_currentPlayer != null)
				{
					m_currentPlayer.HandleEvent();
				}
				break;
			}
		}

		/// <summary>
		/// シーンプレイヤーが現在のシーンを終えたときに呼ぶ。次のシーンへ、無ければ終了
		/// </summary>
		public void NextScene()
		{
			m_currentEpisodeIndex++;
			PlayCurrentScene();
		}

		/// <summary>
		/// 現在のシーン種別に登録されたコールバックを呼ぶ（シーン開始時と状態変化時）
		/// </summary>
		public void CallSceneCallback(EpisodeScenePlayer player)
		{
			EpisodeScene scene = player.GetCurrentEpisodeScene();
			Action<EpisodeScenePlayer> callback;
			// Nothing runs when the player has no current scene, the map is null, or its type has
			// no callback or only a null one.
			if (scene != null && m_episodeSceneCallbacks != null && m_episodeSceneCallbacks.TryGetValue(scene.typeId, out callback) && callback != null)
			{
				callback(player);
			}
		}

		/// <summary>
		/// Example: with scene types [1, 5, 1] and a player only for type 1, index 0 plays, then
		/// NextScene skips index 1 and plays index 2.
		/// </summary>
		private void PlayCurrentScene()
		{
			// 種別のプレイヤーが無いシーンは飛ばす
			while (m_episode != null && m_episode.episodeScenes != null && m_currentEpisodeIndex < m_episode.episodeScenes.Count)
			{
				EpisodeScene scene = m_episode.episodeScenes[m_currentEpisodeIndex];
				EpisodeScenePlayer player;
				if (scene.bodyObject != null && m_episodeScenePlayers.TryGetValue(scene.typeId, out player) && player != null)
				{
					// The old camera is turned off only when the player changes; consecutive
					// scenes of one type keep the same camera on.
					if (m_currentPlayer != null && m_currentPlayer != player)
					{
						m_currentPlayer.DeactiveCamera();
					}
					m_currentPlayer = player;
					// The player is linked before Play, so from then on it can call NextScene or
					// CallSceneCallback.
					player.SetEpisodePlayer(this);
					player.ActiveCamera();
					player.Play();
					return;
				}
				m_currentEpisodeIndex++;
			}

			// 全シーン終了
			if (m_currentPlayer != null)
			{
				m_currentPlayer.DeactiveCamera();
			}
			m_currentPlayer = null;
			m_state = State.Finish;
		}

		#region 取得
		/// <summary>
		/// episode/show でエピソードを取得する
		/// 応答: { episode:{id,sectionId,episodeNo,storyId,name,episodeScenes:[{id,sectionId,episodeNo,number,typeId,name,bodyObject:{…}}]},
		///         username, charaNames:{charaId:name}, endingId, trailerId, storyGachaId, numberOfStoryGashaCharacters,
		///         endingMetaList:[…], endingCharaMetaList:[…] }（各フィールド名はクライアントのプロパティ名）
		/// </summary>
		public static void GetEpisode(int sectionId, int episodeNo, Action<EpisodeInfo> callback)
		{
			Hashtable postData = new Hashtable();
			postData.Add("sectionId", sectionId);
			postData.Add("episodeNo", episodeNo);

			HTTP.AjaxRequest("episode/show", postData, new WWWJsonResponse((json) => {
				// A failure is an error or errorMessage field, or a response without episode; the
				// popup then shows the error text, else a message field, else the request path,
				// and callback is not invoked.
				JSONObject error = json.GetField("error") ?? json.GetField("errorMessage");
				if (error != null || json.GetField("episode") == null)
				{
					string message = error != null ? error.str : (json.GetField("message") != null ? json.GetField("message").str : "episode/show");
					PopupDialog.I.OpenOk(message, (bType) => { });
					return;
				}
				if (callback != null)
				{
					callback(ParseEpisodeInfo(json));
				}
			}));
		}

		/// <summary>
		/// episode/show の応答からEpisodeInfoを作る。無いIDはNONE値のまま
		/// </summary>
		public static EpisodeInfo ParseEpisodeInfo(JSONObject json)
		{
			EpisodeInfo info = new EpisodeInfo();
			// Defaults are set before Fill so that IDs and collections the response omits keep
			// these values rather than property defaults.
			info.endingId = EpisodeInfo.ENDING_NONE_ID;
			info.trailerId = EpisodeInfo.TRAILER_NONE_ID;
			info.storyGachaId = EpisodeInfo.STORY_GACHA_NONE_ID;
			info.charanames = new Dictionary<string, string>();
			info.endingMetaList = new List<EndingMeta>();
			info.endingCharaMetaList = new List<EndingCharaMeta>();
			Fill(info, json);
			// charaNames は小文字のcharanamesでも受ける
			JSONObject names = json.GetField("charaNames");
			// Fill already sets charanames from this key through case-insensitive matching; this
			// sets it again only when the value is a JSON object.
			if (names != null && names.type == JSONObject.Type.OBJECT)
			{
				info.charanames = ToStringDictionary(names);
			}
			// Guarantees a non-null episode and scene list, so callers can iterate without checks.
			if (info.episode == null)
			{
				info.episode = new Episode();
			}
			if (info.episode.episodeScenes == null)
			{
				info.episode.episodeScenes = new List<EpisodeScene>();
			}
			// シーンに無いセクション・エピソード番号・シーン番号はエピソードと並び順から補う
			for (int i = 0; i < info.episode.episodeScenes.Count; i++)
			{
				EpisodeScene scene = info.episode.episodeScenes[i];
				if (scene.sectionId == 0) scene.sectionId = info.episode.sectionId;
				if (scene.episodeNo == 0) scene.episodeNo = info.episode.episodeNo;
				// Zero counts as missing; for example the third scene with number 0 gets 3, and a
				// zero section ID takes the episode's.
				if (scene.number == 0) scene.number = i + 1;
			}
			return info;
		}

		/// <summary>
		/// JSONのフィールドを同名のプロパティへ入れる（数値・文字列・真偽値・リスト・辞書・入れ子のクラス）
		/// </summary>
		private static void Fill(object target, JSONObject json)
		{
			if (json == null || json.type != JSONObject.Type.OBJECT || json.keys == null)
			{
				return;
			}
			Type type = target.GetType();
			for (int i = 0; i < json.keys.Count; i++)
			{
				// Keys match public instance properties case-insensitively; keys with no writable
				// property are ignored, and plain fields are never set.
				PropertyInfo prop = type.GetProperty(json.keys[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (prop == null || !prop.CanWrite)
				{
					continue;
				}
				JSONObject value = json[i];
				if (target is EpisodeScene && prop.Name == "bodyObject")
				{
					// 本体の型はシーン種別で決まるので、typeIdを先に読む
					JSONObject typeId = json.GetField("typeId");
					// typeId is read from the same JSON object because bodyObject may be listed
					// before typeId; only when that key is absent is the already-set property
					// used.
					EpisodeSceneBody body = CreateBody(typeId != null ? (int)Convert(typeof(int), typeId) : ((EpisodeScene)target).typeId, value);
					if (body != null)
					{
						Fill(body, value);
					}
					// A non-object bodyObject still sets the property, to null.
					prop.SetValue(target, body, null);
					continue;
				}
				prop.SetValue(target, Convert(prop.PropertyType, value), null);
			}
		}

		private static EpisodeSceneBody CreateBody(int typeId, JSONObject value)
		{
			if (value == null || value.type != JSONObject.Type.OBJECT)
			{
				return null;
			}
			EpisodeSceneBody body;
			// Title, story and simple types get their own body class; any other typeId gets the
			// base body.
			if (typeId == EpisodeScene.SCENE_TYPE_TITLE) body = new EpisodeSceneTitle();
			else if (typeId == EpisodeScene.SCENE_TYPE_STORY) body = new EpisodeSceneStory();
			else if (typeId == EpisodeScene.SCENE_TYPE_SIMPLE) body = new EpisodeSceneSimple();
			else body = new EpisodeSceneBody();
			// 応答に無い値は「継続」
			body.bgmId = EpisodeSceneBody.BGM_ID_CONTINUE;
			body.bgId = EpisodeSceneBody.BG_ID_CONTINUE;
			body.bgmVolume = EpisodeSceneBody.VOLUME_CONTINUE;
			if (body is EpisodeSceneSimple)
			{
				((EpisodeSceneSimple)body).charaId = EpisodeSceneStoryCharacter.CHARA_ID_CONTINUE;
				((EpisodeSceneSimple)body).place = EpisodeSceneSimple.PLACE_CONTINUE;
			}
			return body;
		}

		private static object Convert(Type type, JSONObject value)
		{
			// A missing value or JSON null gives 0, false or another default for value types, and
			// null for reference types.
			if (value == null || value.type == JSONObject.Type.NULL)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type == typeof(string))
			{
				if (value.type == JSONObject.Type.STRING) return value.str;
				// Numbers are written with the invariant culture, booleans as "1" or "0", and
				// objects or arrays as their JSON text.
				if (value.type == JSONObject.Type.NUMBER) return value.n.ToString(System.Globalization.CultureInfo.InvariantCulture);
				if (value.type == JSONObject.Type.BOOL) return value.b ? "1" : "0";
				return value.ToString();
			}
			if (type == typeof(int))
			{
				// Unparsable strings give 0, so "12" gives 12 and "abc" gives 0; booleans give 1
				// or 0.
				if (value.type == JSONObject.Type.STRING) { int r; int.TryParse(value.str, out r); return r; }
				return value.type == JSONObject.Type.BOOL ? (value.b ? 1 : 0) : value.i;
			}
			if (type == typeof(float))
			{
				// Parsed with the invariant culture, so "1.5" reads as 1.5 whatever the device
				// locale; a failed parse gives 0.
				if (value.type == JSONObject.Type.STRING) { float r; float.TryParse(value.str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out r); return r; }
				return value.n;
			}
			if (type == typeof(bool))
			{
				if (value.type == JSONObject.Type.BOOL) return value.b;
				if (value.type == JSONObject.Type.NUMBER) return value.i != 0;
				// Strings are true only for exactly "1" or "true", so "True" gives false.
				return value.str == "1" || value.str == "true";
			}
			if (type == typeof(Dictionary<string, string>))
			{
				return ToStringDictionary(value);
			}
			// Each element is converted with the list's item type, recursively; when value.list is
			// null the list stays empty.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type itemType = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				if (value.list != null)
				{
					foreach (JSONObject item in value.list)
					{
						list.Add(Convert(itemType, item));
					}
				}
				return list;
			}
			if (type.IsClass)
			{
				object obj = Activator.CreateInstance(type);
				Fill(obj, value);
				return obj;
			}
			// Other value types, such as enums, get their default value and the JSON value is
			// ignored.
			return Activator.CreateInstance(type);
		}

		private static Dictionary<string, string> ToStringDictionary(JSONObject value)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();
			if (value.keys != null)
			{
				for (int i = 0; i < value.keys.Count; i++)
				{
					// Each value becomes a string through Convert, so 3 gives "3"; a repeated key
					// keeps its last value.
					dic[value.keys[i]] = (string)Convert(typeof(string), value[i]);
				}
			}
			return dic;
		}
		#endregion

		#region アセットバンドル
		/// <summary>
		/// エピソードで使うBGM・背景・キャラ・ボイス・SEのIDを集める
		/// ボイスのバンドルIDはボイスIDの最初の'_'より前（"v12_003" → "v12"）
		/// </summary>
		public static EpisodeBundleInfo CreateEpisodeBundleInfo(Episode episode)
		{
			EpisodeBundleInfo info = new EpisodeBundleInfo();
			if (episode == null || episode.episodeScenes == null)
			{
				return info;
			}
			foreach (EpisodeScene scene in episode.episodeScenes)
			{
				EpisodeSceneBody body = scene.bodyObject;
				if (body == null)
				{
					continue;
				}
				// These are passed for every body, even when they hold the continue values
				// CreateBody sets.
				info.addBgmId(body.bgmId);
				info.addBgId(body.bgId);
				string voiceId = null;
				if (body is EpisodeSceneSimple)
				{
					EpisodeSceneSimple simple = (EpisodeSceneSimple)body;
					if (IsAssetId(simple.charaId))
					{
						info.addCharaId(simple.charaId);
					}
					voiceId = simple.voiceId;
				}
				else if (body is EpisodeSceneStory)
				{
					EpisodeSceneStory story = (EpisodeSceneStory)body;
					info.addSeId(story.seId);
					if (story.characters != null)
					{
						foreach (EpisodeSceneStoryCharacter chara in story.characters)
						{
							if (IsAssetId(chara.charaId))
							{
								info.addCharaId(chara.charaId);
							}
						}
					}
					voiceId = story.voiceId;
				}
				// Whitespace-only voice IDs are skipped; others add both the voice ID and its
				// bundle ID.
				if (!string.IsNullOrEmpty(voiceId) && voiceId.Trim().Length > 0)
				{
					info.addVoiceId(voiceId);
					info.addVoiceBundleId(GetVoiceBundleId(voiceId));
				}
			}
			return info;
		}

		/// <summary>
		/// ボイスIDからバンドルIDを得る
		/// </summary>
		public static string GetVoiceBundleId(string voiceId)
		{
			// index > 0 keeps the whole ID when there is no '_' or when '_' is the first
			// character, so "abc" and "_abc" are returned unchanged.
			int index = voiceId.IndexOf('_');
			return index > 0 ? voiceId.Substring(0, index) : voiceId;
		}

		private static bool IsAssetId(string id)
		{
			// IDs shorter than two characters after trimming are rejected, so " 7 " is not added.
			return !string.IsNullOrEmpty(id) && id.Trim().Length > 1;
		}

		/// <summary>
		/// アセットバンドルを読み込む。通信が要るときだけ読み込み画面を出す
		/// </summary>
		public static void DownloadBundles(List<BundleInfo> bundleInfos, Action<bool, string> onComplete)
		{
			AssetBundleLoadingScreen.Acquire();
			if (Singleton<AssetBundleLoader>.I.NeedLoadingFromWWW(bundleInfos))
			{
				AssetBundleLoadingScreen.GetInstance().ShowByBundleInfos(bundleInfos, onComplete);
			}
			else
			{
				AssetBundleLoadingScreen.GetInstance().NotShowByBundleInfos(bundleInfos, onComplete);
			}
		}
		#endregion
	}
}
