/*
 * Shows one unit in the combine confirmation popup: body image, HP gauge, type icon, rarity stars,
 * and friend and reserve markers. It also drives the unit's button in step with itself. Init fills
 * everything from a Unit and Reset hides and clears it. OnSelect, OnDeSelect and Mask change the
 * selection and dimming, and each forwards to the button. The unit picked while the popup's
 * CurrentCount is 0 becomes the base, which is never masked and only deselects when CurrentCount
 * is 1. A unit that is not in the field cannot become the base.
 */
namespace Tallafen.Battle
{
	using UnityEngine;
	using System.Collections.Generic; 

	// 合成確認用：キャラサムネイル
	public class BattleUICombinePopup_CharaThumb : MonoBehaviour
	{
		[SerializeField] GameObject m_CharaImage;
		[SerializeField] SpriteRenderer m_IconFriend;
		[SerializeField] SpriteRenderer m_Icon;
		[SerializeField] SpriteRenderer m_Mask;
		[SerializeField] Transform m_RarityStarField;
		[SerializeField] Sprite m_RarityStarSprite;
		[SerializeField] Transform m_GaugeField;
		[SerializeField] exSpriteBorder m_GaugeBg;
		[SerializeField] exSpriteBorder m_GaugeOwn;
		[SerializeField] exSpriteBorder m_GaugeHelpUser;

		[SerializeField] BattleUICombinePopup_CharaButton	m_CharaButton;

		[SerializeField] GameObject m_WakuBase;
		[SerializeField] GameObject m_WakuHikae;
		[SerializeField] GameObject m_TextHikae;

		/// <summary>
		/// Set by OnSelect and cleared by OnDeSelect and Reset. IsSelect also requires a bound
		/// unit.
		/// </summary>
		public bool			m_IsSeleted = false;
		/// <summary>
		/// Mirrors !inField from Init. OnSelect refuses such a unit as the base.
		/// </summary>
		bool			m_IsHikae = false;
		public SpriteRenderer getMask()
		{
			return m_Mask;
		}

		public bool IsHikae
		{
			get { return m_IsHikae; }
			set { m_IsHikae = value; }
		}
		/// <summary>
		/// Either the own gauge or the helper gauge, chosen in Init by isFriend. UpdateCharaHp
		/// resizes whichever was chosen.
		/// </summary>
		private exSpriteBorder m_CurrentGauge;
		private bool m_IsBaseUnit = false;

		public Unit CurrentUnit { get; private set; }

		private GameObject m_SelectedBaseCharaEffect;

		private List<SpriteRenderer> m_RarityStarts = new List<SpriteRenderer>();

