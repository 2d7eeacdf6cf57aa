/*
 * Animated entry in the status top menu. Init records the resting position, disables the box
 * collider and makes the item transparent. Show slides the item up 40 units into place while
 * fading it in, and enables the collider only when the tween completes. Hide stops the tween and
 * resets the item at once. Init must run before Show or Hide.
 */
using System;

using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class TopItem : MonoBehaviour
	{
		/// <summary>
		/// 表示場所
		/// </summary>
		private Vector3 m_Origin;

		/// <summary>
		/// コライダー
		/// </summary>
		private Collider m_Collider;

		[SerializeField]
		private NotificationIcon m_notificationIcon ;

		public void Init()
		{
			m_Origin = this.transform.localPosition;
			m_Collider = this.GetComponent<BoxCollider>();
			m_Collider.enabled = false;
			Util.SetAlphaColor(this.gameObject, 0.0f);
			if(m_notificationIcon != null)
			{
				m_notificationIcon.gameObject.SetActive(false);
			}
		}

		public void Show()
		{
			iTween.Stop(this.gameObject);
			Vector3 tmpPos = m_Origin + Vector3.down * 40.0f;
			this.transform.localPosition = tmpPos;
			
			iTween.ValueTo(this.gameObject,
				iTween.Hash("from",0.0f,
				"to",1.0f,
				"time",0.25f,
				"easetype",iTween.EaseType.easeOutQuad,
				"onupdate",(Action<float>)((float nowValue)=>
			    {
					Util.SetAlphaColor(this.gameObject, nowValue);
					// Linear blend from the start point to the origin; at a value of 0.5 the item
					// sits 20 units below its origin.
					this.transform.localPosition = tmpPos * (1.0f - nowValue) + m_Origin * nowValue;
				}),
				"oncomplete",(Action)(()=>
			    {
					m_Collider.enabled = true;
				})
				)
			);
		}
		
		public void Hide(Action callback)
		{
			// Stopping the tween also keeps its completion callback from re-enabling the collider.
			// The callback passed in runs synchronously after the reset.
			iTween.Stop(this.gameObject);
			this.transform.localPosition = m_Origin;
			Util.SetAlphaColor(this.gameObject, 0.0f);
			m_Collider.enabled = false;

			if(callback != null)
			{
				callback();
			}
		}

		public void SetNotification(int count)
		{
			m_notificationIcon.SetCount(count);
		}

		public void HideNotification()
		{
			if(m_notificationIcon != null)
			{
				m_notificationIcon.Hide();
			}
		}
	}
}
