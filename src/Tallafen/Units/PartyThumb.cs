/*
 * Shows one party slot, which is either empty (ucId 0, "PlusImage" hint shown, placeholder level)
 * or filled from JSON describing a user's character and unit bonuses. The filled Init computes
 * base, bonus and total attack and HP, and changeParam displays them. A tap must pass a drag check
 * and a 0.3-second repeat guard. It then writes the slot's deck position into the UnitController
 * and switches to the add list for an empty slot or to the detail view for a filled one.
 */
using UnityEngine;
using System;
using Tallafen.Common;
using System.Linq;

namespace Tallafen.Units
{
	public class PartyThumb : EventListener
	{
		[System.Serializable]
		public class PartyThumbInfo
		{
			public int cId;
			public int cIId;
			public int ucId; // user_charas.id
			public int level;
			public int baseAtk;
			public int baseHp;
			public int golemAtk;
			public int golemHp;
			public int atk;
			public int hp;
			public int type;
			public int rarity;

			public int userDeckNumber;
			public int userDeckUnitNumber;
			public int userDeckUnitId;

			public bool selected;
		}
		
		/// <summary>
		/// Minimum seconds between accepted taps. Update counts m_Timer down toward zero each
		/// frame.
		/// </summary>
		private const float m_Interval = 0.3f;
		private float m_Timer = 0.0f;

		[SerializeField] GameObject m_thumb;
		[SerializeField] TextMesh m_lv;

		[SerializeField] exGUIBorder m_partyFrame;
		[SerializeField] exAtlas m_atlas;
		[SerializeField] Sprite m_r_N;
		[SerializeField] Sprite m_r_R;
		[SerializeField] Sprite m_r_S;
		[SerializeField] Sprite m_blank;

		private UnitController m_controller;

		private bool m_isTouched;

		private PartyThumbInfo m_partyThumbInfo = new PartyThumbInfo();
		public PartyThumbInfo partyThumbInfo {
			get { return m_partyThumbInfo; }
		}


		/// <summary>
		/// Only ucId and the two deck numbers are set here, so stats from an earlier fill stay in
		/// PartyThumbInfo.
		/// </summary>
		public void Init( UnitController controller, int unitNumber )
		{
			m_controller = controller;
			
			m_partyThumbInfo.ucId = 0;
			
			m_thumb.GetComponent<CharaBigThumb>().Reset();
            m_lv.text =  m_lv.text = "<color=#777><size=15>Lv.</size> --</color>";
			// キャラクター未編成の案内画像を表示
			GameObject guideImage = m_thumb.transform.FindChild("PlusImage").gameObject;
			guideImage.SetActive(true);
			
			m_partyThumbInfo.userDeckNumber		 = m_controller.selectUserDeckNumber;
			m_partyThumbInfo.userDeckUnitNumber	 = unitNumber;
		}

		public void Init( UnitController controller, int unitNumber, JSONObject userChara, JSONObject userUnits, JSONObject UserDeckunit )
		{
			m_controller = controller;

			JSONObject chara = userChara.GetField("chara");
			m_partyThumbInfo.cIId = (int)chara.GetField("cIId").n;
			m_partyThumbInfo.cId = (int)chara.GetField("id").n;
			m_partyThumbInfo.type = (int)chara.GetField("type").n;
			m_partyThumbInfo.rarity = (int)chara.GetField("r").n;
			m_partyThumbInfo.ucId = (int)userChara.GetField("id").n; // user_charas.id
			m_partyThumbInfo.level = (int)userChara.GetField("lv").n;
			m_partyThumbInfo.baseAtk = (int)userChara.GetField("atk").n;
			m_partyThumbInfo.baseHp = (int)userChara.GetField("hp").n;

			m_partyThumbInfo.userDeckUnitId = (int)UserDeckunit.GetField("id").n;
			m_partyThumbInfo.userDeckNumber     = m_controller.selectUserDeckNumber;
			m_partyThumbInfo.userDeckUnitNumber = unitNumber;
			
			// Takes the first userUnits entry whose type matches the character's type.
			// ElementAt(0) throws if there is no match, so a matching unit must exist.
			JSONObject golemInfo = userUnits.list.ToArray().Where( j => ((JSONObject)j).GetField("type").n == m_partyThumbInfo.type ).ElementAt(0) as JSONObject;
			JSONObject ut = golemInfo.GetField("ut");
			
			// ut atk and hp are percentages, and the int cast truncates. For example, baseAtk 1200
			// with atk 25 gives golemAtk 300 and atk 1500, while baseHp 999 with hp 10 gives 99.9,
			// stored as 99.
			m_partyThumbInfo.golemAtk = (int)( m_partyThumbInfo.baseAtk * ( ut.GetField("atk").n / 100d ) );
			m_partyThumbInfo.golemHp = (int)( m_partyThumbInfo.baseHp * ( ut.GetField("hp").n / 100d ) );
			m_partyThumbInfo.atk = m_partyThumbInfo.baseAtk + m_partyThumbInfo.golemAtk;
			m_partyThumbInfo.hp = m_partyThumbInfo.baseHp + m_partyThumbInfo.golemHp;
			
			// キャラクター未編成の案内画像を非表示
			GameObject guideImage = m_thumb.transform.FindChild("PlusImage").gameObject;
			guideImage.SetActive(false);
			
			m_thumb.GetComponent<CharaBigThumb>().Init(userChara);
			
			m_lv.text = "<size=15>Lv.</size> " + m_partyThumbInfo.level.ToString();
		}

