/*
 * Animates the popup's magic circle. Init dims it and stops its rotation. OnSelect shows a glow in
 * front of a given position and fades the circle to full white over 0.5 seconds, and OnDeSelect
 * hides the glow and fades it back. Update spins the circle by the set speed every frame.
 */
namespace Tallafen.Battle
{
	using UnityEngine;

	// 合成確認用：魔方陣
	public class BattleUICombinePopup_MagicCircle : MonoBehaviour
	{
		[SerializeField] SpriteRenderer m_MagicCircle1;
		/// <summary>
		/// Degrees about Z added once per frame, so the spin rate follows the frame rate. Init sets
		/// it to 0.
		/// </summary>
		[SerializeField] float m_RotationSpeed;

		private GameObject m_SelectedEffect;

		/// <summary>
		/// The multiplication also lowers the alpha to about 0.698.
		/// </summary>
		private readonly Color MagicMaskColor = Color.white * 0.69803923f;
		private readonly Color MagicColor	  = Color.white;

		public GameObject SelectedEffect	{ get { return Singleton<BattleController>.I.IsPvp? Util.GetResourceGameObject( ref m_SelectedEffect, "CombineEffect/PvP_BattleUICombinePopup_MagicCircle", transform ) : 
																								Util.GetResourceGameObject( ref m_SelectedEffect, "CombineEffect/BattleUICombinePopup_MagicCircle", transform ); }}
	
		// 初期化
		public void Init()
		{
			// Only hides an effect that already exists, so Init does not load it.
			if( m_SelectedEffect != null ) SelectedEffect.gameObject.SetActive( false );
			m_MagicCircle1.color= MagicMaskColor;
			m_RotationSpeed = 0f;
		}

		#region 選択用メソッド
		// 選択
		public void OnSelect( Vector3 pos )
		{
			// Stops any running fade on this object so that two fades never overlap.
			iTween.Stop( gameObject );

			// The glow is placed at the given world position, moved 100 lower on Z.
			Tallafen.Common.TransformWrapper.SetPosition( this.SelectedEffect.transform, pos.x, pos.y, pos.z - 100f );
			this.SelectedEffect.gameObject.SetActive( true );

			// Always starts from 0.698, so interrupting a fade-out makes the colour jump to that
			// value first.
			iTween.ValueTo( this.gameObject, iTween.Hash( "from",	0.69803923f,
														 "to",		1f,
														 "time",	0.5f,
														 "easetype",iTween.EaseType.linear,
														 "onupdate",(System.Action<float>)((val) => { m_MagicCircle1.color = Color.white * val; }) ) );
		}
	
		// 選択解除
		public void OnDeSelect()
		{
			this.SelectedEffect.gameObject.SetActive( false );

			iTween.Stop( gameObject );

			// Always starts from 1, mirroring OnSelect, even if the fade-in had not finished.
			iTween.ValueTo(  this.gameObject, iTween.Hash( "from",	1f,
															"to",	0.69803923f,
															"time",	0.5f,
															"easetype",iTween.EaseType.linear,
															"onupdate",(System.Action<float>)((val) => { m_MagicCircle1.color = Color.white * val; }) ) );
		}

		public void SetRotateSpeed( float speed )
		{
			m_RotationSpeed = speed;
		}

		void Update()
		{
			m_MagicCircle1.transform.Rotate( 0f, 0f, m_RotationSpeed );
		}
		#endregion
	}
}
