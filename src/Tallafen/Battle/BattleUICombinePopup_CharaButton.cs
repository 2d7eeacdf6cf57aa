/*
 * Drives the sprites, hit collider and selection effects of one unit's button in the combine
 * confirmation popup. Init binds a unit and shows the off sprite, and OnSelect and OnDeSelect swap
 * the sprites and show or hide two effect objects. OnMask only toggles the collider, and Reset
 * clears the sprites, destroys the effects and disables the collider. Whether a selection is the
 * base is read from the popup's CurrentCount when the call happens.
 */
namespace Tallafen.Battle
{
	using UnityEngine;

	// 合成確認用：キャラボタン
	public class BattleUICombinePopup_CharaButton : MonoBehaviour
	{
		[SerializeField] SpriteRenderer m_ButtonBaseImage;
		[SerializeField] Sprite m_ButtonBaseOn;
		[SerializeField] Sprite m_ButtonBaseOff;

		[SerializeField] SpriteRenderer m_ButtonImage;
		[SerializeField] Sprite m_ButtonOn;
		[SerializeField] Sprite m_ButtonOnBase;
		[SerializeField] Sprite m_ButtonOff;
		[SerializeField] Sprite m_ButtonBlank;

		private GameObject m_SelectedEffect;
		private GameObject m_SelectedLineEffect;

		/// <summary>
		/// Read by both effect properties for the resource name, so Init must run before either is
		/// used.
		/// </summary>
		private Unit m_Unit;
		/// <summary>
		/// Set by Init or by a selection made while CurrentCount is 0; while it is true, masking
		/// leaves the collider alone.
		/// </summary>
		private bool m_IsBaseUnit = false;

		/// <summary>
		/// The name gets a PvP_ prefix in PvP battles and ends with the unit type as an integer;
		/// for example, type 3 outside PvP gives CombineEffect/BattleUICombinePopup_CharaThumb_3.
		/// </summary>
		public GameObject SelectedEffect	{ get { return Singleton<BattleController>.I.IsPvp? Util.GetResourceGameObject( ref m_SelectedEffect, "CombineEffect/PvP_BattleUICombinePopup_CharaThumb_"+ (int)m_Unit.type,	transform ) : 
																							   Util.GetResourceGameObject( ref m_SelectedEffect, "CombineEffect/BattleUICombinePopup_CharaThumb_"+ (int)m_Unit.type,	transform ); }}
		public GameObject SelectedLineEffect{ get { return Singleton<BattleController>.I.IsPvp? Util.GetResourceGameObject( ref m_SelectedLineEffect, "CombineEffect/PvP_BattleUICombinePopup_CharaThumb_Line_"+ (int)m_Unit.type,	transform ) : 
																							   Util.GetResourceGameObject( ref m_SelectedLineEffect, "CombineEffect/BattleUICombinePopup_CharaThumb_Line_"+ (int)m_Unit.type,	transform ); }}
		
		// 初期化
		public void Init( Unit u, bool isBase )
		{
			m_Unit		= u;
			m_IsBaseUnit	= isBase;
			// Reset disables this collider, so Init has to turn it back on.
			m_ButtonImage.collider.enabled = true;
			m_ButtonImage.sprite = m_ButtonOff;

			setPvpWhiteButton();
		}

		#region 選択用メソッド
		// 選択
		public void OnSelect()
		{
			m_ButtonBaseImage.sprite = m_ButtonBaseOn;
			// With nothing counted yet, this pick becomes the base and gets its own sprite.
			if( Singleton<BattleController>.I.uiCombinePopup.CurrentCount == 0 )
			{
				m_ButtonImage.sprite	= m_ButtonOnBase;
				m_IsBaseUnit = true;
			}
			else
				m_ButtonImage.sprite	= m_ButtonOn;

			// The two effects go at different local depths, -100 for the thumb effect and -50 for
			// the line.
			Tallafen.Common.TransformWrapper.SetLocalPositionZ( SelectedEffect.transform, -100f );
			SelectedEffect.gameObject.SetActive( true );

			Tallafen.Common.TransformWrapper.SetLocalPositionZ( SelectedLineEffect.transform, -50f );
			SelectedLineEffect.gameObject.SetActive( true );
		}
	
		// 選択解除
		public void OnDeSelect()
		{
			// A non-base button always clears. A base button clears only when CurrentCount is
			// exactly 1; otherwise the call does nothing.
			if( !m_IsBaseUnit || Singleton<BattleController>.I.uiCombinePopup.CurrentCount == 1 )
			{
				m_ButtonBaseImage.sprite = m_ButtonBaseOff;
				m_ButtonImage.sprite	= m_ButtonOff;
				m_IsBaseUnit = false;
				SelectedEffect.gameObject.SetActive( false );
				SelectedLineEffect.gameObject.SetActive( false );
			}
		}

		// マスク
		public void OnMask( bool on )
		{
			// The base unit's collider is never disabled here.
			if( m_IsBaseUnit ) return;

			if( on )	m_ButtonImage.collider.enabled = false;
			else		m_ButtonImage.collider.enabled = true;
		}

		// リセット
		public void Reset()
		{
			// The sprite is nulled rather than set to off; Init sets it again.
			m_ButtonImage.sprite = null;
			m_ButtonBaseImage.sprite = m_ButtonBaseOff;

			Util.DestroyResourceGameObject( m_SelectedEffect );
			m_SelectedEffect = null;

			Util.DestroyResourceGameObject( m_SelectedLineEffect );
			m_SelectedLineEffect = null;

			m_ButtonImage.collider.enabled = false;
		}

		#endregion
		/// <summary>
		/// These set the button face to the off sprite or the blank sprite. The thumbnail forwards
		/// its PvP calls here.
		/// </summary>
		public void setPvpWhiteButton()
		{
			m_ButtonImage.sprite = m_ButtonOff;
		}

		public void setPvpBlankButton()
		{
			m_ButtonImage.sprite = m_ButtonBlank;
		}
	}
}
