/*
 * Drives one row of the shop's item list. Init finds the child sprites and widgets under the
 * prefab, picks the back tile from the item type and leaves the row hidden. SelectItemView then
 * fills the row with SetItem and either SetFreshness (owned) or SetManaCost (not owned). The board
 * sprite shows the state: blue while a price is shown, yellow for the item in use, plain
 * otherwise. Show and Hide fade all parts together through SetAlphaColor while sliding, and switch
 * the collider so only shown rows take touches.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
	public class SelectItem : MonoBehaviour
	{
		private exSprite m_ItemBoard;
		private exAtlas  m_ItemBoardAtlas;
		private Animation m_Animation;
		private Collider  m_Collider;

		/// <summary>
		/// Length that SetItem scales the icon's longer side to.
		/// </summary>
		private readonly float ICON_WIDTH = 120.0f;
		private exSprite      m_ItemBackTile;
		private exAtlas       m_ItemBackTileAtlas;

		private exSprite          m_ItemIcon;
		private exAtlas           m_ItemIconAtlas;
		private exSpriteAnimation m_ItemIconAnimation;
		private AutoResizeTextMesh m_ItemName;
		private Freshness       m_Freshness;
		private ManaCost        m_ManaCost;
		private ItemDesc        m_ItemDesc;

		private Vector3 m_Origin; // 表示時座標(左上起点)

		private SelectItemView m_View;
		private int m_ItemId;
		private FarmItem.ItemType m_ItemType;

		private exSprite       m_SelectedIcon;
		private exSprite       m_NewIcon;

		/// <summary>
		/// Set by ShowNewIcon. Show turns the new badge on while this is set, and PlayTouchAnim
		/// clears it.
		/// </summary>
		private bool           m_IsNewItem;

		/// <summary>
		/// Call this before any other member, since every child is looked up here by name. It ends
		/// with Hide(false), so a new row starts transparent, at its origin, with its collider off.
		/// </summary>
		public void Init( SelectItemView view, int id, FarmItem.ItemType type, Vector3 origin )
		{
			m_View = view;

			m_ItemId   = id;
			m_ItemType = type;

			m_Origin = origin;
			this.transform.localPosition = m_Origin;

			Camera uiCamera = m_View.ShopController.ShopView.Camera;

			m_ItemBoard = this.transform.FindChild("ItemBoard").GetComponent<exSprite>();
			m_ItemBoard.renderCamera = uiCamera;
			m_ItemBoardAtlas = m_ItemBoard.atlas;
			// The board's Animation component plays the SelectButton clip in PlayTouchAnim.
			m_Animation = m_ItemBoard.animation;
			// The board's collider is the touch target; Show enables it and Hide disables it.
			m_Collider = m_ItemBoard.GetComponent<Collider>();

			m_ItemBackTile = m_ItemBoard.transform.FindChild("ItemBackTile").GetComponent<exSprite>();
			m_ItemBackTile.renderCamera = uiCamera;
			m_ItemBackTileAtlas = m_ItemBackTile.atlas;

			m_ItemIcon = m_ItemBackTile.transform.FindChild("ItemIcon").GetComponent<exSprite>();
			m_ItemIcon.renderCamera = uiCamera;
			m_ItemIconAnimation = m_ItemIcon.GetComponent<exSpriteAnimation>();

			m_SelectedIcon = m_ItemIcon.transform.FindChild("SelectedIcon").GetComponent<exSprite>();
			m_SelectedIcon.renderCamera = uiCamera;
			// Both badges start off; SetCurrentItem and Show decide when they appear.
			m_SelectedIcon.gameObject.SetActive( false );

			m_NewIcon = m_ItemIcon.transform.FindChild("NewIcon").GetComponent<exSprite>();
			m_NewIcon.renderCamera = uiCamera;
			m_NewIcon.gameObject.SetActive( false );

			m_ItemName = m_ItemBoard.transform.FindChild("ItemName").GetComponent<AutoResizeTextMesh>();

			m_Freshness = m_ItemBoard.transform.FindChild("Freshness").GetComponent<Freshness>();
			m_Freshness.Init(uiCamera);
			m_ManaCost = m_ItemBoard.transform.FindChild("ManaCost").GetComponent<ManaCost>();
			m_ManaCost.Init(uiCamera);
			m_ItemDesc = m_ItemBoard.transform.FindChild("ItemDesc").GetComponent<ItemDesc>();
			m_ItemDesc.Init(uiCamera, 290);

			// The back tile sprite is Icon plus the type name, e.g. WATER gives IconWater; any
			// other type falls back to IconSoil.
			string tileType = "Soil";
			switch ( m_ItemType )
			{
			case FarmItem.ItemType.SOIL:
				tileType = "Soil";
				break;
			case FarmItem.ItemType.FERTILIZER:
				tileType = "Fertilizer";
				break;
			case FarmItem.ItemType.WATER:
				tileType = "Water";
				break;
			default:
				tileType = "Soil";
				break;
			}

			m_ItemBackTile.SetSprite( m_ItemBackTile.atlas, m_ItemBackTile.atlas.GetIndexByName( "Icon" + tileType ) );

			// A fresh row shows freshness until SetManaCost switches it to the price view.
			m_Freshness.SetActive( true );
			m_ManaCost.SetActive( false );

			this.Hide( false );
		}
		
		public void SetOrigin( Vector3 origin )
		{
			m_Origin = origin;
			this.transform.localPosition = m_Origin;
		}

		/// <summary>
		/// Sets the name, icon and description; the icon keeps its aspect while its longer side is
		/// fitted to ICON_WIDTH, e.g. a 240 by 160 sprite gets scale 0.5 on both axes.
		/// </summary>
		public void SetItem( string name, int atlasId,string textureName, string desc )
		{
			m_ItemName.SetText( name );

			{
				m_ItemIconAtlas = m_View.ShopController.ShopView.FarmController.GetAtlas(
					Ast.FarmItemAtlas, atlasId );

				// When the atlas has no sprite of that name, the name with _1 appended is used
				// instead, e.g. X becomes X_1.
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

		public void ShowNewIcon()
		{
			m_IsNewItem = true;
		}

		/// <summary>
		/// Plays a clip already on the icon's sprite animation. Otherwise it loads the clip by name
		/// from the FarmItemAnim asset set, adds it and plays it; a clip that fails to load is
		/// ignored.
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
		/// Purchase state is read back from the widgets: the price widget is active only while the
		/// row shows an unowned item.
		/// </summary>
		public bool IsPurchased()
		{
			if ( m_ManaCost.IsActive() ) return false;
			return true;
		}

		/// <summary>
		/// The price is updated on every call. The view switch (hide freshness, blue board) happens
		/// only when the row was not already showing the price.
		/// </summary>
		public void SetManaCost( int cost )
		{
			m_ManaCost.SetCost( cost );

			if ( m_ManaCost.IsActive() ) return;

			m_ManaCost.SetActive( true );
			m_Freshness.SetActive( false );

			m_ItemBoard.SetSprite( m_ItemBoardAtlas, m_ItemBoardAtlas.GetIndexByName( "ItemBoardBlue" ) );
		}

		/// <summary>
		/// Mirror of SetManaCost: the hearts update on every call, and on a switch the price is
		/// hidden and the plain board restored.
		/// </summary>
		public void SetFreshness( int count )
		{
			m_Freshness.SetHeartCount( count );

			if ( m_Freshness.IsActive() ) return;

			m_Freshness.SetActive( true );
			m_ManaCost.SetActive( false );

			// For owned items SelectItemView calls SetCurrentItem right after this, so the board
			// chosen there wins.
			m_ItemBoard.SetSprite( m_ItemBoardAtlas, m_ItemBoardAtlas.GetIndexByName( "ItemBoard" ) );
		}

		/// <summary>
		/// Keeps each part's RGB and replaces only alpha, so tints survive a fade.
		/// </summary>
		public void SetAlphaColor( float alpha )
		{
			m_ItemBoard.color       = new Color( m_ItemBoard.color.r,       m_ItemBoard.color.g,       m_ItemBoard.color.b, alpha );
			m_ItemBackTile.color    = new Color( m_ItemBackTile.color.r,    m_ItemBackTile.color.g,    m_ItemBackTile.color.b, alpha );
			m_ItemIcon.color        = new Color( m_ItemIcon.color.r,        m_ItemIcon.color.g,        m_ItemIcon.color.b, alpha );
			m_SelectedIcon.color    = new Color( m_SelectedIcon.color.r,    m_SelectedIcon.color.g,    m_SelectedIcon.color.b, alpha );
			m_NewIcon.color         = new Color( m_NewIcon.color.r,         m_NewIcon.color.g,         m_NewIcon.color.b, alpha );

			m_ItemName.SetAlphaColor( alpha );
			m_Freshness.SetAlphaColor( alpha );
			m_ManaCost.SetAlphaColor( alpha );
			m_ItemDesc.SetAlphaColor( alpha );
		}

		/// <summary>
		/// The yellow board marks the item in use. Turning it off restores the plain board, not the
		/// blue price board.
		/// </summary>
		public  void SetCurrentItem( bool isCurrent )
		{
			m_SelectedIcon.gameObject.SetActive( isCurrent );

			if ( isCurrent )
			{
				m_ItemBoard.SetSprite( m_ItemBoardAtlas, m_ItemBoardAtlas.GetIndexByName( "ItemBoardYellow" ) );
			}
			else
			{
				m_ItemBoard.SetSprite( m_ItemBoardAtlas, m_ItemBoardAtlas.GetIndexByName( "ItemBoard" ) );
			}
		}

		public void Show( bool isAnim )
		{
			// Stopping running tweens first keeps a pending Hide from completing later and
			// disabling the collider or badge.
			iTween.Stop( this.gameObject );

			if ( m_IsNewItem )
			{
				// The badge is switched on at alpha 0 so the fade brings it in with the rest of
				// the row.
				m_NewIcon.color = new Color( m_NewIcon.color.r, m_NewIcon.color.g, m_NewIcon.color.b, 0 );
				m_NewIcon.gameObject.SetActive( true );
			}

			if ( isAnim )
			{
				// Starts 40 units below the origin and eases back, e.g. at 0.5 the row is 20
				// below. The collider is enabled only when the tween completes, so the row can't
				// be touched mid-fade.
				Vector3 tmpPos = m_Origin + Vector3.down*40;
				this.transform.localPosition = tmpPos;

				iTween.ValueTo( this.gameObject, iTween.Hash(
					"from",       0f,
					"to",         1f,
					"time",       0.3f,
					"easetype",   iTween.EaseType.easeOutQuad,
					"onupdate",   (System.Action<float>)( ( nowValue ) =>
				{
					this.SetAlphaColor( nowValue );
					this.transform.localPosition = tmpPos*(1-nowValue) + m_Origin*nowValue;
				} ) ,
					"oncomplete", (System.Action)( () =>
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
		/// Reverse of Show: fades out over 0.25 s while sliding to 40 below, then disables the
		/// collider and hides the badge. m_IsNewItem is kept, so the badge returns on the next
		/// Show.
		/// </summary>
		public void Hide( bool isAnim )
		{
			iTween.Stop( this.gameObject );

			if ( isAnim )
			{
				Vector3 tmpPos = m_Origin + Vector3.down*40;
				// The row is placed at the origin because the update lerp starts there at value 1.
				this.transform.localPosition = m_Origin;

				iTween.ValueTo( this.gameObject, iTween.Hash(
					"from",       1f,
					"to",         0f,
					"time",       0.25f,
					"easetype",   iTween.EaseType.easeOutQuad,
					"onupdate",   (System.Action<float>)( ( nowValue ) =>
				{
					this.SetAlphaColor( nowValue );
					this.transform.localPosition = tmpPos*(1-nowValue) + m_Origin*nowValue;
				} ),
					"oncomplete", (System.Action)( () =>
					{
						m_Collider.enabled = false;

						m_NewIcon.gameObject.SetActive( false );
					} )
				) );
			}
			else
			{
				this.transform.localPosition = m_Origin;
				m_Collider.enabled = false;

				this.SetAlphaColor( 0 );

				m_NewIcon.gameObject.SetActive( false );
			}
		}

		
		/// <summary>
		/// Forwards this row's id; the view pairs start and end ids to tell a tap from a drag.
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
		/// Plays the tap feedback and clears the new state, so later Shows no longer show the
		/// badge.
		/// </summary>
		public void PlayTouchAnim()
		{
			App.PlaySound( "SELECT" );

			m_Animation.Stop();
			m_Animation.Play( "SelectButton" );

			m_NewIcon.gameObject.SetActive( false );
			m_IsNewItem = false;
		}
	}
}
