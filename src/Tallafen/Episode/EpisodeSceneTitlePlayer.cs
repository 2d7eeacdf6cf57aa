/*
 * Shows the section title and the title over a background for two seconds, then clears them and
 * moves to the next scene; a tap ends this early. There is no state machine, so Play notifies the
 * scene callback once, and m_playing stops HandleEvent from advancing twice.
 */
using UnityEngine;

namespace Tallafen.Episode
{
	/// <summary>
	/// タイトルシーンの再生：章タイトルとタイトルを表示時間だけ（タップで早送り）出して次のシーンへ
	/// </summary>
	public class EpisodeSceneTitlePlayer : EpisodeScenePlayer
	{
		/// <summary>
		/// タイトルの表示時間（秒）
		/// </summary>
		private const float SHOW_TIME = 2.0f;

		[SerializeField]
		private SpriteRenderer m_bgSprite;
		[SerializeField]
		private TextMesh m_sectionTitleText;
		[SerializeField]
		private TextMesh m_titleText;

		private float m_elapsed;
		private bool m_playing;

		public override void Play()
		{
			gameObject.SetActive(true);
			EpisodeSceneTitle body = GetCurrentEpisodeScene().bodyObject as EpisodeSceneTitle;

			ShowBackground(m_bgSprite, body);
			PlayBgm(body);

			m_sectionTitleText.text = body.sectionTitle ?? string.Empty;
			m_titleText.text = body.title ?? string.Empty;
			m_elapsed = 0f;
			m_playing = true;
			m_episodePlayer.CallSceneCallback(this);
		}

		public override void HandleEvent()
		{
			// After advancing, frames do nothing until the next Play sets m_playing again.
			if (!m_playing)
			{
				return;
			}
			m_elapsed += Time.deltaTime;
			if (m_elapsed >= SHOW_TIME || Input.GetMouseButtonUp(0))
			{
				m_playing = false;
				m_sectionTitleText.text = string.Empty;
				m_titleText.text = string.Empty;
				if (IsLastScene())
				{
					gameObject.SetActive(false);
				}
				m_episodePlayer.NextScene();
			}
		}
	}
}
