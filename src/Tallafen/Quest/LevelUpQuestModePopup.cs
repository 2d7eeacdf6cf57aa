/*
 * Drives a level-selection popup whose fade and frame children animate in and out, and which shows
 * a title, board and font sprites and star rows for a 1-based level. Init looks up the Fade and
 * Frame children and must run before Show or Hide. The OK button runs the callback given to Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using exCSV;
using Tallafen.Common;


namespace Tallafen.Quest
{
	public class LevelUpQuestModePopup : MonoBehaviour
	{

		[SerializeField]
		private TextMesh m_TitleName;
		[SerializeField]
		private SpriteRenderer m_Kanban;
		[SerializeField]
		private List<SpriteRenderer> m_StarList;
		[SerializeField]
		private List<SpriteRenderer> m_AmazingStarList;
		[SerializeField]
		private SpriteRenderer m_Font;
		[SerializeField]
		private SpriteRenderer m_Nanido;

		[SerializeField]
		private List<Sprite> m_KanbanSpriteList;
		[SerializeField]
		private List<Sprite> m_FontSpriteList;
		[SerializeField]
		private List<Sprite> m_StarSpriteList;

		private System.Action m_OKCallback;
		private SlideListItemBaseNonCollider m_FadeItem;
		private SlideListItemBaseNonCollider m_SlideItem;




		public void Init( System.Action okCallback, Camera mainCamera )
		{
			m_OKCallback = okCallback;
			gameObject.SetActive( true );

			// Children are found by the names "Fade" and "Frame"; the fade starts from its
			// sprite's current alpha, and its Init is skipped when it has no exSpriteBorder.
			m_FadeItem = transform.FindChild( "Fade" ).GetComponent<SlideListItemBaseNonCollider>();
			if( m_FadeItem )
			{
				exSpriteBorder exSprite = m_FadeItem.GetComponent<exSpriteBorder>();
				if( exSprite )
				{
					Color color = exSprite.color;					
					m_FadeItem.Init( null, m_FadeItem.transform.localPosition, 1, false, false, color.a, mainCamera );
				}
			}
			
			m_SlideItem = gameObject.transform.FindChild( "Frame" ).GetComponent<SlideListItemBaseNonCollider>();
			if( m_SlideItem )
			{
				m_SlideItem.Init( null, m_SlideItem.transform.localPosition, 1, false, true, 1.0f, mainCamera );
			}
			// The popup ends setup hidden, and Show reactivates it.
			gameObject.SetActive( false );
		}

		public void Show()
		{
			gameObject.SetActive( true );
			m_FadeItem.Show( true );
			m_SlideItem.Show( true );
		}

		public void Hide( bool anim )
		{
			m_FadeItem.Hide( anim );
			// Deactivation waits for the frame's hide to finish, so the object stays active while
			// the animation runs.
			m_SlideItem.Hide( anim , delegate() { gameObject.SetActive( false ); });	
			
		}


		public void SetTitle( string title )
		{
			m_TitleName.text = title;
		}



		public void SetLevelIcon( int level )
		{
			// Level is 1-based: level 1 uses element 0 of the board and font sprite lists.
			int index = level -1;
			m_Kanban.sprite = m_KanbanSpriteList[ index ];
			m_Font.sprite = m_FontSpriteList[ index ];
			

			// Level 4 switches to the amazing star row with sprite 2 and clears every normal star.
			if( level == 4 )
			{
				for( int j= 0 ; j< m_AmazingStarList.Count ; j++ )
				{
					m_AmazingStarList[ j ].sprite = m_StarSpriteList[2];
				}


				for( int i= 0; i< m_StarList.Count ; i++ )
				{
					m_StarList[ i ].sprite = null;
				}
			}
			else
			{
				for( int j= 0 ; j< m_AmazingStarList.Count ; j++ )
				{
					m_AmazingStarList[ j ].sprite = null;
				}


				// Other levels give the stars below index level sprite 0 and the rest sprite 1:
				// level 2 over three stars gives 0, 0, 1.
				for( int i= 0; i< m_StarList.Count ; i++ )
				{
					if( i < level )
					{
						m_StarList[ i ].sprite = m_StarSpriteList[0];
					}
					else
					{
						m_StarList[ i ].sprite = m_StarSpriteList[1];
					}
				}
			}
		}



		public void OnTouchOKButton()
		{
			m_OKCallback();
		}
	}
}