		/// <summary>
		/// Works like the empty-slot Init, but also resets the frame border to "partyFrame0" and
		/// takes the deck number from the caller instead of the controller.
		/// </summary>
		public void reset( UnitController controller, int m_userDeckNumber, int m_userDeckUnitNumber )
		{
			m_controller = controller;
			
			m_partyThumbInfo.ucId = 0;
			
			m_thumb.GetComponent<CharaBigThumb>().Reset();
            m_lv.text = "<color=#777><size=15>Lv.</size> --</color>";

			exSpriteBorder thumbFrame = base.gameObject.GetComponent<exSpriteBorder>();
			thumbFrame.SetBorder(m_partyFrame, m_atlas, m_atlas.GetIndexByName("partyFrame0"));

			// キャラクター未編成の案内画像を表示
			GameObject guideImage = m_thumb.transform.FindChild("PlusImage").gameObject;
			guideImage.SetActive(true);

			m_partyThumbInfo.userDeckNumber		 = m_userDeckNumber;
			m_partyThumbInfo.userDeckUnitNumber	 = m_userDeckUnitNumber;
		}
		
		void Start()
		{
		}
		
		void Update ()
		{
			if( m_Timer > 0f )
			{
				m_Timer -= Time.deltaTime;
			}
		}
     
		/// <summary>
		/// Mode 1 shows totals and hides the Up markers. Mode 2 shows only the bonus part in yellow
		/// and shows the markers. Any other value changes nothing, and the LabelATK and LabelHP
		/// child paths must exist.
		/// </summary>
		public void changeParam( int typeParam ){
			GameObject atk = base.gameObject.transform.FindChild("LabelATK/ValueATK").gameObject;
			GameObject hp = base.gameObject.transform.FindChild("LabelHP/ValueHP").gameObject;
			switch ( typeParam){
			case 1:
				atk.GetComponent<TextMesh>().text = m_partyThumbInfo.atk.ToString();
				hp.GetComponent<TextMesh>().text = m_partyThumbInfo.hp.ToString();

				base.gameObject.transform.FindChild("LabelATK/Up").gameObject.SetActive(false);
				base.gameObject.transform.FindChild("LabelHP/Up").gameObject.SetActive(false);

				break;
			case 2:
				atk.GetComponent<TextMesh>().text = "<color='yellow'>" + m_partyThumbInfo.golemAtk.ToString() + "</color>";
				hp.GetComponent<TextMesh>().text = "<color='yellow'>" + m_partyThumbInfo.golemHp.ToString() + "</color>";

				base.gameObject.transform.FindChild("LabelATK/Up").gameObject.SetActive(true);
				base.gameObject.transform.FindChild("LabelHP/Up").gameObject.SetActive(true);

				break;
			}
		}

		public override void OnTouchStart(EventDispatcher.MousePosition mPos)
		{
			m_isTouched = true;
		}
		
		public override void OnTouchMove(EventDispatcher.MousePosition mPos)
		{
			// A move faster than squared speed 10 counts as a drag and cancels the pending tap, so
			// dragging across the slot does not select it.
			if (10.0f < mPos.sqrSpeed)
			{
				m_isTouched = false;	
			}
		}

		public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
		{
		}
		
		public override void OnTouch(EventDispatcher.MousePosition mPos)
		{
			if (!m_isTouched)
			{
				return;
			}
			
			m_isTouched = false;
			
			// Taps within 0.3 seconds of the last accepted one are dropped, even though the touch
			// flag was already cleared above.
			if( m_Timer > 0f )
			{
				return;
			}
			
			m_Timer = m_Interval;

			m_controller.selectUserDeckNumber				= m_partyThumbInfo.userDeckNumber;
			m_controller.selectUserDeckUnitNumber 			= m_partyThumbInfo.userDeckUnitNumber;
			
			m_controller.beforeUserCharaId = m_partyThumbInfo.ucId;//変更前のcharaId格納
			
			App.PlaySound("UNIT_DECK_CHARA", 1.0f, false);

			// An empty slot opens the list in ADD mode. A filled slot goes straight to DETAIL with
			// CHANGE_DETAIL and returns before the LIST switch.
			if( m_partyThumbInfo.ucId == 0 )
			{
				m_controller.currentListState = UnitController.ListState.ADD;
			}
			else
			{
				m_controller.currentListState = UnitController.ListState.CHANGE_DETAIL;
				
				m_controller.ChangeState(UnitController.UnitState.DETAIL);
				
				return;
			}
			
			m_controller.ChangeState(UnitController.UnitState.LIST);
		}
	}
}
