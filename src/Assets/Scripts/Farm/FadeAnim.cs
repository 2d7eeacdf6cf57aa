/*
 * Fades a bordered sprite's alpha between 0 and 0.5 over 0.6 seconds with iTween, then runs an
 * optional callback.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	// フェードアニメーション
	public class FadeAnim : MonoBehaviour
	{

		// フェードスプライト
		[SerializeField]
		private exSpriteBorder	m_Fade;

		//! フェードインカラー
		private readonly Color	FADE_IN_COLOR = new Color(1f, 1f, 1f, 0.5f);
		//! フェードアウトカラー
		private readonly Color	FADE_OUT_COLOR = new Color(1f, 1f, 1f, 0f);

		// フェードイン
		public void FadeIn(System.Action callback) {
			Fade(FADE_OUT_COLOR, FADE_IN_COLOR, callback);
		}

		// フェードアウト
		public void FadeOut(System.Action callback) {
			Fade(FADE_IN_COLOR, FADE_OUT_COLOR, callback);
		}
		
		// フェード
		private void Fade(Color from, Color to, System.Action callback) {
			// Stopping any running tween on the fade object first keeps an earlier fade from
			// competing with this one over the color.
			iTween.Stop(m_Fade.gameObject);
			iTween.ValueTo(
				m_Fade.gameObject,
				iTween.Hash(
					"from",from,
					"to",to,
					"time", 0.6f,
					"easetype", iTween.EaseType.linear,
					"onupdate", (System.Action<Color>)( nowColor => {
						m_Fade.color = nowColor;
					} ),
					"oncomplete", (System.Action)(() => {
						// A null callback is allowed, and the fade then just ends.
						if (callback != null) {
							callback();
						}
					} )
				)
			);

		}
	}

}
