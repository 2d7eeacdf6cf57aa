/*
 * Shows one party slot in the rotating carousel: either a character's body sprite, or a plus mark
 * when the slot is empty. The two Init overloads fill PartyThumbInfo from the deck JSON, or reset
 * it to the empty state. Update tints the sprites by depth every frame. A tap counts only if it
 * starts on the body and does not drift. It then writes this slot's deck, slot and character ids
 * into the shared UnitController and switches that controller's state. A 0.3 second timer drops
 * repeated taps.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Tallafen.Units
{
	public class CharaBody : Common.EventListener
	{
		[Serializable]
		public class PartyThumbInfo {
			public int cId;
			public int cIId;
			public int ucId;
			public int level;
			public int maxlevel;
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
		};
		// helper variable
		const float m_Interval = 0.3f;
		/// <summary>
		/// Counts down in Update. OnTouch sets it to m_Interval and ignores taps while it is still
		/// positive.
		/// </summary>
		float m_Timer = 0f;

		PartyThumbInfo m_partyThumbInfo = new PartyThumbInfo ();
		public PartyThumbInfo partyThumbInfo {
			get {
				return m_partyThumbInfo;
			}
		}
		UnitController m_controller;
		[SerializeField]SpriteRenderer m_bodyImage;
		/// <summary>
		/// Captured in Start from the sprite assigned in the scene, so the empty-slot Init can
		/// restore it later. If Init runs before Start, it assigns null.
		/// </summary>
		Sprite m_blankBodySprite;
		[SerializeField]SpriteRenderer m_plusMark;
		bool m_isTouched;

		public float maxAlpha;
		public float minAlpha;

		public float maxBlack;
		public float minBlack;

		public void Start () {
			m_blankBodySprite = m_bodyImage.sprite;
		}

		public void Init (UnitController controller, int unitNumber)
		{
			m_controller = controller;
			// A ucId of 0 marks the slot as empty. OnTouch, CharaStatusManager and
			// CharaBodyManager.SetNoTouchWithoutPlus all branch on it.
			m_partyThumbInfo.ucId = 0;
			m_partyThumbInfo.userDeckNumber = m_controller.selectUserDeckNumber;
			m_partyThumbInfo.userDeckUnitNumber = unitNumber;
			m_bodyImage.sprite = m_blankBodySprite;
			Common.TransformWrapper.SetLocalPositionY (m_bodyImage.transform, 0f);
			m_plusMark.gameObject.SetActive (true);
		}

		public void Init (UnitController controller, int unitNumber,
			JSONObject userChara, JSONObject userUnits, JSONObject UserDeckunit)
		{
            m_controller = controller;

            JSONObject chara = userChara.GetField("chara");
            this.m_partyThumbInfo.cIId = (int)chara.GetField("cIId").n;
            this.m_partyThumbInfo.cId = (int)chara.GetField("id").n;
            this.m_partyThumbInfo.type = (int)chara.GetField("type").n;
            this.m_partyThumbInfo.rarity = (int)chara.GetField("r").n;
            
            this.m_partyThumbInfo.ucId = (int)userChara.GetField("id").n;
            this.m_partyThumbInfo.level = (int)userChara.GetField("lv").n;
            this.m_partyThumbInfo.maxlevel = (int)userChara.GetField("maxLv").n;
            this.m_partyThumbInfo.baseAtk = (int)userChara.GetField("atk").n;
            this.m_partyThumbInfo.baseHp = (int)userChara.GetField("hp").n;

            this.m_partyThumbInfo.userDeckUnitId = (int)UserDeckunit.GetField("id").n;
            this.m_partyThumbInfo.userDeckNumber = m_controller.selectUserDeckNumber;
            this.m_partyThumbInfo.userDeckUnitNumber = unitNumber;

            // Picks the first user unit whose type equals the character's type. ElementAt(0)
            // throws if no unit matches.
            var matchedUserUtTemp = from j in userUnits.list.ToArray()
                                    where ((JSONObject)j).GetField("type").n == this.m_partyThumbInfo.type
                                    select j;
            var mathchedUserUt = matchedUserUtTemp.ElementAt(0);
            JSONObject ut = ((JSONObject)mathchedUserUt).GetField("ut");

            // The matched unit's atk and hp are percentages of the base, added in as PartyThumb does.
            this.m_partyThumbInfo.golemAtk = (int)(this.m_partyThumbInfo.baseAtk * (ut.GetField("atk").n / 100d));
            this.m_partyThumbInfo.golemHp = (int)(this.m_partyThumbInfo.baseHp * (ut.GetField("hp").n / 100d));
            this.m_partyThumbInfo.atk = this.m_partyThumbInfo.baseAtk + this.m_partyThumbInfo.golemAtk;
            this.m_partyThumbInfo.hp = this.m_partyThumbInfo.baseHp + this.m_partyThumbInfo.golemHp;

			Sprite charaBody = Common.CharaManager.I.GetCharaBodySprite (m_partyThumbInfo.cIId);
            m_bodyImage.sprite = charaBody;
			// Offsets by half the texture height so the sprite's bottom edge sits at y -215. For
			// example, a 300 pixel high sprite ends up at y -65.
			Common.TransformWrapper.SetLocalPositionY (m_bodyImage.transform, -215f+charaBody.textureRect.height/2f);
			m_plusMark.gameObject.SetActive (false);
		}

		/// <summary>
		/// Depth z is clamped to [-400, 400] and mapped to t in [0, 1]. z=-400 gives maxColor,
		/// z=400 gives minColor, and z=0 gives their midpoint. Each black value darkens all three
		/// channels by that amount.
		/// </summary>
		void Update () {
			if (m_Timer > 0) m_Timer -= Time.deltaTime;
			float minZ = -400f;
			float maxZ = 400f;
			float z = this.transform.localPosition.z;
			z = Mathf.Clamp (z, minZ, maxZ);
			var maxColor = new Color (1f-minBlack, 1f-minBlack, 1f-minBlack, maxAlpha);
			var minColor = new Color (1f-maxBlack, 1f-maxBlack, 1f-maxBlack, minAlpha);
			float t = (z-minZ) / (maxZ-minZ);
			m_bodyImage.color = t*minColor + (1-t)*maxColor;
			m_plusMark.color = t*minColor + (1-t)*maxColor;
		}

		bool m_NoTouch;
		public bool NoTouch {
			get { return m_NoTouch; }
			set {	m_NoTouch = value; }
		}
		public override void OnTouchStart(Common.EventDispatcher.MousePosition mPos)
		{
			m_isTouched = true;
		}
		public override void OnTouchMove (Common.EventDispatcher.MousePosition mPos)
		{
			// A move whose squared step exceeds 5 (about 2.24 units) cancels the pending tap, so
			// swiping the carousel does not select a slot.
			if ((mPos.raw.current - mPos.raw.latest).sqrMagnitude > 5) {
				m_isTouched = false;
			}
		}
		public override void OnTouchEnd (Common.EventDispatcher.MousePosition mPos)
		{
		}

		public override void OnTouch (Common.EventDispatcher.MousePosition mPos)
		{
            if (m_NoTouch) return;
			// Acts only after OnTouchStart with no cancelling move. Clearing the flag here makes
			// one press yield at most one selection.
			if (!m_isTouched)
				return;
			m_isTouched = false;

			// 複数タッチ対策
			if (m_Timer > 0) return ;
			m_Timer = m_Interval;

			// The controller's selection fields are written before either ChangeState call below.
			m_controller.selectUserDeckNumber = m_partyThumbInfo.userDeckNumber;
			m_controller.selectUserDeckUnitNumber = m_partyThumbInfo.userDeckUnitNumber;
			m_controller.beforeUserCharaId = m_partyThumbInfo.ucId;
			App.PlaySound ("UNIT_DECK_CHARA", 1f, false);
			// An empty slot opens the list in ADD mode. A filled slot opens the detail view and
			// returns early, skipping the LIST change.
			if(m_partyThumbInfo.ucId == 0) {
				// 編成確認（ユニット選択）に遷移
				m_controller.currentListState = UnitController.ListState.ADD;
			} else {
				// 詳細画面に遷移
				m_controller.currentListState = UnitController.ListState.CHANGE_DETAIL;
				m_controller.ChangeState (UnitController.UnitState.DETAIL);
				return;
			}
			m_controller.ChangeState (UnitController.UnitState.LIST);
		}
	}
}
