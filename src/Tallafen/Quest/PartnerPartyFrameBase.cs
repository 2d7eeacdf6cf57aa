/*
 * Shows the partner's party frame in one of two states: a main field with a character image at
 * each anchor point, or a waiting field with an animated dots label. Init builds the images and
 * hides everything. Show, Hide and Waiting switch which field is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using exCSV;
using Tallafen.Common;


namespace Tallafen.Quest
{
	public class PartnerPartyFrameBase : MonoBehaviour
	{
		[SerializeField]
		private Prefab m_prefab;
		[SerializeField]
		private GameObject m_MainField;
		[SerializeField]
		private GameObject m_WaitingField;
		[SerializeField]
		private List<Transform> m_CharaPoints;
		private List<CharaImage> m_CharaImages = new List<CharaImage>();
		[SerializeField]
		private TextMesh m_PlayerName;
		[SerializeField]
		private TextMesh m_WaitingText;
		private ViewBase<QuestController> m_View;

		private string m_DefaultWatingText;

		public void Init( ViewBase<QuestController> view)
		{
			m_View = view;

			foreach ( Transform trans in m_CharaPoints )
			{
				// Each image sits at its point's origin at 0.75 scale and starts as a question
				// placeholder.
				CharaImage charaImage = Instantiate( m_prefab.charaImage, Vector3.zero, Quaternion.Euler( 0,0,0 ) ) as CharaImage;
				charaImage.transform.parent = trans;
				charaImage.transform.localPosition = Vector3.zero;
				charaImage.transform.localScale = Vector3.one * 0.75f;

				charaImage.ShowQuestion();
				m_CharaImages.Add( charaImage );
			}

			// Kept so the animation can rebuild the label from the original text on each tick.
			m_DefaultWatingText = m_WaitingText.text;
			m_MainField.SetActive( false );
			m_WaitingField.SetActive( false );
			this.gameObject.SetActive( false );
		}


		public void Show()
		{
			m_MainField.SetActive( true );
			m_WaitingField.SetActive( false );
			this.gameObject.SetActive( true );
		}


		public void Hide()
		{
			m_MainField.SetActive( false );
			m_WaitingField.SetActive( false );
			this.gameObject.SetActive( false );
		}

		public void Waiting()
		{
			m_MainField.SetActive( false );
			m_WaitingField.SetActive( true );
			this.gameObject.SetActive( true );

			// Stopping by name first keeps a single animation running when Waiting is called
			// repeatedly.
			StopCoroutine( "StartWatingTextAnim" );
			StartCoroutine( "StartWatingTextAnim" );
		}


		private IEnumerator StartWatingTextAnim()
		{
			int count = 0;

			// Cycles through 0 to 3 dots every half second; the loop ends once Show or Hide turns
			// the waiting field off, which is checked after each wait.
			while( m_WaitingField.activeSelf )
			{
				string dot = string.Empty;
				for( int i=0; i < count; i++ )
				{
					dot += ".";
				}

				m_WaitingText.text = m_DefaultWatingText + dot;

				yield return new WaitForSeconds(0.5f);

				count++;
				if( count >= 4 )
				{
					count = 0;
				}
			}
		}


		[Serializable]
		private class Prefab
		{
			public CharaImage charaImage;
		}
	}
}
