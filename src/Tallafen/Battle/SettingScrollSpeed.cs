/*
 * Runs a slider for a battle scroll-speed step. An icon is dragged along the X span between the
 * first and last of m_Points and, on release, snaps to the nearest point. Show wires the icon's
 * touch events, loads the saved index from PlayerPrefs (default 2) and places the icon. A move
 * clamps the icon and resizes the bar. A release snaps the icon, saves the index under the same
 * key and fires the optional callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Tallafen.Battle;
using Tallafen.Common;

namespace Tallafen.Battle
{
    public class SettingScrollSpeed : MonoBehaviour    
    {
	    private const float MAX_BAR_WIDTH = 500.0f;

        [SerializeField]
        private string soundId;

        [SerializeField]
        private Tallafen.Common.ActionEventHandler m_Icon;

        [SerializeField]
        private List<Transform> m_Points;
        [SerializeField]
        private exSpriteBorder m_Bar;
        [SerializeField]
        private exSpriteBorder m_BarBg;

			
        public Camera		CurrentCamera;
            
        public Action 
                OnTouchStartCallback,
                OnTouchMoveCallback,
                OnTouchEndCallback;


        private int	m_Point				= 0;
        private float 	m_IconPosX			= 0.0f;


    private float		m_MinPosX			= 0.0f;
		private float		m_MaxPosX			= 0.0f;
		//------------------------------
		public void Show(Tallafen.Common.SettingSound SettingSound) {
            
            // Handlers are assigned, not added, so calling Show again does not stack them.
            m_Icon.OnTouchStartEvent = OnTouchStart;
            m_Icon.OnTouchMoveEvent = OnTouchMove;
            m_Icon.OnTouchEndEvent =  OnTouchEnd;


            m_Bar.renderCamera      = CurrentCamera;
            m_BarBg.renderCamera    = CurrentCamera;

			// The range is fixed when Show runs. m_Points must ascend in x for the snap search in
			// OnTouchEnd to find a segment.
			m_MinPosX				= m_Points[0].position.x;
			m_MaxPosX				= m_Points[m_Points.Count-1].position.x;

            if(PlayerPrefs.HasKey("battle.scrollSpeed")){

                // The stored value indexes m_Points directly, so it has to lie within that list.
                m_Point	= PlayerPrefs.GetInt("battle.scrollSpeed");
            }else{
                m_Point	= 2;
            }


            {
                var transform = m_Points[m_Point];
                TransformWrapper.SetPositionX(m_Icon.transform, transform.position.x);
            }
            ResetBar();
			// The object is activated only after the icon and bar are placed.
			gameObject.SetActive(true);
		}
		//------------------------------
		public void Hide() {
			gameObject.SetActive(false);
		}


		//------------------------------
		//Iconの現在X座標から、Barの横幅を変更する
		private void ResetBar(){
   			var current		= m_Icon.transform.position.x;
			// Width runs from 10 at the left end to 510 at the right. For example, an icon halfway
			// along gives 500 × 0.5 + 10 = 260.
			m_Bar.width			= MAX_BAR_WIDTH * ((current-m_MinPosX)/(m_MaxPosX-m_MinPosX)) + 10.0f;
		}
	
	/// <summary>
	/// Raises the touch start event.
	/// </summary>
	public void OnTouchStart (Tallafen.Common.ActionEventHandler e) {

            // Callbacks are optional, and a null one is skipped.
            if (OnTouchStartCallback != null)
            {
                OnTouchStartCallback();
            }
    	}
		//------------------------------
		/// <summary>
		/// Raises the touch move event.
		/// </summary>
        public void OnTouchMove(Tallafen.Common.ActionEventHandler e)
        {
			//スライドしたX座標
			var current =  e.mousePosition.current.x;
			//はみ出し補正
			if(m_MinPosX>current){
				current = m_MinPosX;
			}else if(current>m_MaxPosX){
				current = m_MaxPosX;
			}
        // Only the icon's x changes; the bar is then resized from it.
        TransformWrapper.SetPositionX(m_Icon.transform, current);
			ResetBar();

            if (OnTouchMoveCallback != null)
            {
                OnTouchMoveCallback();
            }
		}
		//------------------------------
    /// <summary>
    /// Raises the touch end event.
    /// </summary>
    public void OnTouchEnd(Tallafen.Common.ActionEventHandler e)
    {
			var current =  e.mousePosition.current.x;
			//はみ出し補正
			if(m_MinPosX>current){
				current = m_MinPosX;
			}else if(current>m_MaxPosX){
				current = m_MaxPosX;
			}

			//近いポイントを選ぶ
			for(var i=0;i<(int)m_Points.Count-1;i++){
				// Searches for the pair of neighbouring points around the clamped x. With points
				// at 0, 10 and 20 and a release at 13, the pair 10..20 gives distances 3 and 7, so
				// the icon snaps to 10 and m_Point becomes 1.
				float now  = m_Points [i].position.x;
				float next = m_Points [i+1].position.x;
				if(now<=current && current<=next){



					float nowInv  = current-now;
					float nextInv = next-current;

                    // On an exact midpoint nowInv equals nextInv, so the right-hand point wins.
                    TransformWrapper.SetPositionX(m_Icon.transform, nowInv<nextInv?now:next);
					m_Point = nowInv<nextInv?i:i+1;
					ResetBar();

					break;
					
				}
			}

			// The index is saved rather than the position, so Show can restore the icon to that
			// point later.
			PlayerPrefs.SetInt("battle.scrollSpeed",m_Point);

            if (OnTouchEndCallback != null)
            {
                OnTouchEndCallback();
            }
		}
	}
}
