/*
 * Shows the experience meter and its count in the header, plus a popup with the current and
 * maximum values. SetValue stores the maximum and runs MeterAnim, which tweens both the bar width
 * and the shown number from the old value to the new one over one second.
 */
using Tallafen.Common;
using UnityEngine;
using System.Collections;

namespace Tallafen.Common
{
	public class UiHeaderExp : MonoBehaviour {
		
		/// <summary>メーター</summary>
		[SerializeField]
		private exSpriteBorder m_Meter;
		
		/// <summary>カウント</summary>
		[SerializeField]
		private exSpriteFont m_Count;
		
		/// <summary>
		/// The bar is never narrower than 20 units and reaches 160 at or above the maximum, so the
		/// proportional part spans 140.
		/// </summary>
		private readonly float  METER_MIN_WIDTH =  20f;

		private readonly float METER_MAX_VALUE = 160f;

		[SerializeField]
		private GameObject m_Popup;

		[SerializeField]
		private exSpriteFont m_PopupCount;
		
		[SerializeField]
		private exSpriteFont m_PopupMaxCount;

		/// <summary>最大値</summary>
		private int m_MaxValue;
		
		/// <summary>現在の値</summary>
		private int m_CurrentValue;

		private bool m_isPop;
		
		/// <summary>
		/// 初期化
		/// </summary>
		public void Init()
		{
			this.m_MaxValue = 100;
			this.m_CurrentValue = 0;
			this.MeterAnim(0);
		}
		
		/// <summary>
		/// 値を設定
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetValue(int value, int maxValue)
		{
			this.m_MaxValue = maxValue;
			this.MeterAnim(value);
		}
		
		/// <summary>
		/// メーターのアニメ
		/// </summary>
		/// <param name="value">Value.</param>
		private void MeterAnim(int value)
		{
			//アニメ前の割合
			float beforeValue = this.m_CurrentValue > this.m_MaxValue ? this.m_MaxValue : this.m_CurrentValue;
			// Values are clamped to the maximum before the width is computed. Example: max 100 and
			// value 50 give 50/100 * 140 + 20 = 90.
			float beforeWidth =  ((beforeValue / this.m_MaxValue) * (METER_MAX_VALUE - METER_MIN_WIDTH)) + METER_MIN_WIDTH;
			
			//アニメ後の割合
			float afterValue = value > this.m_MaxValue ? this.m_MaxValue : value;
			float afterWidth =  ((afterValue / this.m_MaxValue) * (METER_MAX_VALUE - METER_MIN_WIDTH)) + METER_MIN_WIDTH;
			
			// The count itself is not clamped, so the number shown can exceed the maximum.
			int beforeCountValue = this.m_CurrentValue;
			int afterCountValue = value;

			this.m_CurrentValue = value;
			
			iTween.Stop(this.gameObject);
			
			iTween.ValueTo(this.gameObject,
			               iTween.Hash(
				"from", 0f,
				"to", 1f,
				"time", 1f,
				"easetype", iTween.EaseType.linear,
				"onupdate", (System.Action<float>)delegate(float n) {
					
					int progressValue = Mathf.FloorToInt(beforeCountValue * (1f - n ) + afterCountValue * n);
					// A displayed zero hides the meter entirely by clearing its colour.
					if (progressValue == 0) {
						m_Meter.color = Color.clear;	
					} else {
						m_Meter.color = Color.white;
					}

					this.m_Count.text = progressValue.ToString();
					// Counts above the maximum are drawn in blue.
					if (progressValue > m_MaxValue) {
						m_Count.topColor = Color.blue;
						m_Count.botColor = Color.blue;
					} else {
						m_Count.topColor = Color.white;
						m_Count.botColor = Color.white;
					}
					this.m_Meter.width = (beforeWidth * ( 1f - n )) + (afterWidth * n);
				}
				)
				);

		}

		public void ShowPopMaxEXP()
		{
			// m_isPop blocks re-entry while the popup is scaling in or already shown.
			if (!this.m_Popup.activeSelf && !m_isPop) {
				m_isPop = true;

				App.PlaySound("HEADER_STATUS_POPUP", 1f, false);

				this.m_Popup.SetActive(true);
				this.m_Popup.transform.localScale = new Vector3 (0.01f, 0.01f, 0.01f);
				this.m_PopupCount.text = this.m_CurrentValue.ToString();
				this.m_PopupMaxCount.text = this.m_MaxValue.ToString();

				// The popup grows from near zero to full size in 0.5 seconds; iTween then calls
				// WaitTimeHide on this object, which hides the popup after another second.
				iTween.ScaleTo(this.m_Popup.gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "time", 0.5f, "oncomplete", "WaitTimeHide", "oncompletetarget", this.gameObject));
			}
		}

		IEnumerator WaitTimeHide()
		{
			yield return new WaitForSeconds(1.0f);
			this.HidePopMaxEXP ();
		}

		public void HidePopMaxEXP()
		{
			if (this.m_Popup.activeSelf && m_isPop) {
				m_isPop = false;
				
				// Any running grow tween is stopped so the shrink takes over, and SetActiveFalse
				// deactivates the popup once it reaches zero scale.
				iTween.Stop(this.m_Popup.gameObject);
				iTween.ScaleTo(this.m_Popup.gameObject, iTween.Hash("x", 0f, "y", 0f, "time", 0.2f, "oncomplete", "SetActiveFalse", "oncompletetarget", this.gameObject));
			}
		}

		private void SetActiveFalse()
		{
			this.m_Popup.SetActive(false);
		}
		
	}
}
