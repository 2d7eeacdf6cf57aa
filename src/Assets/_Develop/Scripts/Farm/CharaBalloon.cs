/*
 * Drives a character info balloon whose fields are all set in Init, so Init must run before
 * anything else. Setters pass names, greetings and stats to TextMesh children, the child
 * CharaBalloonInfo and the child CharaRarity. Show resets alpha to 0 and plays the
 * "CharaBalloonShow" clip. OnShowAnimEvent then tweens alpha from 0 to 1 over 0.2 s. Hide either
 * snaps everything to alpha 0 or tweens from the frame's current alpha down to 0. Every fade goes
 * through SetAlphaColor.
 */
using UnityEngine;


namespace Tallafen.Farm
{
	public class CharaBalloon : MonoBehaviour
	{
		private exSpriteBorder  m_Frame;
		
		private TextMesh        m_CharaName;

		private CharaBalloonInfo m_Info;
		private CharaRarity      m_Rarity;

		private TextMesh        m_Greets;
		
		private exSprite        m_Arrow;
		private Transform       m_ArrowTrans;
		
		/// <summary>
		/// Children are found by fixed names under this transform. The closing Hide(false) leaves
		/// the balloon fully transparent, with no tween, until Show is called.
		/// </summary>
		public void Init(Camera camera)
		{
			m_Frame			= GetComponent<exSpriteBorder>();
			
			m_CharaName		= transform.FindChild("CharaName").GetComponent<TextMesh>();
			m_CharaName.text= string.Empty;

			m_Info			= transform.FindChild("ParamInfo").GetComponent<CharaBalloonInfo>();
			m_Info.Init();

			m_Rarity 		= transform.FindChild("Rarity").GetComponent<CharaRarity>();
			m_Rarity.Init(camera);
			
			m_Greets		= transform.FindChild("Greets").GetComponent<TextMesh>();
			m_Greets.text	= string.Empty;

			m_ArrowTrans	= transform.FindChild("Arrow");
			m_Arrow			= m_ArrowTrans.FindChild("Image").GetComponent<exSprite>();

			Hide(false);
		}
		
		public void Show()
		{
			// Stopping the tween first keeps a pending hide fade from lowering alpha after the
			// show has started.
			iTween.Stop(gameObject);
			animation.Stop();

			SetAlphaColor(0); 
			// Alpha stays 0 here. The visible fade-in is done by OnShowAnimEvent.
			animation.Play("CharaBalloonShow");
		}

		// isAnim:非表示演出する場合
		public void Hide(bool isAnim)
		{
			iTween.Stop(gameObject);
			animation.Stop();

			if (isAnim)
			{
				HideAnim();
			}
			else
			{
				// Without animation the rarity is cleared at once too. The animated path leaves it
				// to m_Rarity.Hide.
				SetAlphaColor(0f);
				m_Rarity.SetAlphaColor(0f);
			}
		}

		private void HideAnim()
		{
			m_Rarity.Hide();
			
			iTween.Stop(gameObject);
			
			// Starting from the frame's current alpha lets a hide that interrupts a half-finished
			// fade-in continue smoothly, for example from 0.6 down to 0, instead of jumping.
			float fromValue = m_Frame.color.a;
			
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", fromValue,
				"to", 0f,
				"time", 0.2f,
				"easetype", iTween.EaseType.easeOutCubic,
				"onupdate", (System.Action<float>)((nowValue) =>
				{
					SetAlphaColor(nowValue);
				})
				) );
		}
		
		public void SetArrowPosition(float x)
		{
			// Only world x moves, so the arrow keeps its height and depth.
			m_ArrowTrans.position = new Vector3(x, m_ArrowTrans.position.y, m_ArrowTrans.position.z);
		}

		// 挨拶文言更新
		public void SetGreets(string str)
		{
			m_Greets.text = str;
		}

		// キャラ名更新
		public void SetCharaName(string charaName)
		{
			m_CharaName.text = charaName;
		}

		// レベル
		public void SetLevel(int level)
		{
			m_Info.SetLevel(level);
		}
		
		public void SetHp(int hp)
		{
			m_Info.SetHp(hp);
		}

		public void SetAtk(int atk)
		{
			m_Info.SetAtk(atk);
		}

		// レアリティ
		public void SetRarity(int rarity)
		{
			m_Rarity.SetRarity(rarity);
		}

		public void SetUnitType(FooterChara.UnitType type)
		{
			m_Info.SetUnitType(type);
		}
		
		private void SetAlphaColor(float alpha)
		{
			// RGB is copied unchanged, so tinting set elsewhere survives every fade.
			m_Frame.color       = new Color(m_Frame.color.r      , m_Frame.color.g      , m_Frame.color.b      , alpha);
			m_CharaName.color   = new Color(m_CharaName.color.r  , m_CharaName.color.g  , m_CharaName.color.b  , alpha);
			m_Greets.color      = new Color(m_Greets.color.r     , m_Greets.color.g     , m_Greets.color.b     , alpha);
			m_Arrow.color       = new Color(m_Arrow.color.r      , m_Arrow.color.g      , m_Arrow.color.b      , alpha);

			m_Info.SetAlphaColor(alpha);
		}
		
		public void OnShowAnimEvent()
		{
			iTween.Stop(gameObject);
			
			// Resetting to 0 before the tween means a repeated event restarts the fade from
			// transparent.
			SetAlphaColor(0);
			
			m_Rarity.Show();
			
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", 0f,
				"to", 1f,
				"time", 0.2f,
				"easetype", iTween.EaseType.easeOutCubic,
				"onupdate", (System.Action<float>)((nowValue) =>
				{
					SetAlphaColor(nowValue);
				})
				) );
		}
		
	}
}