		public bool IsBaseUnit {
			get{ return m_IsBaseUnit; }
			set{ m_IsBaseUnit = value; }
		}
		/// <summary>
		/// Same naming rule as the button effects, keyed by CurrentUnit.type, so this needs a bound
		/// unit.
		/// </summary>
		public GameObject SelectedBaseCharaEffect	{ get { return Singleton<BattleController>.I.IsPvp? Util.GetResourceGameObject( ref m_SelectedBaseCharaEffect, "CombineEffect/PvP_BattleUICombinePopup_BaseChara_"+ (int)CurrentUnit.type,	transform ) : 
																									 Util.GetResourceGameObject( ref m_SelectedBaseCharaEffect, "CombineEffect/BattleUICombinePopup_BaseChara_"+ (int)CurrentUnit.type,	transform ); }}
		//----------------------------------------------------------------------------
		// 初期化
		// ・各パラメータを設定する
		//----------------------------------------------------------------------------
		public void Init( ref Unit u, bool isBase )
		{
			CurrentUnit	= u;
			m_IsBaseUnit= isBase;

			m_CharaButton.Init( u, isBase );
			// Mask disables this collider, so it is turned back on here.
			m_CharaImage.collider.enabled = true;

			m_GaugeField.gameObject.SetActive( true );
			// Only isFriend equal to 1 counts as a friend, both for the gauge choice and for the
			// friend icon.
			if (u.isFriend == 1)
			{
				m_CurrentGauge = m_GaugeHelpUser;
				m_GaugeOwn.gameObject.SetActive( false );
				m_GaugeHelpUser.gameObject.SetActive( true );
			}
			else
			{
				m_CurrentGauge = m_GaugeOwn;
				m_GaugeOwn.gameObject.SetActive( true );
				m_GaugeHelpUser.gameObject.SetActive( false );
			}
				
			// ゲージ
			m_GaugeBg.width = Mathf.Clamp( (float)( u.maxHp ) / u.maxHpBase * 100f + 5f, 0f, 105f );
			// The fill is the hp fraction of the background width minus 5, clamped to 0..100. For
			// example, hp 50 of 100 with a background of 105 gives 47.5.
			m_CurrentGauge.width = Mathf.Clamp( (float)( u.hp ) / u.maxHp * m_GaugeBg.width - 5f, 0f, 100f );

			// B Unit画像登録
			Singleton<BattlePackTextureManager>.I.SetTexture( "bu:" + u.charaImageId, m_CharaImage );
			m_CharaImage.renderer.material.shader = Shader.Find( "Mobile/Particles/Alpha Blended" );
			m_CharaImage.gameObject.SetActive( true );

			// マスク
			m_Mask.gameObject.SetActive( false );

			// フレンド
			m_IconFriend.gameObject.SetActive( u.isFriend == 1 );

			// キャラアイコン
			m_Icon.sprite = Tallafen.Common.UnitType.GetInstance().GetSprite( (int)u.type, (int)u.rarity );

			// レアリティ
			foreach( SpriteRenderer sr in m_RarityStarts )
				Destroy( sr.gameObject );
			// Old stars are destroyed first so that calling Init again does not stack them.
			m_RarityStarts.Clear();

			// One star per full 10 rarity points, by integer division: rarity 35 gives 3 stars,
			// and anything below 10 gives none.
			int size = (int)u.rarity / 10;
			for( int i = 0 ; i < size; i++ )
			{
				GameObject go = new GameObject( "RarityStar" + (i + 1) );
				SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
				sr.sprite = m_RarityStarSprite;
				sr.transform.parent = m_RarityStarField;
				sr.transform.localPosition = Vector3.zero;
				// Each star steps 20 units to the left at half scale, so star i sits at x = -20 *
				// i.
				Tallafen.Common.TransformWrapper.SetLocalPositionX( sr.transform, i * -20f );
				sr.transform.localScale = Vector3.one * 0.5f;

				m_RarityStarts.Add( sr );
			}

			// レアリティのレイヤー指定
			Util.ChangeLayersRecursively( m_RarityStarField, "PopUp" );

			// 囲い
			m_WakuBase.SetActive( false );
			// The reserve frame shows for units not in the field; the reserve text is also set,
			// but only in PvP.
			m_WakuHikae.SetActive( !u.inField );
			if( Singleton<BattleController>.I.IsPvp )
				m_TextHikae.SetActive( !u.inField );
			m_IsHikae = !u.inField;
		}

		#region 選択用メソッド
		// 選択
		public bool OnSelect()
		{
			if( Singleton<BattleController>.I.uiCombinePopup.CurrentCount == 0 )
			{
				// A reserve unit cannot be the base; this returns false and changes nothing.
				if( m_IsHikae ) return false;
				m_IsBaseUnit = true;

				// ベースキャラ演出
				m_WakuBase.SetActive( true );

				Tallafen.Common.TransformWrapper.SetLocalPositionZ( this.SelectedBaseCharaEffect.transform, -8f );
				this.SelectedBaseCharaEffect.gameObject.SetActive( true );

				// The minimap focuses on the base unit, and OnDeSelect returns it to idle.
				Singleton<BattleController>.I.uiMain.MiniMap.FocusCharaThumb( CurrentUnit );
			}
			else
			{
				this.SelectedBaseCharaEffect.gameObject.SetActive( false );
			}
			m_IsSeleted = true;

			m_CharaButton.OnSelect();
			return true;
		}
	
