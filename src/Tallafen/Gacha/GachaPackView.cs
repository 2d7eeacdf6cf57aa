/*
 * Shows the pack-draw animation. Open instantiates the animation prefab under this view, passes it
 * the drawn characters from the controller's DrawPackData, and polls its Animator each frame. When
 * the animation ends or is skipped, it moves the controller to RESULT_PACK and destroys the prefab
 * instance. The skip button does the same at once, and the close and more buttons both return to
 * TOP.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Gacha
{
	public class GachaPackView : GachaViewAbstract
	{
		#region serializeField
		
		[SerializeField]
		private GameObject m_PackGachaPrefab;
		private GameObject m_PackGachaObj;		
		private PackGacha m_PackGacha;
		private Animator m_PackGachaAnimator;
		
		private SpriteRenderer[] m_SSuperRareSpriteList;
		private SpriteRenderer[] m_SuperRareSpriteList;
		private SpriteRenderer[] m_RareSpriteList;
		private SpriteRenderer[] m_NormalSpriteList;
		private SpriteRenderer[] m_CharaSpriteList;
		
		[SerializeField]
		private GameObject m_MoreButton;
		[SerializeField]
		private GameObject m_CloseButton;
		[SerializeField]
		private GameObject m_SkipButton;
		
		private bool m_IsSkip;
		
		#endregion
		
		#region public
		
		public override void Open()
		{
			base.Open();
			App.SetBgmVolume( 0.3f );
			m_MoreButton.SetActive( false );
			m_CloseButton.SetActive( false );
			m_SkipButton.SetActive( true );
			// Cleared on every open so that a skip from an earlier draw doesn't end this draw's
			// wait at once.
			m_IsSkip = false;
			
			m_PackGachaObj = GameObject.Instantiate( m_PackGachaPrefab ) as GameObject;
			m_PackGachaObj.transform.parent = transform;
			m_PackGacha = m_PackGachaObj.GetComponent< PackGacha >();
			m_PackGacha.Init( m_GachaController.DrawPackData.CharaList );
			
			m_PackGachaAnimator = m_PackGachaObj.GetComponent< Animator >();
			
			StartCoroutine( WaitAnimation( delegate() {
				m_GachaController.ChangeState( GachaController.GachaState.RESULT_PACK );
				Object.Destroy( m_PackGachaObj );
			} ) );
		}
		
		private IEnumerator WaitAnimation( System.Action callback )
		{
			// Checks once per frame on layer 0, and the wait ends on a skip, on the state named
			// "End", or once normalizedTime passes 0.95; for example, a 2-second state ends after
			// about 1.9 seconds.
			while( true )
			{	
				if( m_IsSkip ){
					break;
				}
				
				if( m_PackGachaAnimator.GetCurrentAnimatorStateInfo( 0 ).IsName( "End" ) ){
					break;
				}
				
				if( m_PackGachaAnimator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime > 0.95f ){
					break;
				}
				
				yield return new WaitForEndOfFrame();
			}
			
			if( callback != null ){ callback(); }
		}
		
		public override void Close()
		{
			base.Close();
			Object.Destroy( m_PackGacha );
		}
		
		public void OnCloseButton()
		{ 
			m_GachaController.ChangeState( GachaController.GachaState.TOP );
		}
		
		public void OnMoreButton()
		{
			m_GachaController.ChangeState( GachaController.GachaState.TOP );
		}
		
		public void OnSkipButton()
		{
			// Setting the flag also ends the WaitAnimation loop at its next check if it is still
			// running.
			m_IsSkip = true;
			
			m_GachaController.ChangeState( GachaController.GachaState.RESULT_PACK );
			Object.Destroy( m_PackGachaObj );
		}
		
		#endregion
	}
}
