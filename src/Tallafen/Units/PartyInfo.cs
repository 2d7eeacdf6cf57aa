/*
 * Builds and fills one party's summary card. Init creates seven PartyThumb children named Chara1
 * to Chara7 at fixed x positions, wiring their event handlers to the PartyView. Show then sets the
 * main-deck icon, the name and the border frame, and initialises each thumb from the deck's unit
 * JSON. Init must run first, because Show uses the stored view and finds thumbs by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tallafen.Units{
	public class PartyInfo : MonoBehaviour {
		
		[SerializeField]exSpriteBorder m_bg;
		[SerializeField]GameObject m_mainIcon;
		[SerializeField]GameObject m_deck;
		[SerializeField]TextMesh m_partyName;
		[SerializeField]List<exGUIBorder> m_borders;

		PartyView view;

		/// <summary>
		/// Indexed by deck id minus 1, together with m_borders, so deck ids 1 to 5 have entries.
		/// </summary>
		List<string> borderNameList = new List<string>{
			"FramePartyinfoG",
			"FramePartyinfoB",
			"FramePartyinfoV",
			"FramePartyinfoR",
			"FramePartyinfoY",
		};

		/// <summary>
		/// Seven slots 75 units apart, centred on x 0, all at z -1.
		/// </summary>
		List<Vector3> thumbPosList = new List<Vector3>{
			new Vector3(-225f, 0, -1),
			new Vector3(-150f, 0, -1),
			new Vector3( -75f, 0, -1),
			new Vector3(   0f, 0, -1),
			new Vector3(  75f, 0, -1),
			new Vector3( 150f, 0, -1),
			new Vector3( 225f, 0, -1)
		};

		[Serializable]
		class Prefab {
			public GameObject partyThumb;
		}
		[SerializeField]Prefab m_prefab;

		public string partyName {
			get {return m_partyName.text;}
		}

		public void Init (PartyView view)
		{
			this.view = view;
			for (int i = 0; i < 7; ++i) {
				var thumb = Instantiate(m_prefab.partyThumb) as GameObject;
				thumb.transform.parent = m_deck.transform;
				thumb.name = "Chara" + (i+1);
				thumb.transform.localPosition = thumbPosList[i];

				// Every EventHandler on the thumb reports to the PartyView's object.
				var ehs = thumb.GetComponents<Common.EventHandler>();
				foreach(var eh in ehs){
					eh.controller = view.gameObject;
				}
			}
		}

		public void Show (ArrayList units, JSONObject userDeck) {
			SetMainIcon(userDeck);
			SetName(userDeck);
			SetBgColor(userDeck);
			SetDeck(units);
		}

		public void SetMainIcon(bool flg){
			m_mainIcon.SetActive(flg);
		}

		void SetMainIcon (JSONObject userDeck) {
			// The main icon shows only for the deck whose id equals the controller's
			// userDeckNumber.
			if ((int)userDeck.GetField("id").n == view.Controller.userDeckNumber) {
				m_mainIcon.SetActive(true);
			} else {
				m_mainIcon.SetActive(false);
			}
		}

		public void SetName(string text){
			m_partyName.text = text;
		}
		void SetName(JSONObject userDeck) {
			SetName(userDeck.GetField("nm").str);
		}

		void SetBgColor (JSONObject userDeck) {
			// Example: deck id 3 uses index 2 in both m_borders and borderNameList.
			int num = (int)userDeck.GetField ("id").n-1;
			exGUIBorder border = m_borders[num];
			exAtlas atlas = m_bg.atlas;
			string borderName = borderNameList[num];
			m_bg.SetBorder (border, atlas, atlas.GetIndexByName (borderName));
		}

		// 編成リスト表示
		void SetDeck (ArrayList units) {	
			foreach (JSONObject unit in units) {
				int userCharaId = (int)unit.GetField ("ucId").n;
				int unitDropNumber = (int)unit.GetField ("uNo").n;
				// The 1-based uNo matches the Chara1 to Chara7 names given in Init.
				GameObject thumbObject = m_deck.transform.FindChild ("Chara"+unitDropNumber).gameObject;
				PartyThumb thumb = thumbObject.GetComponent<PartyThumb>();

				if (userCharaId == 0) {	// プラスボタン用の初期化
					thumb.Init (view.Controller, unitDropNumber);
				} else {	// キャラ編成が存在する場合の初期化
                    // Takes the first user character with the matching id. ElementAt(0) throws if
                    // none matches.
                    var userChara = (from js in view.jsonUserCharas.list.ToArray()
                                     where ((JSONObject)js).GetField("id").n == userCharaId
                                     select js).ElementAt(0);

					thumb.Init (view.Controller, unitDropNumber, (JSONObject)userChara, view.jsonUserUnits, unit);
				}
			}
		}

		// ボタン無効有効化（プラスボタンは対象外）
		public void SetColliderEnableWithoutPlus(bool bEnable)
		{
			// Walks the first seven children of m_deck, which are the thumbs Init created, in
			// order.
			for(int i =0; i < 7; ++i){
				GameObject obj = m_deck.transform.GetChild(i).gameObject;
				if( obj==null ) continue;

				var thumb = obj.GetComponent<PartyThumb>();
				if( thumb==null ) continue;

				// Only filled thumbs are toggled; plus buttons keep their collider state.
				if( thumb.partyThumbInfo.ucId>0 ){
					thumb.transform.GetComponent<BoxCollider2D>().enabled = bEnable;
				}
			}
		}

		public GameObject GetFirstPlusObject()
		{
			GameObject retObj = null;
			for(int i =0; i < 7; ++i){
				GameObject obj = m_deck.transform.GetChild(i).gameObject;
				if( obj==null ) continue;

				var thumb = obj.GetComponent<PartyThumb>();
				if( thumb==null ) continue;

				// Returns the first empty slot in child order, or null when all seven are filled.
				if( thumb.partyThumbInfo.ucId<=0 ){
					retObj = thumb.gameObject;
					break;
				}
			}
			return retObj;
		}
	}
}
