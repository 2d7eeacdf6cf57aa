/*
 * Shows the cookie count in the header and animates changes. SetValue stores the new value at once
 * and tweens the displayed number from the old value over one second.
 */
using Tallafen.Common;


using UnityEngine;

namespace Tallafen.Common
{
	public class UiHeaderCookie : MonoBehaviour {
		/// <summary>白玉数</summary>
		[SerializeField]
		private exSpriteFont m_Count;
		
		/// <summary>現在の値</summary>
		private int m_CurrentValue;
		
		/// <summary>
		/// 初期化
		/// </summary>
		public void Init()
		{
			this.m_CurrentValue = 0;
			this.SetText(this.m_CurrentValue);
		}
		
		/// <summary>
		/// 値を設定
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetValue(int value)
		{
			int befValue = this.m_CurrentValue;//値が更新される前の白玉数を保持する
			this.m_CurrentValue = value;//白玉をDBから持ってきた最新の値に更新する
			// Because the previous tween is stopped, a quick second update starts from the last
			// stored value rather than from the number currently on screen.
			iTween.Stop(this.gameObject);
			
			iTween.ValueTo(this.gameObject,
			               iTween.Hash(
				"from", befValue,
				"to", value,
				"time", 1f,
				"easetype", iTween.EaseType.linear,
				"onupdate", (System.Action<float>)delegate(float n) {
					// The displayed number is floored on each update; going from 100 to 200,
					// halfway through shows 150.
					this.SetText(Mathf.FloorToInt(n));
				}
				)
				);
		}
		
		/// <summary>
		/// テキスト設定
		/// <param name="value">Value.</param>
		/// </summary>
		public void SetText(int value)
		{
			if (value < 1000) {
				m_Count.scale = Vector2.one * 0.75f;
			} else {
				m_Count.scale = Vector2.one * 0.75f;
			}
			m_Count.text = value.ToString();
		}
		
	}
}
