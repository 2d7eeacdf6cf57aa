/*
 * Drives one row of the mole item list. It is built like the farm shop row but shows either a
 * price or a remaining-time hourglass. Init finds the child widgets by name, sets the hourglass
 * lifetime, picks the price icon by type (APGolem at scale 0.4 for FREE, cookieS at 0.55
 * otherwise) and leaves the row hidden in price mode. SetManaCost and SetTime switch modes: price
 * mode uses the blue board with the selected badge off, and time mode the yellow board with the
 * badge on.
 */
using System;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
	public class SelectMoleItem : MonoBehaviour
	{
		private exSprite m_ItemBoard;
		private exAtlas m_ItemBoardAtlas;
		private Animation m_Animation;
		private Collider m_Collider;

		/// <summary>
		/// Length that SetItem scales the icon's longer side to.
		/// </summary>
		private readonly float ICON_WIDTH = 120.0f;
		private exSprite m_ItemBackTile;
		private exAtlas m_ItemBackTileAtlas;

		private exSprite m_ItemIcon;
		private exAtlas m_ItemIconAtlas;
		private exSpriteAnimation m_ItemIconAnimation;
		private AutoResizeTextMesh m_ItemName;
		private Hourglass m_Hourglass;
		private ManaCost m_ManaCost;
		private ItemDesc m_ItemDesc;

		private Vector3 m_Origin; // 表示時座標(左上起点)

		private SelectMoleItemView m_View;
		private int m_ItemId;
		private MoleItem.ItemType m_ItemType;

		private exSprite m_SelectedIcon;

		/// <summary>
		/// Call this before any other member, since every child is looked up here by name.
		/// Hide(false) at the end leaves the row transparent with its collider off.
		/// </summary>
		public void Init( SelectMoleItemView view, int id, MoleItem.ItemType type, int lifeTime, Vector3 origin )
		{
			m_View = view;

			m_ItemId = id;
			m_ItemType = type;

			m_Origin = origin;
			this.transform.localPosition = m_Origin;

			Camera uiCamera = m_View.ShopController.ShopView.Camera;

			m_ItemBoard = this.transform.FindChild( "ItemBoard" ).GetComponent<exSprite>();
			m_ItemBoard.renderCamera = uiCamera;
			m_ItemBoardAtlas = m_ItemBoard.atlas;
			m_Animation = m_ItemBoard.animation;
			m_Collider = m_ItemBoard.GetComponent<Collider>();

			m_ItemBackTile = m_ItemBoard.transform.FindChild( "ItemBackTile" ).GetComponent<exSprite>();
			m_ItemBackTile.renderCamera = uiCamera;
			m_ItemBackTileAtlas = m_ItemBackTile.atlas;

			m_ItemIcon = m_ItemBackTile.transform.FindChild( "ItemIcon" ).GetComponent<exSprite>();
			m_ItemIcon.renderCamera = uiCamera;
			m_ItemIconAnimation = m_ItemIcon.GetComponent<exSpriteAnimation>();

			m_SelectedIcon = m_ItemIcon.transform.FindChild( "SelectedIcon" ).GetComponent<exSprite>();
			m_SelectedIcon.renderCamera = uiCamera;
			m_SelectedIcon.gameObject.SetActive( false );

			m_ItemName = m_ItemBoard.transform.FindChild( "ItemName" ).GetComponent<AutoResizeTextMesh>();

			m_Hourglass = m_ItemBoard.transform.FindChild( "Hourglass" ).GetComponent<Hourglass>();
			m_Hourglass.Init( uiCamera );
			// The lifetime is given to the hourglass once here; SetTime later gives it the
			// remaining time.
			m_Hourglass.SetLifeTime( lifeTime );

			m_ManaCost = m_ItemBoard.transform.FindChild( "ManaCost" ).GetComponent<ManaCost>();
			m_ManaCost.Init( uiCamera );
			if ( m_ItemType == MoleItem.ItemType.FREE )
			{
				m_ManaCost.SetIcon( "APGolem", Vector2.one*0.4f );
			}
			else
			{
				m_ManaCost.SetIcon( "cookieS", Vector2.one*0.55f );
			}

			m_ItemDesc = m_ItemBoard.transform.FindChild( "ItemDesc" ).GetComponent<ItemDesc>();
			m_ItemDesc.Init( uiCamera, 290 );

			// Because the price widget starts active, a first SetManaCost only sets the cost and
			// keeps the prefab's board sprite, while a first SetTime makes the full switch.
			m_Hourglass.SetActive( false );
			m_ManaCost.SetActive( true );

			this.Hide( false );
		}

		/// <summary>
		/// Same icon fit as the farm row: the _1 variant is used when the name is missing, then the
		/// longer side is scaled to ICON_WIDTH, e.g. a 60 by 80 sprite gets 1.5.
		/// </summary>
		public void SetItem( string name, int atlasId, string textureName, string desc )
		{
			m_ItemName.SetText( name );

			{
				m_ItemIconAtlas = m_View.ShopController.ShopView.FarmController.
										GetAtlas( Ast.FarmItemAtlas, atlasId );

				if ( m_ItemIconAtlas.GetIndexByName( textureName ) == -1 )
				{
					textureName += "_1";
				}

				m_ItemIcon.SetSprite( m_ItemIconAtlas, m_ItemIconAtlas.GetIndexByName( textureName ) );

				float max = m_ItemIcon.width > m_ItemIcon.height ? m_ItemIcon.width : m_ItemIcon.height;
				m_ItemIcon.scale = Vector2.one * ICON_WIDTH / max;
			}

			m_ItemDesc.SetText( desc );
		}

		/// <summary>
		/// Plays a clip already loaded, or loads it by name from FarmItemAnim; a clip that fails to
		/// load is skipped.
		/// </summary>
		private void PlayAnimation( string clipName )
		{
			foreach ( var clip in m_ItemIconAnimation.animations )
			{
				if ( clip.name == clipName )
				{
					m_ItemIconAnimation.Play( clipName );
					return;
				}
			}

			// ロード
			var newClip = AstHelper.LoadFromStringValue( Ast.FarmItemAnim, clipName ) as exSpriteAnimClip;
			if ( newClip == null ) { return; }

			m_ItemIconAnimation.AddAnimation( newClip );
			m_ItemIconAnimation.Play( clipName );
		}
		
		/// <summary>
		/// The cost is updated on every call; the switch to price mode happens only when the price
		/// widget was inactive.
		/// </summary>
		public void SetManaCost( int cost )
		{
			m_ManaCost.SetCost( cost );

			if ( m_ManaCost.IsActive() ) return;

			m_ManaCost.SetActive( true );
			m_Hourglass.SetActive( false );
			m_SelectedIcon.gameObject.SetActive( false );

			m_ItemBoard.SetSprite( m_ItemBoardAtlas, m_ItemBoardAtlas.GetIndexByName( "ItemBoardBlue" ) );
		}

		/// <summary>
		/// The remaining time is updated on every call; the switch to time mode happens only when
		/// the hourglass was inactive.
		/// </summary>
		public void SetTime( TimeSpan time )
		{
			m_Hourglass.SetTime( time );

			if ( m_Hourglass.IsActive() ) return;

			m_Hourglass.SetActive( true );
			m_ManaCost.SetActive( false );
			m_SelectedIcon.gameObject.SetActive( true );

			m_ItemBoard.SetSprite( m_ItemBoardAtlas, m_ItemBoardAtlas.GetIndexByName( "ItemBoardYellow" ) );
		}

		/// <summary>
		/// Only alpha changes, so colors stay as they are. This row has no new badge to fade.
		/// </summary>
		public void SetAlphaColor( float alpha )
		{
			m_ItemBoard.color       = new Color( m_ItemBoard.color.r,       m_ItemBoard.color.g,       m_ItemBoard.color.b, alpha );
			m_ItemBackTile.color    = new Color( m_ItemBackTile.color.r,    m_ItemBackTile.color.g,    m_ItemBackTile.color.b, alpha );
			m_ItemIcon.color        = new Color( m_ItemIcon.color.r,        m_ItemIcon.color.g,        m_ItemIcon.color.b, alpha );
			m_SelectedIcon.color    = new Color( m_SelectedIcon.color.r,    m_SelectedIcon.color.g,    m_SelectedIcon.color.b, alpha );

			m_ItemName.SetAlphaColor( alpha );
			m_Hourglass.SetAlphaColor( alpha );
			m_ManaCost.SetAlphaColor( alpha );
			m_ItemDesc.SetAlphaColor( alpha );
		}

		/// <summary>
		/// Fades in over 0.3 s from 40 units below. The collider is enabled only on completion, and
		/// iTween.Stop keeps a running Hide from disabling it afterwards.
		/// </summary>
		public void Show( bool isAnim )
		{
			iTween.Stop( this.gameObject );

			if ( isAnim )
			{
				Vector3 tmpPos = m_Origin + Vector3.down*40;
				this.transform.localPosition = tmpPos;

				iTween.ValueTo( this.gameObject, iTween.Hash(
					"from",       0f,
					"to",         1f,
					"time",       0.3f,
					"easetype",   iTween.EaseType.easeOutQuad,
					"onupdate",   (Action<float>)( ( nowValue ) =>
					{
						this.SetAlphaColor( nowValue );
						this.transform.localPosition = tmpPos*(1-nowValue) + m_Origin*nowValue;
					} ) ,
					"oncomplete", (Action)( () =>
					{
						m_Collider.enabled = true;
					} )
				) );
			}
			else
			{
				this.transform.localPosition = m_Origin;
				m_Collider.enabled = true;
				this.SetAlphaColor( 1 );
			}
		}

		/// <summary>
		/// Fades out over 0.25 s while sliding down 40 units. The collider goes off on completion,
		/// or at once without animation.
		/// </summary>
		public void Hide( bool isAnim )
		{
			iTween.Stop( this.gameObject );

			if ( isAnim )
			{
				Vector3 tmpPos = m_Origin + Vector3.down*40;
				this.transform.localPosition = m_Origin;

				iTween.ValueTo( this.gameObject, iTween.Hash(
					"from",       1f,
					"to",         0f,
					"time",       0.25f,
					"easetype",   iTween.EaseType.easeOutQuad,
					"onupdate",   (Action<float>)( ( nowValue ) =>
					{
						this.SetAlphaColor( nowValue );
						this.transform.localPosition = tmpPos*(1-nowValue) + m_Origin*nowValue;
					} ),
					"oncomplete", (Action)( () =>
					{
						m_Collider.enabled = false;
					} )
				) );
			}
			else
			{
				this.transform.localPosition = m_Origin;
				m_Collider.enabled = false;

				this.SetAlphaColor( 0 );
			}
		}

		/// <summary>
		/// Forwards the row id; the view matches start and end ids to decide whether this was a
		/// tap.
		/// </summary>
		public void OnTouchItemStart()
		{
			m_View.OnTouchItemStart( m_ItemId );
		}

		public void OnTouchItemEnd()
		{
			m_View.OnTouchItemEnd( m_ItemId );
		}

		/// <summary>
		/// Plays sound and the board animation only; this row keeps no new state to clear.
		/// </summary>
		public void PlayTouchAnim()
		{
			App.PlaySound( "SELECT" );

			m_Animation.Stop();
			m_Animation.Play( "SelectButton" );
		}
	}
}
