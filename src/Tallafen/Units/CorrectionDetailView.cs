/*
 * Shows a detail page for one selected character from a correction list and lets the user step to
 * the previous or next character with buttons or a horizontal swipe. Each show builds a fresh
 * character image object, then fills the title, description, voice actor, unit type sprites and
 * rarity stars. Navigation searches the list view's sorted characters by cId relative to
 * m_SelectedCID. When the current page has no neighbour, it asks the list for an adjacent page,
 * switches to it, and searches again. A switch hides the content in the swipe direction, then
 * after 0.35 seconds destroys the old image object, unloads unused assets and shows the new
 * character.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;

namespace Tallafen.Units {
    public class CorrectionDetailView : ViewBase<UnitController> {

        /// <summary>
        /// Must be set before OnShow runs, because OnShow reads its cId and the null default would
        /// throw.
        /// </summary>
        public CharaThumbCommon.CharaThumbInfo selectedUnit = null;

		[SerializeField] GameObject m_prevButton;
		[SerializeField] GameObject m_nextButton;
        [SerializeField] GameObject m_charaImagesPrefab;
        [SerializeField] CorrectionChara m_charaImages;
        [SerializeField] TextMesh m_charaName;
		[SerializeField] AutoNewLineTextMesh m_description;
		[SerializeField] GameObject m_voiceField;
		bool m_voiceChanger = false;
        [SerializeField] TextMesh m_actorName;
        [SerializeField] SpriteRenderer m_unitType;
        [SerializeField] SpriteRenderer m_unitTypeText;
        [SerializeField] List<UnitTypeSprite> m_unitIconSprites;
        /// <summary>
        /// Built in OnInit from the serialized list, so a type listed twice makes Dictionary.Add
        /// throw.
        /// </summary>
        Dictionary<Unit.Type, Sprite> m_unitIconDic;
        [SerializeField] List<UnitTypeSprite> m_unitTexts;
        Dictionary<Unit.Type, Sprite> m_unitTextDic;
        [SerializeField] List<Sprite> m_unitIcons;
        [SerializeField] List<Sprite> m_unitTextIcons;
        [SerializeField] List<GameObject> m_rarityStars;
		[SerializeField] SlideChara m_slideChara;
        [SerializeField] GameObject m_loadingIndicator;

        [Serializable] public class UnitTypeSprite { public Unit.Type type; public Sprite sprite; }
		/// <summary>
		/// The cId that GetPrevChara and GetNextChara compare against; it stays -1 until the first
		/// OnShow.
		/// </summary>
		int m_SelectedCID = -1;
		/// <summary>
		/// These four are set as side effects of GetPrevChara and GetNextChara; a page number that
		/// is not positive means no page change is needed.
		/// </summary>
		int m_PrevEnablePage = -1;
		int m_NextEnablePage = -1;
		int m_PrevEnableSelectedID = -1;
		int m_NextEnableSelectedID = -1;

		protected override void OnInit() {
            m_unitTextDic = new Dictionary<Unit.Type, Sprite>();
            foreach (UnitTypeSprite uts in m_unitTexts)
            {
                m_unitTextDic.Add(uts.type, uts.sprite);
            }
            m_unitIconDic = new Dictionary<Unit.Type, Sprite>();
            foreach (UnitTypeSprite uts in m_unitIconSprites)
            {
                m_unitIconDic.Add(uts.type, uts.sprite);
            }
			// SlideChara calls the first action on a rightward swipe and the second on a leftward
			// one.
			m_slideChara.Init(
				()=>{
					OnTouchPrevButton();
				},
				()=>{
					OnTouchNextButton();
				}
			);
		}

		public override void OnShow() {
            m_SelectedCID = selectedUnit.cId;
            OnShow(CorrectionChara.Side.TO_LEFT);
        }

		public void OnShow(CorrectionChara.Side side) {
			// Both lookups reset and may set the page fields, so every show recomputes them for
			// the current selection.
			m_prevButton.SetActive(GetPrevChara() != null);
			m_nextButton.SetActive(GetNextChara() != null);

			m_voiceField.SetActive(false);

            // A new instance is created on every show, so each path that shows again must destroy
            // the previous one first.
            var charaImages =
                Instantiate(m_charaImagesPrefab) as GameObject;
			charaImages.transform.parent = 
				transform.FindChild("TopOrigin");
			charaImages.transform.localPosition =
                new Vector3(0, -400, -10);
			charaImages.SetActive(true);
            m_charaImages = charaImages.GetComponent<CorrectionChara>();

            // Tapping is allowed only at rarity 30 or more and when the head id (cId / 100000, so
            // cId 1234567 gives 12) is not the special one.
            bool tappable = selectedUnit.rarity >= 30 ? true : false;
            if (selectedUnit.cId / 100000 == UnitController.DefautlSpecialCharaHeadId)
            {
                tappable = false;
            }
            m_charaImages.Init(this);
            m_charaImages.Show(selectedUnit.cIId, side, tappable);

			m_description.Init(590f);
			m_description.SetText(selectedUnit.description);

			UiController.GetInstance().SetTitle(selectedUnit.name);
            m_actorName.text = Util.Translate("UNIT_CORRECTION_VOICE_ACTOR") + selectedUnit.voiceActor;

            m_unitType.gameObject.SetActive(true);
            // If a type has no entry in either dictionary, this lookup throws
            // KeyNotFoundException.
            m_unitType.sprite = m_unitIconDic[(Unit.Type)Unit.IntToType(selectedUnit.type)];
            m_unitTypeText.gameObject.SetActive(true);
            m_unitTypeText.sprite = m_unitTextDic[(Unit.Type)Unit.IntToType(selectedUnit.type)];
            // Star names must parse as integers or int.Parse throws; with rarity 35, integer
            // division gives 3, so stars named 1 to 3 show and higher ones hide.
            foreach (GameObject rarityStar in m_rarityStars)
            {
                if (selectedUnit.rarity / 10 >= int.Parse(rarityStar.name))
                {
                    rarityStar.SetActive(true);
                }
                else
                {
                    rarityStar.SetActive(false);
                }
            }

			m_voiceChanger = false;
		}

		public override void OnHide() {
            OnHide(CorrectionChara.Side.TO_LEFT);
        }

        public void OnHide(CorrectionChara.Side side) {
			// Requires an earlier OnShow, since m_charaImages is assigned only there.
			m_charaImages.Hide(side);
			
			m_description.SetText(string.Empty);
			UiController.GetInstance().SetTitle(string.Empty);

			m_voiceField.SetActive(false);

            m_unitType.gameObject.SetActive(false);
            m_unitTypeText.gameObject.SetActive(false);
            for (int i = 0; i < m_rarityStars.Count; i++)
            {
                m_rarityStars[i].SetActive(false);
            }
		}

        public override void OnTouchBackButton() {
            // The image object is destroyed here because the list state does not reuse it;
            // unloading then releases the assets it held.
            Destroy(m_charaImages.gameObject);
            Resources.UnloadUnusedAssets();
            if (m_loadingIndicator != null && m_loadingIndicator.activeInHierarchy)
            {
                m_loadingIndicator.SetActive(false);
            }
            Controller.ChangeState(UnitController.UnitState.CORRECTION_LIST);
        }

		void OnTouchPrevButton(){
			// Ignores input while the image animation plays, so two transitions cannot overlap.
			if(m_charaImages.isPlaying) return;
			m_SelectedCID = selectedUnit.cId;
			CharaThumbCommon PrevChara = GetPrevChara();
			// When the current page has no earlier entry, the list switches to the previous page
			// and the search repeats from the stored cId.
			if(m_PrevEnablePage > 0){
				Controller.CorrectionListView.ChangeSelectPage(m_PrevEnablePage);
				m_SelectedCID = m_PrevEnableSelectedID;
				PrevChara = GetPrevChara();
			}
			if(PrevChara == null) return;
			selectedUnit = PrevChara.charaThumbInfo;
			m_SelectedCID = selectedUnit.cId;
			OnHide(CorrectionChara.Side.TO_RIGHT);
			// The delay lets the hide animation run before the old object is destroyed and the new
			// one is shown; the sound plays at once.
			Util.SetTimeout(0.35f, ()=>{
				Destroy(m_charaImages.gameObject);
				Resources.UnloadUnusedAssets();
				OnShow(CorrectionChara.Side.TO_RIGHT);
			});
			App.PlaySound("UNIT_DECK_SWIPE");
		}

		void OnTouchNextButton(){
			if(m_charaImages.isPlaying) return;
			m_SelectedCID = selectedUnit.cId;
			CharaThumbCommon NextChara = GetNextChara();
			if(m_NextEnablePage > 0){
				Controller.CorrectionListView.ChangeSelectPage(m_NextEnablePage);
				m_SelectedCID = m_NextEnableSelectedID;
				NextChara = GetNextChara();
			}
			if(NextChara == null) return;
			selectedUnit = NextChara.charaThumbInfo;
			m_SelectedCID = selectedUnit.cId;
			OnHide(CorrectionChara.Side.TO_LEFT);
			Util.SetTimeout(0.35f, ()=>{
				Destroy(m_charaImages.gameObject);
				Resources.UnloadUnusedAssets();
				OnShow(CorrectionChara.Side.TO_LEFT);
			});
			App.PlaySound("UNIT_DECK_SWIPE");
		}

		/// <summary>
		/// Returns the last entry in list order with a nonzero cIId and a cId below m_SelectedCID.
		/// If there is none, it looks for a previous page and returns the last nonzero-cIId entry
		/// of the list as it stands; a non-null result makes the caller change pages and search
		/// again.
		/// </summary>
		CharaThumbCommon GetPrevChara(){
			m_PrevEnablePage = -1;
			IEnumerable<CharaThumbCommon> Charas = Controller.CorrectionListView.m_sortCharas
				.Where(uc => uc.charaThumbInfo.cIId != 0)
					.Where(uc => uc.charaThumbInfo.cId < m_SelectedCID);
			if(Charas.Count() > 0){
				return Charas.Last();
			}else{
				m_PrevEnablePage = Controller.CorrectionListView.GetEnablePrevPage();
				if(m_PrevEnablePage > 0){
					m_PrevEnableSelectedID = selectedUnit.cId;
					IEnumerable<CharaThumbCommon> NextCharas = Controller.CorrectionListView.m_sortCharas
						.Where(uc => uc.charaThumbInfo.cIId != 0);
					if(NextCharas.Count() > 0) return NextCharas.Last();
				}
			}
			return null;
		}

		/// <summary>
		/// Mirrors GetPrevChara: it takes the first entry with cId above m_SelectedCID, or else
		/// falls back to the next page.
		/// </summary>
		CharaThumbCommon GetNextChara(){
			m_NextEnablePage = -1;
			IEnumerable<CharaThumbCommon> Charas = Controller.CorrectionListView.m_sortCharas
				.Where(uc => uc.charaThumbInfo.cIId != 0)
					.Where(uc => uc.charaThumbInfo.cId > m_SelectedCID);
			if(Charas.Count() > 0){
				return Charas.First();
			}else{
				m_NextEnablePage = Controller.CorrectionListView.GetEnableNextPage();
				if(m_NextEnablePage > 0){
					m_NextEnableSelectedID = selectedUnit.cId;
					IEnumerable<CharaThumbCommon> NextCharas = Controller.CorrectionListView.m_sortCharas
						.Where(uc => uc.charaThumbInfo.cIId != 0);
					if(NextCharas.Count() > 0) return NextCharas.First();
				}
			}
			return null;
		}

		/// <summary>
		/// Each tap alternates the voice. Because OnShow resets the flag, the first tap after a
		/// show plays the gacha voice and the second plays the greeting.
		/// </summary>
		void OnTouchVoiceButton() {
            m_voiceChanger = !m_voiceChanger;
            if (m_voiceChanger)
            {
                CharaManager.I.PlayCharaVoiceGacha(selectedUnit.cIId);
            }
            else
            {
                CharaManager.I.PlayCharaVoiceGreeting(selectedUnit.cIId);
            }
		}

        public void LoadingIndicatorActive(bool bActive)
        {
            if (m_loadingIndicator != null)
            {
                m_loadingIndicator.SetActive(bActive);
            }
        }

		public void VoiceFieldVisible(bool bActive){
			if(m_voiceField != null){
				m_voiceField.SetActive(bActive);
			}
		}
	}

	/// <summary>
	/// Turns a completed horizontal drag into the prev or next action given to Init; Init must run
	/// before a touch ends or the null callbacks would throw.
	/// </summary>
	public class SlideChara : Tallafen.Common.EventListener {

		System.Action m_prevCallback = null;
		System.Action m_nextCallback = null;

		Vector3 m_OldStartPos = Vector3.zero;

		public void Init(System.Action prevCallback, System.Action nextCallback){
			m_prevCallback = prevCallback;
			m_nextCallback = nextCallback;
		}

		public override void OnTouchStart(EventDispatcher.MousePosition mPos){
			m_OldStartPos = Input.mousePosition;
		}

		public override void OnTouchMove(EventDispatcher.MousePosition mPos){

		}

		public override void OnTouchEnd(EventDispatcher.MousePosition mPos){
			// The measure is the end x minus the start x of the drag. For example, 200 to 350
			// gives 150 and calls prev, while a drag within ±100 does nothing.
			if(mPos.current.x - mPos.first.x > 100){
				m_prevCallback();
			}else if(mPos.current.x - mPos.first.x < -100){
				m_nextCallback();
			}
		}

		public override void OnTouch(EventDispatcher.MousePosition mPos){
		}
	}
}
