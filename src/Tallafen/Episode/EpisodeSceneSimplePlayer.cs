/*
 * Plays one simple scene. Play loads the background, BGM, one character sprite, the name, the
 * message and an optional voice. HandleEvent, called each frame, then moves the State machine from
 * ShowMessage through WaitingVoice or Wait to StartClearMessage and End. Every change goes through
 * SetState, which notifies the episode player, so outside code can watch states and force new
 * ones. Pause has no case in HandleEvent, so nothing moves until StartClearMessage is set. The
 * reveal counters and the voice length are shared between Play and HandleEvent, so Play must run
 * before the first HandleEvent of each scene.
 */
using System;
using UnityEngine;

namespace Tallafen.Episode
{
	/// <summary>
	/// シンプル（簡素）シーンの再生：背景・キャラ1人・名前・メッセージを出し、文字送りの後タップで次のシーンへ
	/// 状態が変わるたびにシーンコールバックを呼ぶので、呼び出し側はWait/WaitingVoiceでPauseにでき、
	/// StartClearMessageにすると再開する
	/// </summary>
	public class EpisodeSceneSimplePlayer : EpisodeScenePlayer
	{
		public enum State
		{
			None,
			ShowMessage,
			WaitingVoice,
			Wait,
			Pause,
			StartClearMessage,
			End,
		}

		/// <summary>
		/// messageSpeedが0のときの1秒あたりの文字数
		/// </summary>
		private const float DEFAULT_MESSAGE_SPEED = 30f;

		[SerializeField]
		private GameObject m_bgObject;
		[SerializeField]
		protected SpriteRenderer m_bgSprite;
		[SerializeField]
		private SpriteRenderer m_charaSprite;
		[SerializeField]
		protected TextMesh m_nameText;
		[SerializeField]
		protected TextMesh m_messageText;

		/// <summary>
		/// Starts at None; Play forces it back to None so that the move to ShowMessage always fires
		/// the callback.
		/// </summary>
		private State m_state = State.None;
		private StoryMessage m_message;
		private int m_messageLength;
		private float m_messageSpeed;
		/// <summary>
		/// Seconds spent in the current state. It is reset when the reveal completes, so in
		/// WaitingVoice it counts from the end of the reveal, not from the start of the voice.
		/// </summary>
		private float m_elapsed;
		/// <summary>
		/// Clip length in seconds. It is 0 when there is no voice or the clip failed to load, and 0
		/// sends a finished reveal straight to Wait.
		/// </summary>
		private float m_voiceTime;

		public State state
		{
			get { return m_state; }
		}

		/// <summary>
		/// 背景（黒幕）の表示
		/// </summary>
		public bool BgVisible
		{
			get { return m_bgObject.activeSelf; }
			set { m_bgObject.SetActive(value); }
		}

		public void SetState(State state)
		{
			// Returning early on an unchanged state means the callback fires only on a real
			// transition.
			if (m_state == state)
			{
				return;
			}
			m_state = state;
			if (m_episodePlayer != null)
			{
				m_episodePlayer.CallSceneCallback(this);
			}
		}

		/// <summary>
		/// エピソードカメラの描画順
		/// </summary>
		public void SetCameraDepth(int depth)
		{
			camera.GetComponent<Camera>().depth = depth;
		}

		public override void Play()
		{
			gameObject.SetActive(true);
			EpisodeSceneSimple body = GetCurrentEpisodeScene().bodyObject as EpisodeSceneSimple;

			// 背景
			ShowBackground(m_bgSprite, body);
			PlayBgm(body);

			// キャラ
			string charaId = GetSceneProperty<EpisodeSceneSimple>(body.GetType(), body, "charaId", EpisodeSceneStoryCharacter.CHARA_ID_CONTINUE, EpisodeSceneStoryCharacter.CHARA_ID_NONE);
			SetChara(body, charaId);

			// 名前とメッセージ
			string name = null;
			// The name stays null for NONE or when there is no name table, and the name text is
			// then blank.
			if (charaId != EpisodeSceneStoryCharacter.CHARA_ID_NONE && m_episodePlayer.charaNames != null)
			{
				m_episodePlayer.charaNames.TryGetValue(charaId, out name);
			}
			m_nameText.text = name ?? string.Empty;
			// The message is wrapped in a white color tag, and GetLength is read only after
			// BuildMessage.
			m_message = new StoryMessage("<color value=\"#ffffffff\">" + (body.message ?? string.Empty) + "</color>");
			m_message.username = m_episodePlayer.username;
			if (m_episodePlayer.charaNames != null)
			{
				m_message.charaNames = m_episodePlayer.charaNames;
			}
			m_message.BuildMessage();
			m_messageLength = m_message.GetLength();
			// A speed of zero or less falls back to 30 characters per second.
			m_messageSpeed = body.messageSpeed > 0 ? body.messageSpeed : DEFAULT_MESSAGE_SPEED;
			m_messageText.text = string.Empty;
			m_elapsed = 0f;

			// ボイス
			m_voiceTime = 0f;
			if (!string.IsNullOrEmpty(body.voiceId))
			{
				AudioClip clip = AstHelper.LoadFromEpisodeVoiceAsVoice(Ast.EpisodeVoice, EpisodePlayer.GetVoiceBundleId(body.voiceId), body.voiceId);
				if (clip != null)
				{
					// The volume string is parsed with InvariantCulture, so "0.8" reads the same
					// on any device locale. An empty string means full volume, and a malformed one
					// makes float.Parse throw.
					App.PlayAudioClip(clip, string.IsNullOrEmpty(body.voiceVolume) ? 1f : float.Parse(body.voiceVolume, System.Globalization.CultureInfo.InvariantCulture));
					m_voiceTime = clip.length;
				}
			}

			// SetState ignores an unchanged state. Without this reset, a player whose state
			// already equals ShowMessage would skip the callback.
			m_state = State.None;
			SetState(State.ShowMessage);
		}

