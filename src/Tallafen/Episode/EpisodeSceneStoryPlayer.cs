/*
 * Plays story scenes. Play shows the background, BGM, a sound effect, characters per place and the
 * speaker's message. HandleEvent then moves through ShowMessage, Wait, StartClearMessage and End
 * using the inherited SetState and callback. Character sprites are kept per place id across
 * scenes, so a place not named in a scene keeps what it showed before. The wait type decides
 * whether advancing needs a tap and whether the talk text is cleared before the next scene.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Episode
{
	/// <summary>
	/// ストーリーシーンの再生：背景・SE・位置ごとのキャラ・吹き出しのメッセージを出す
	/// 待ちタイプCLEAR/NOCLEARはタップで、NONEは文字送りと演出時間の後に次のシーンへ進む
	/// 状態はシンプルシーンと同じ：Waitでシーンコールバックを呼ぶので、呼び出し側はPauseにでき、StartClearMessageで再開する
	/// </summary>
	public class EpisodeSceneStoryPlayer : EpisodeSceneSimplePlayer
	{
		private const float DEFAULT_MESSAGE_SPEED = 30f;

		/// <summary>
		/// 表示位置ID → キャラ表示
		/// </summary>
		private Dictionary<int, SpriteRenderer> m_charas = new Dictionary<int, SpriteRenderer>();
		private EpisodeSceneStoryBalloon m_balloon = new EpisodeSceneStoryBalloon();
		private EpisodeSceneStory m_body;
		private StoryMessage m_message;
		private int m_messageLength;
		private float m_messageSpeed;
		private float m_elapsed;
		/// <summary>
		/// Seconds, the longest of the scene's four effect times; it is used only for
		/// WAIT_TYPE_NONE.
		/// </summary>
		private float m_waitTime;

		public override void Play()
		{
			gameObject.SetActive(true);
			m_body = GetCurrentEpisodeScene().bodyObject as EpisodeSceneStory;

			ShowBackground(m_bgSprite, m_body);
			PlayBgm(m_body);
			if (!string.IsNullOrEmpty(m_body.seId))
			{
				App.PlaySound(m_body.seId, string.IsNullOrEmpty(m_body.seVolume) ? 1f : float.Parse(m_body.seVolume, System.Globalization.CultureInfo.InvariantCulture), false);
			}

			string speaker = null;
			if (m_body.characters != null)
			{
				foreach (EpisodeSceneStoryCharacter chara in m_body.characters)
				{
					SetChara(chara);
					// Each speaking character overwrites speaker, so with several speakers the
					// last one in the list names the message. An explicit name beats the table
					// lookup.
					if (chara.speak)
					{
						speaker = !string.IsNullOrEmpty(chara.name) ? chara.name : GetCharaName(chara.charaId);
					}
				}
			}

			// メッセージ（空なら前のメッセージを残す）
			m_messageLength = 0;
			// A length of zero makes ShowMessage skip the reveal and leave the old text and name
			// on screen. A new message clears the previous talk and balloon first.
			if (!string.IsNullOrEmpty(m_body.message))
			{
				ClearTalks();
				m_nameText.text = speaker ?? string.Empty;
				m_message = new StoryMessage("<color value=\"#ffffffff\">" + m_body.message + "</color>");
				m_message.username = m_episodePlayer.username;
				if (m_episodePlayer.charaNames != null)
				{
					m_message.charaNames = m_episodePlayer.charaNames;
				}
				m_message.BuildMessage();
				m_messageLength = m_message.GetLength();
			}
			if (!string.IsNullOrEmpty(m_body.voiceId))
			{
				AudioClip clip = AstHelper.LoadFromEpisodeVoiceAsVoice(Ast.EpisodeVoice, EpisodePlayer.GetVoiceBundleId(m_body.voiceId), m_body.voiceId);
				if (clip != null)
				{
					App.PlayAudioClip(clip, string.IsNullOrEmpty(m_body.voiceVolume) ? 1f : float.Parse(m_body.voiceVolume, System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			m_messageSpeed = m_body.messageSpeed > 0 ? m_body.messageSpeed : DEFAULT_MESSAGE_SPEED;
			// 演出時間（ミリ秒）の最大を待ってから進む
			m_waitTime = Mathf.Max(Mathf.Max(m_body.startEffectTime, m_body.endEffectTime), Mathf.Max(m_body.effectTime1, m_body.effectTime2)) / 1000f;
			m_elapsed = 0f;
			SetState(State.ShowMessage);
		}

		private string GetCharaName(string charaId)
		{
			string name = null;
			if (charaId != null && m_episodePlayer.charaNames != null)
			{
				m_episodePlayer.charaNames.TryGetValue(charaId, out name);
			}
			return name;
		}

		private void SetChara(EpisodeSceneStoryCharacter chara)
		{
			// A null or CONTINUE id leaves the place untouched, keeping the previous scene's
			// sprite.
			if (chara.charaId == null || chara.charaId == EpisodeSceneStoryCharacter.CHARA_ID_CONTINUE)
			{
				return;
			}
			SpriteRenderer sprite;
			// Holders are created on the first use of a place id, parented to this object at its
			// origin, and reused for every later scene.
			if (!m_charas.TryGetValue(chara.placeId, out sprite))
			{
				GameObject go = new GameObject("Chara" + chara.placeId);
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				sprite = go.AddComponent<SpriteRenderer>();
				m_charas.Add(chara.placeId, sprite);
			}
			// NONE or any exit effect hides the place's sprite but keeps the holder for reuse.
			if (chara.charaId == EpisodeSceneStoryCharacter.CHARA_ID_NONE || chara.exitEffectId != EpisodeSceneStoryCharacter.CHARA_EXIT_EFFECT_NONE)
			{
				sprite.gameObject.SetActive(false);
				return;
			}
			string face = string.IsNullOrEmpty(chara.faceTypeId) || chara.faceTypeId == EpisodeSceneStoryCharacter.FACE_TYPE_CONTINUE ? EpisodeSceneStoryCharacter.FACE_TYPE_DEFAULT : chara.faceTypeId;
			int imageType = chara.imageTypeId > 0 ? chara.imageTypeId : EpisodeSceneStoryCharacter.IMAGE_TYPE_NORMAL;
			Texture2D tex = AstHelper.LoadFromEpisodeCharacterAsTexture2D(Ast.EpisodeCharacter, chara.charaId, string.Format("{0}_{1}_{2}", chara.charaId, face, imageType));
			sprite.gameObject.SetActive(tex != null);
			if (tex != null)
			{
				sprite.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0f), 1f);
				sprite.transform.localRotation = Quaternion.Euler(0f, chara.reverse ? 180f : 0f, 0f);
			}
		}

		/// <summary>
		/// 表示中の台詞を消す
		/// </summary>
		public void ClearTalks()
		{
			m_messageText.text = string.Empty;
			m_nameText.text = string.Empty;
			// Destroy is deferred to the end of the frame, and the list is cleared right after to
			// drop the references.
			foreach (GameObject talk in m_balloon.talkTexts)
			{
				Destroy(talk);
			}
			m_balloon.talkTexts.Clear();
			m_balloon.lastDesc = string.Empty;
			m_balloon.fixedDesc = string.Empty;
		}

		public override void HandleEvent()
		{
			bool tapped = Input.GetMouseButtonUp(0);
			switch (state)
			{
			case State.ShowMessage:
				m_elapsed += Time.deltaTime;
				// m_elapsed counts from Play across both the reveal and the effects. For
				// WAIT_TYPE_NONE the move to Wait happens at whichever ends later: 20 characters
				// at 30 per second finish at about 0.67 s, but a 1.2 s wait holds until 1.2 s.
				if (m_messageLength > 0)
				{
					int index = tapped ? m_messageLength : Mathf.Min(m_messageLength, (int)(m_elapsed * m_messageSpeed));
					m_balloon.currentIndex = index;
					m_balloon.lastDesc = m_message.GetMessage(0, index);
					m_messageText.text = m_balloon.lastDesc;
					if (index < m_messageLength)
					{
						break;
					}
					tapped = false;
				}
				if (m_body.waitTypeId == EpisodeSceneStory.WAIT_TYPE_NONE && m_elapsed < m_waitTime)
				{
					break;
				}
				m_elapsed = 0f;
				SetState(State.Wait);
				break;
			case State.Wait:
				// WAIT_TYPE_NONE passes through Wait on the next frame without a tap; the other
				// types wait for one.
				if (m_body.waitTypeId == EpisodeSceneStory.WAIT_TYPE_NONE || tapped)
				{
					SetState(State.StartClearMessage);
				}
				break;
			case State.StartClearMessage:
				// Only CLEAR wipes the talk; the other types leave it on screen into the next
				// scene. The last scene always clears and hides.
				if (m_body.waitTypeId == EpisodeSceneStory.WAIT_TYPE_CLEAR)
				{
					ClearTalks();
				}
				SetState(State.End);
				if (IsLastScene())
				{
					ClearTalks();
					gameObject.SetActive(false);
				}
				m_episodePlayer.NextScene();
				break;
			}
		}
	}
}
