/*
 * A horizontal slider with five snap points for the frame-rate setting. Show loads the stored
 * rate, maps it to a point index, places the icon there and sizes the bar. Dragging keeps the icon
 * between the first and last points. Releasing snaps the icon to the nearest point, maps that
 * index back to 30, 35, 40, 50 or 60, posts the value, then caches the returned setting and
 * applies its frameRate to Application.targetFrameRate. Init assigns the bars' render camera and
 * should run before Show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Tallafen.Common
{
	public class SettingFrameRateItem : MonoBehaviour
	{
		/// <summary>
		/// This is the bar width with the icon on the last point. ResetBar adds a further 10 on top
		/// of it.
		/// </summary>
		private const float MaxBarWidth = 500.0f;
		private string soundId = "frameRate";	// FrameRate.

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
		/// Defaults to 40 and is replaced by the stored value in Show.
		/// </summary>
		private int m_rate = 40;

		public void Init()
		{
			m_Bar.renderCamera = CurrentCamera;
			m_BarBg.renderCamera = CurrentCamera;
		}
		
		public void Show()
		{
			UserSettingModelManager.I.GetModel (
				settingJson => {
					// int.Parse throws FormatException if the stored field is not an integer
					// string.
					m_rate = int.Parse( settingJson.GetField ("frameRate").str);
					m_Icon.OnTouchStartEvent = OnTouchStart;
					m_Icon.OnTouchMoveEvent = OnTouchMove;
					m_Icon.OnTouchEndEvent = OnTouchEnd;
					
					m_MinPosX = m_Points[0].position.x;
					// m_Points is taken as ordered left to right. Its first and last entries bound
					// the drag range.
					m_MaxPosX = m_Points[m_Points.Count - 1].position.x;

					switch (m_rate)
					{
						case 30:
							m_Point = 0;
							break;
						case 35:
							m_Point = 1;
							break;
						case 40:
							m_Point = 2;
							break;
						case 50:
							m_Point = 3;
							break;
						case 60:
							m_Point = 4;
							break;
						// Any rate outside the five listed falls back to point 2, the same point
						// as 40.
						default:
							m_Point = 2;
							break;
					}
					
					Transform targetPos = m_Points[m_Point];
					TransformWrapper.SetPositionX(m_Icon.transform, targetPos.position.x);
					ResetBar();
					
					gameObject.SetActive(true);
				}
			);
		}
		
		public void Hide()
		{
			gameObject.SetActive(false);
		}
		
		private void ResetBar()
		{
			float tempIconPosX = m_Icon.transform.position.x;
			// This gives the bar's fill width from the icon's position between the two ends.
			// Example: min 0, max 400, icon at 100 gives 500 * 0.25 + 10 = 135.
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

			// This checks each pair of neighbouring points for the segment that holds pos and
			// snaps to its nearer end. On a tie, dist1 < dist2 is false, so the right point wins.
			// Example: points at 0 and 100 with pos 50 give index j + 1.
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
			// If no segment matched, m_Point keeps its previous value and that rate is posted.
			int voiceRate = 0;
			switch(m_Point){
				case  0 :
					voiceRate = 30;
					break;
				case  1 :
					voiceRate = 35;
					break;
				case  2 :
					voiceRate = 40;
					break;
				case  3 :
					voiceRate = 50;
					break;
				case  4 :
					voiceRate = 60;
					break;
				default :
					voiceRate =	40;
					break;
			}
			
			// soundId is the field "frameRate", so the key matches what Show reads.
			Hashtable fields = new Hashtable { { soundId, voiceRate } };

			HTTP.AjaxRequest(
				"usersetting/replace",
				fields,
				data => {
					UserSettingModelManager.I.Json = data.GetField ("setting");
					// The frame rate comes from the server's returned setting, not from the local
					// voiceRate.
					Application.targetFrameRate = int.Parse(UserSettingModelManager.I.Json.GetField ("frameRate").str);
					if (OnTouchEndCallback != null)OnTouchEndCallback();
				}
			);
		}
	}
}
