/*
 * One volume slider with five snap points for 0, 25, 50, 75 and 100, keyed by soundId. Show wires
 * the icon's touch events, keeps the parent panel and maps its stored volume to a point. Dragging
 * keeps the icon between the ends. Release snaps to the nearest point, posts the value and
 * replaces the cached setting JSON in the callback. It also writes the volume to local prefs right
 * away, without waiting for the reply.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Tallafen.Common
{
	public class SettingSoundItem : MonoBehaviour
	{
		private const float MaxBarWidth = 500.0f;
		SettingSound m_settingSound;
		[SerializeField]string soundId;
		[SerializeField]ActionEventHandler m_Icon;
		[SerializeField]List<Transform>	m_Points;
		[SerializeField]exSpriteBorder m_Bar;
		[SerializeField]exSpriteBorder m_BarBg;

		public Camera CurrentCamera;
		
		public System.Action OnTouchStartCallback;
		public System.Action OnTouchMoveCallback;
		public System.Action OnTouchEndCallback;

		private int m_Point;

		private float m_IconPosX;
		private float m_MinPosX;
		private float m_MaxPosX;

		/// <summary>
		/// CurrentCamera has to be set before this call, since the bars take it here. SettingSound
		/// does this before calling Show.
		/// </summary>
		public void Show(SettingSound SettingSound)
		{
			m_Icon.OnTouchStartEvent = OnTouchStart;
			m_Icon.OnTouchMoveEvent = OnTouchMove;
			m_Icon.OnTouchEndEvent = OnTouchEnd;

			m_settingSound = SettingSound;
			m_Bar.renderCamera = CurrentCamera;
			m_BarBg.renderCamera = CurrentCamera;
			
			m_MinPosX = m_Points[0].position.x;
			m_MaxPosX = m_Points[m_Points.Count - 1].position.x;

			// A null parent, a missing key or any unlisted value all put the icon on point 4, the
			// full-volume end.
			if (m_settingSound != null && m_settingSound.settingStatus.ContainsKey(soundId) ) {
				switch ( m_settingSound.settingStatus[soundId] )
				{
					case 0:
						m_Point = 0;
						break;
					case 25:
						m_Point = 1;
						break;
					case 50:
						m_Point = 2;
						break;
					case 75:
						m_Point = 3;
						break;
					case 100:
						m_Point = 4;
						break;
					default:
						m_Point = 4;
						break;
				}
			}
			else {
				m_Point = 4;
			}
			
			Transform targetPos = m_Points[m_Point];
			TransformWrapper.SetPositionX(m_Icon.transform, targetPos.position.x);
			ResetBar();

			gameObject.SetActive(true);
		}
		
		public void Hide()
		{
			gameObject.SetActive(false);
		}
		
		private void ResetBar()
		{
			float tempIconPosX = m_Icon.transform.position.x;
			
			// Example: with the icon halfway between the ends, the width is 500 * 0.5 + 10 = 260.
			m_Bar.width = MaxBarWidth * ((tempIconPosX - m_MinPosX) / (m_MaxPosX - m_MinPosX)) + 10.0f;
		}
		
		public void OnTouchStart(ActionEventHandler e)
		{
			if (OnTouchStartCallback != null){
				OnTouchStartCallback();			
			}
		}
		
		public void OnTouchMove(ActionEventHandler e)
		{
			float x = e.mousePosition.current.x;

			if (m_MinPosX > x){
				x = m_MinPosX;
			} else if (x > m_MaxPosX){
				x = m_MaxPosX;
			}
			
			TransformWrapper.SetPositionX(m_Icon.transform, x);
			
			ResetBar();

			if (OnTouchMoveCallback != null){
				OnTouchMoveCallback();			
			}
		}
		
		public void OnTouchEnd(ActionEventHandler e)
		{
			float pos = e.mousePosition.current.x;
			
			if (m_MinPosX > pos){
				pos = m_MinPosX;
			} else if (pos > m_MaxPosX){
				pos = m_MaxPosX;
			}

			// This snaps like the frame-rate slider. On an equal distance it goes to the right
			// point, and if no segment holds pos, m_Point is left unchanged.
			for(int j=0; j<m_Points.Count -1; j++){
				float point1 = m_Points[j].position.x;
				float point2 = m_Points[j+1].position.x;
				
				if (point1 <= pos && pos <= point2){

					float dist1 = pos - point1;
					float dist2 = point2 - pos;
				
					TransformWrapper.SetPositionX(m_Icon.transform, dist1 < dist2 ? point1 : point2);
					m_Point = dist1 < dist2 ? j : j + 1;
					
					ResetBar();
					break;
				}
			}
			
			int voiceRate = 0;

			switch(m_Point){
				case  0 :
					voiceRate = 0;
					break;
				case  1 :
					voiceRate = 25;
					break;
				case  2 :
					voiceRate = 50;
					break;
				case  3 :
					voiceRate = 75;
					break;
				case  4 :
					voiceRate = 100;
					break;				
				default :
					voiceRate =	100;
					break;
			}

			// The request field is named by soundId, for example "se" or "voice".
			Hashtable fields = new Hashtable { { soundId, voiceRate } };
			HTTP.AjaxRequest(
				"usersetting/replace",
				fields,
				data => 
				{
					UserSettingModelManager.I.Json = data.GetField ("setting");
					if (OnTouchEndCallback != null) OnTouchEndCallback();
				}
			);
			
			// This runs right after the request is sent, not inside its callback.
			App.setPrefsVolume(soundId, voiceRate );
		}
	}
}