		private void SetChara(EpisodeSceneSimple body, string charaId)
		{
			// CONTINUE, NONE and empty ids all hide the sprite in this player.
			if (charaId == EpisodeSceneStoryCharacter.CHARA_ID_NONE || charaId == EpisodeSceneStoryCharacter.CHARA_ID_CONTINUE || string.IsNullOrEmpty(charaId))
			{
				m_charaSprite.gameObject.SetActive(false);
				return;
			}
			// A missing or CONTINUE face falls back to the default face, and an image type of 0 or
			// less falls back to the normal type. The texture name is then charaId_face_imageType.
			string face = string.IsNullOrEmpty(body.charaFaceTypeId) || body.charaFaceTypeId == EpisodeSceneStoryCharacter.FACE_TYPE_CONTINUE ? EpisodeSceneStoryCharacter.FACE_TYPE_DEFAULT : body.charaFaceTypeId;
			int imageType = body.charaImageTypeId > 0 ? body.charaImageTypeId : EpisodeSceneStoryCharacter.IMAGE_TYPE_NORMAL;
			Texture2D tex = AstHelper.LoadFromEpisodeCharacterAsTexture2D(Ast.EpisodeCharacter, charaId, string.Format("{0}_{1}_{2}", charaId, face, imageType));
			m_charaSprite.gameObject.SetActive(tex != null);
			if (tex == null)
			{
				return;
			}
			// The pivot is at bottom centre with 1 pixel per unit. The character therefore stands
			// on its local y, and its size in units equals the texture size in pixels.
			m_charaSprite.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0f), 1f);

			// 左右と表示位置
			int side = GetScenePropertyForInt<EpisodeSceneSimple>(body.GetType(), body, "charaSideId", EpisodeSceneSimple.CHARA_SIDE_CONTINUE, EpisodeSceneSimple.CHARA_SIDE_RIGHT);
			int place = GetScenePropertyForInt<EpisodeSceneSimple>(body.GetType(), body, "place", EpisodeSceneSimple.PLACE_CONTINUE, EpisodeSceneSimple.PLACE_DEFAULT);
			// Place is a distance from the centre, mirrored by side: place 200 on the left gives x
			// = -200, and any other side gives +200. The y and z values keep their current values.
			float x = side == EpisodeSceneSimple.CHARA_SIDE_LEFT ? -place : place;
			m_charaSprite.transform.localPosition = new Vector3(x, m_charaSprite.transform.localPosition.y, m_charaSprite.transform.localPosition.z);
			// Reverse mirrors the sprite by turning it 180 degrees about Y.
			m_charaSprite.transform.localRotation = Quaternion.Euler(0f, body.reverse ? 180f : 0f, 0f);
		}

		public override void HandleEvent()
		{
			bool tapped = Input.GetMouseButtonUp(0);
			switch (m_state)
			{
			case State.ShowMessage:
				m_elapsed += Time.deltaTime;
				// At 30 characters per second and 0.5 s elapsed, 15 characters show, and a tap
				// jumps to the full length. The tap that completes the reveal does not also
				// advance, because the next state is handled only on a later frame and needs a new
				// tap.
				int index = tapped ? m_messageLength : Mathf.Min(m_messageLength, (int)(m_elapsed * m_messageSpeed));
				m_messageText.text = m_message.GetMessage(0, index);
				if (index >= m_messageLength)
				{
					m_elapsed = 0f;
					SetState(m_voiceTime > 0f ? State.WaitingVoice : State.Wait);
				}
				break;
			case State.WaitingVoice:
				// A tap during the voice skips ahead to clearing. Otherwise the clip is waited
				// out: a 3 s clip waits 3 s more after the reveal finishes.
				m_elapsed += Time.deltaTime;
				if (tapped)
				{
					SetState(State.StartClearMessage);
				}
				else if (m_elapsed >= m_voiceTime)
				{
					SetState(State.Wait);
				}
				break;
			case State.Wait:
				if (tapped)
				{
					SetState(State.StartClearMessage);
				}
				break;
			case State.StartClearMessage:
				m_messageText.text = string.Empty;
				m_nameText.text = string.Empty;
				// This is read before SetState(End) fires the callback and before NextScene moves
				// on.
				bool last = IsLastScene();
				SetState(State.End);
				if (last)
				{
					// The object is hidden only after the last scene; otherwise it stays active
					// for the next Play.
					gameObject.SetActive(false);
				}
				m_episodePlayer.NextScene();
				break;
			}
		}
	}
}
