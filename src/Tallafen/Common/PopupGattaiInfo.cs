/*
 * Sets up a skill info popup. Init looks up the name and type sprites for a skill id in the
 * inspector list, lays them out as one horizontally centred row, and fills the description. It
 * then prepares the fade and frame slide children and leaves the object inactive. Show reactivates
 * it and plays both slide-in animations; Hide plays them in reverse and destroys the object when
 * the frame finishes. Init must run before Show or Hide because both use the items Init finds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Common
{
	public class PopupGattaiInfo : MonoBehaviour
	{
		// ================================================================ [ class definition ]
		[System.Serializable]
		private class Info
		{
			public int id;
			public Sprite name;
			public Sprite type;
		}

		// ================================================================ [ definition ]
		[SerializeField]
		private List<Info> m_Infos;

		[SerializeField]
		private SpriteRenderer m_SkillName;

		[SerializeField]
		private SpriteRenderer m_SkillType;

		[SerializeField]
		private AutoNewLineTextMesh m_SkillDesc;

		private SlideListItemBaseNonCollider m_FadeItem;
		private SlideListItemBaseNonCollider m_SlideItem;

		// ================================================================ [ public method ]
		public void Init( int skillID, string skillDesc, Camera mainCamera )
		{
			gameObject.SetActive( true );
			m_SkillName.sprite = _GetSkillNameSprite( skillID );
			m_SkillType.sprite = _GetSkillType( skillID );
			// With no type sprite, the name alone is centred by shifting it left by half its
			// width.
			if( m_SkillType.sprite == null )
			{
				m_SkillName.transform.SetLocalPositionX(
					-m_SkillName.renderer.bounds.size.x * 0.5f
				);
			}
			else
			{
				// Example: a type width of 40 and a name width of 100 give a width of 140, so the
				// name starts at -70 and the type starts at 30, right where the name ends.
				float width = m_SkillType.renderer.bounds.size.x + m_SkillName.renderer.bounds.size.x;
				m_SkillName.transform.SetLocalPositionX( -width * 0.5f );
				m_SkillType.transform.SetLocalPositionX( m_SkillName.renderer.bounds.size.x + m_SkillName.transform.localPosition.x );
			}
			m_SkillDesc.Init( 426f );
			m_SkillDesc.SetText( skillDesc );

			// フェードアイテム
			m_FadeItem = transform.FindChild( "Fade" ).GetComponent<SlideListItemBaseNonCollider>();
			if( m_FadeItem )
			{
				var spriteBorder = m_FadeItem.GetComponent<exSpriteBorder>();
				if( spriteBorder )
				{
					Color color = spriteBorder.color;
					m_FadeItem.Init( null, m_FadeItem.transform.localPosition, 1, false, false, color.a, mainCamera );
				}
			}

			// スライドアイテム
			m_SlideItem = gameObject.transform.FindChild("Frame").GetComponent<SlideListItemBaseNonCollider>();
			if( m_SlideItem )
			{
				m_SlideItem.Init( null, m_SlideItem.transform.localPosition, 1, false, true, 1.0f, mainCamera );
			}

			// Init leaves the popup hidden; only Show makes it visible.
			gameObject.SetActive( false );
		}

		// ================================================================ [ private / protected / internal method ]
		private void OnDestroy()
		{
			Destroy( gameObject );
		}

		private void Start()
		{
		}

		private void Update()
		{
		}

		private Info _GetGattaiInfo( int id )
		{
			if ( m_Infos == null )
			{
				return null;
			}
			if ( m_Infos.Count == 0 )
			{
				return null;
			}
			// When several entries share an id, the first in list order wins. A missing id gives
			// null, so both sprite getters return null.
			var result = m_Infos.Where( i => i.id == id );
			if ( result.Count() == 0 )
			{
				return null;
			}
			return result.First();
		}

		private Sprite _GetSkillNameSprite( int id )
		{
			Info info = _GetGattaiInfo( id );
			if ( info == null )
			{
				return null;
			}
			return info.name;
		}

		private Sprite _GetSkillType( int id )
		{
			Info info = _GetGattaiInfo( id );
			if ( info == null )
			{
				return null;
			}
			return info.type;
		}
		public void OnTouchButtonClose()
		{
			Hide();
		}

		public void Show()
		{
			gameObject.SetActive( true );
			m_FadeItem.Show( true );
			m_SlideItem.Show( true );
		}

		public void Hide()
		{
			m_FadeItem.Hide( true );
			m_SlideItem.Hide( true, () =>
			{
				Destroy( gameObject );
			} );
		}
	}
}