		// 選択解除
		public bool OnDeSelect()
		{
			// Same rule as the button. This returns false when a base unit stays selected.
			if( !m_IsBaseUnit || Singleton<BattleController>.I.uiCombinePopup.CurrentCount == 1 )
			{
				if( m_IsBaseUnit )
				{
					Singleton<BattleController>.I.uiMain.MiniMap.IdleCharaThumb( CurrentUnit );
				}

				m_IsSeleted    = false;
				m_IsBaseUnit = false;
				transform.localScale = Vector3.one;

				m_WakuBase.SetActive( false );

				m_CharaButton.OnDeSelect();

				this.SelectedBaseCharaEffect.gameObject.SetActive( false );
				return true;
			}
			return false;
		}
		
		// マスク
		public void Mask( bool on )
		{
			// ベースキャラ
			if( m_IsBaseUnit ) return;

			if( on )
			{
				m_Mask.gameObject.SetActive( true );
			}
			else
			{
				m_Mask.gameObject.SetActive( false );
			}

			// In PvP, the reserve text follows the mask state.
			if( IsHikae )
			{
				if( Singleton<BattleController>.I.IsPvp )
				{
					if( on )
					{
						m_TextHikae.SetActive( true );
					}
					else
					{
						m_TextHikae.SetActive( false );
					}
				}
			}

			foreach( SpriteRenderer sr in m_RarityStarts )
			{
				// Multiplying white by the factor scales all four channels, so the alpha drops to
				// about 0.698 too.
				if( on )	sr.color = Color.white * 0.69803923f;
				else		sr.color = Color.white;
			}

			if( on )	
			{
				m_IconFriend.color	= Color.white * 0.69803923f;
				m_Icon.color		= Color.white * 0.69803923f;
			}
			else
			{
				m_IconFriend.color	= Color.white;
				m_Icon.color		= Color.white;
			}

			m_CharaButton.OnMask( on );

			// Masked thumbnails lose their image collider and cannot be picked.
			m_CharaImage.collider.enabled= !on;
		}

		// リセット
		public void Reset()
		{
			m_GaugeField.gameObject.SetActive( false );

			m_CharaImage.gameObject.SetActive( false );
			m_IconFriend.gameObject.SetActive( false );
			m_Mask.gameObject.SetActive( false );
			m_WakuBase.SetActive( false );
			m_WakuHikae.SetActive( false );
			if( m_SelectedBaseCharaEffect != null )
			{
				Destroy( m_SelectedBaseCharaEffect );
				m_SelectedBaseCharaEffect = null;
			}
			m_IsBaseUnit = false;
			if( Singleton<BattleController>.I.IsPvp )
				m_TextHikae.SetActive( false );
			// Clearing the unit makes IsSelect false. Init must run again before selection,
			// because the effect property reads CurrentUnit.type.
			CurrentUnit = null;
			m_IsSeleted = false;

			m_Icon.sprite = null;

			m_CharaButton.Reset();

			foreach( SpriteRenderer sr in m_RarityStarts )
				Destroy( sr.gameObject );
			m_RarityStarts.Clear();
		}

		// 選択されているか
		public bool IsSelect()
		{
			return m_IsSeleted && CurrentUnit != null;
		}

		// キャラクターのHPを更新する
		public void UpdateCharaHp( ref Unit u )
		{
			// Reuses the gauge and background width from Init, so Init must run first. Only hp and
			// maxHp come from the unit passed here.
			m_CurrentGauge.width = Mathf.Clamp( (float)( u.hp ) / u.maxHp * m_GaugeBg.width - 5f, 0f, 100f );
		}
		#endregion

		public void setPvpWhiteButton()
		{
			m_CharaButton.setPvpWhiteButton();
		}

		/// <summary>
		/// Forwards to the button's blank-sprite setter.
		/// </summary>
		public void setPvpBlinkButton()
		{
			m_CharaButton.setPvpBlankButton();
		}
	}
}
