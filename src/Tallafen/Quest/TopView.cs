/*
 * Builds and runs the quest top screen: a vertical list of mode buttons, plus an optional charm
 * button, inside a slide frame that scrolls when more than three mode buttons exist. OnInit loads
 * the player's models into the normal, event and guerrilla quest contexts and creates the buttons
 * from m_ModeButtonInfos under m_BtnField. GuerrillaBack tears the buttons down and rebuilds them
 * with the guerrilla flag cleared. OnShow reveals the buttons one by one on timers and OnHide
 * hides them again. OnMove forwards vertical drags from the UI controller to the slide frame only
 * while this view is current.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Quest {
	public class TopView : ViewBase<QuestController>, ISlideEventReceiver {

		/// <summary>
		/// Layout in local units: list button i sits at DEFAULT_BANNER_Y - BANNER_HEIGHT * i, then
		/// drops a further CHARM_HEIGHT with the charm button or 70 without it.
		/// </summary>
		private const float DEFAULT_X = 0f;
		private const float DEFAULT_BANNER_Y = 220f;
		private const float BANNER_HEIGHT = 240f;
		private const float CHARM_HEIGHT = 110f;
		private const float DEFAULT_BUTTON_LENGTH = 200f;
		private const int SLIDE_BUTTON_MAX_PER_PAGE = 3;
		private const float DEFAULT_SLIDE_Y = 80f;

		[SerializeField] private SlideFrame	m_SlideFrame;

		/// <summary>
		/// Inspector entry for one mode button; the list order sets the order of the buttons from
		/// top to bottom.
		/// </summary>
		[System.Serializable]
		private class ModeButtonInfo {
			public QuestController.State	mode;
			public float height;
		}
		[SerializeField] private List<ModeButtonInfo>	m_ModeButtonInfos;
		
		[SerializeField] private Transform			m_BtnField;

		[SerializeField] private Transform          m_BgField;

		/// <summary>
		/// Prefabs instantiated per button kind; the code expects the select button and its
		/// SlideListItemBaseNonCollider on the prefab's first child.
		/// </summary>
		[System.Serializable]
		private class Prefabs {
			public GameObject m_ModeButton;
			public GameObject m_ModeMultiButton;
			public GameObject m_ModeEventButton;
			public GameObject m_ModeGuerrillaButton;
			public GameObject m_CharmButton;
		}

		[SerializeField] private Prefabs prefabs;
        public bool isFromPrev = true;

        public int selectedAreaId { get; set; }

		/// <summary>
		/// Starts with scrolling off and the view hidden; OnShow turns the slide frame on once the
		/// button count calls for it.
		/// </summary>
		private void Awake() {
			m_SlideFrame.Init(0f);
			m_SlideFrame.SetEnable(false);
			Hide();
		}

		/// <summary>
		/// Each GetModel callback stores its JSON into a context field, so a context is filled
		/// whenever its manager delivers. The same five models are loaded into each of the three
		/// contexts. Scrolling is switched off again after GenerateModeButtons may have enabled it;
		/// OnShow turns it back on when needed.
		/// </summary>
		protected override void OnInit() {
			GenerateModeButtons();

			QuestContext context = QuestManager.I.GetContext();
			MyModelManager.I.GetModel(delegate(JSONObject json) {
				context.My = json;
			});
			UserCharaModelManager.I.GetModel(delegate(JSONObject json) {
				context.UserCharas = json;
			});
			UserDeckModelManager.I.GetModel(delegate(JSONObject json) {
				context.UserDecks = json;
			});
			UserUnitModelManager.I.GetModel(delegate(JSONObject json) {
				context.UserUnits = json;
			});
			UserItemModelManager.I.GetModel(delegate(JSONObject json) {
				context.UserItems = json;
			});

			//Event用のコンテキスト生成
			QuestContext eventContext = QuestManager.I.GetEventContext();
			MyModelManager.I.GetModel(delegate(JSONObject json) {
				eventContext.My = json;
			});
			UserCharaModelManager.I.GetModel(delegate(JSONObject json) {
				eventContext.UserCharas = json;
			});
			UserDeckModelManager.I.GetModel(delegate(JSONObject json) {
				eventContext.UserDecks = json;
			});
			UserUnitModelManager.I.GetModel(delegate(JSONObject json) {
				eventContext.UserUnits = json;
			});
			UserItemModelManager.I.GetModel(delegate(JSONObject json) {
				eventContext.UserItems = json;
			});

			//ゲリラ用のコンテキスト生成
			QuestContext guerrillaContext = QuestManager.I.GetGuerrillaContext();
			MyModelManager.I.GetModel(delegate(JSONObject json) {
				guerrillaContext.My = json;
			});
			UserCharaModelManager.I.GetModel(delegate(JSONObject json) {
				guerrillaContext.UserCharas = json;
			});
			UserDeckModelManager.I.GetModel(delegate(JSONObject json) {
				guerrillaContext.UserDecks = json;
			});
			UserUnitModelManager.I.GetModel(delegate(JSONObject json) {
				guerrillaContext.UserUnits = json;
			});
			UserItemModelManager.I.GetModel(delegate(JSONObject json) {
				guerrillaContext.UserItems = json;
			});
			m_SlideFrame.SetEnable(false);
		}

		/// <summary>
		/// childCount is read once and GetChild(0) is destroyed on each pass. DestroyImmediate
		/// detaches the child at once, so index 0 is the next button every time and the field is
		/// empty before the list is rebuilt with the guerrilla flag cleared.
		/// </summary>
		public void GuerrillaBack() {
			int childs = m_BtnField.childCount;
			if(childs > 0) {
				for(int i = 0; i< childs; i++) {
				GameObject obj = m_BtnField.GetChild(0).gameObject;
				DestroyImmediate( obj );
				}
			}
			Controller.m_IsOpenGuerrilla = false;
			GenerateModeButtons();
		}

		/// <summary>
		/// Places the charm button at y = 270, above the mode buttons, and gives its slide item
		/// index 0.
		/// </summary>
		public void GenerateCharm() {
			GameObject btn = Instantiate(prefabs.m_CharmButton, Vector3.zero, Quaternion.Euler(0,0,0)) as GameObject;
			CharmSelectButton _btn = btn.transform.GetChild(0).GetComponent<CharmSelectButton>();
			_btn.Init(this);

			btn.transform.parent = m_BtnField;
			btn.transform.localPosition = Vector3.zero;
			TransformWrapper.SetLocalPositionX(btn.transform, 0);
			TransformWrapper.SetLocalPositionY(btn.transform, 270);

			SlideListItemBaseNonCollider collider = btn.transform.GetChild(0).GetComponent<SlideListItemBaseNonCollider>();
            collider.Init(null, Vector3.zero, 0,false,true, 1f);
		}

		/// <summary>
		/// i counts the buttons actually placed and sets their height; lp is the index in
		/// m_ModeButtonInfos and is passed to each slide item, so skipped modes leave gaps in those
		/// indices.
		/// </summary>
		private void GenerateModeButtons() {

			if(Controller.IsOpenCharm) {
				GenerateCharm();
			}


			int i = 0;
			for(int lp = 0; lp < m_ModeButtonInfos.Count; lp++) {
				ModeButtonInfo info = m_ModeButtonInfos[lp];
				// Closed event and guerrilla entries are left out entirely and take no slot.
				if(info.mode == QuestController.State.EVENT_LIST
				   && !Controller.IsOpenEvent) {
					continue;
				}
				if(info.mode == QuestController.State.GUERRILLA_LIST
				   && !Controller.m_IsOpenGuerrilla) {
					continue;
				}

				// Example with the charm shown: i = 0, 1, 2 give y = 110, -130, -370; without it,
				// 150, -90, -330.
				float height = DEFAULT_BANNER_Y - (BANNER_HEIGHT) * i;
				if(Controller.IsOpenCharm) {
					height = height - CHARM_HEIGHT;
				} else {
					height -= 70;
				}

				// The mode picks the prefab: the server-image event banner, the guerrilla banner,
				// the multi-play image banner, or the plain mode button for everything else. Every
				// branch places the button and counts it in i the same way.
				if(info.mode == QuestController.State.EVENT_LIST
				   && Controller.m_IsOpenEvent
				   && Controller.m_IsUseServerEventImage) {

						GameObject btn = Instantiate(prefabs.m_ModeEventButton, Vector3.zero, Quaternion.Euler(0,0,0)) as GameObject;
						ModeSelectButton _btn = btn.transform.GetChild(0).GetComponent<ModeSelectButton>();
						_btn.SetChangeTo(info.mode);
						_btn.Init(this);

						btn.transform.parent = m_BtnField;
						btn.transform.localPosition = Vector3.zero;
						TransformWrapper.SetLocalPositionX(btn.transform, 0);
						TransformWrapper.SetLocalPositionY(btn.transform, height);

						SlideListItemBaseNonCollider collider = btn.transform.GetChild(0).GetComponent<SlideListItemBaseNonCollider>();
						collider.Init(null, Vector3.zero, lp,false,true, 1f);

						// The event banner shows the event term text on its Term child; the
						// guerrilla banner hides that child.
						GameObject term = _btn.transform.FindChild("Term").gameObject;
						string eventTerm = Controller.EventTerm;
						term.GetComponent<TextMesh>().text = eventTerm;
						term.SetActive(true);
                        i++;
				}else if(info.mode == QuestController.State.GUERRILLA_LIST
				   && Controller.m_IsOpenGuerrilla) {
					GameObject btn = Instantiate(prefabs.m_ModeGuerrillaButton, Vector3.zero, Quaternion.Euler(0,0,0)) as GameObject;
					ModeSelectButton _btn = btn.transform.GetChild(0).GetComponent<ModeSelectButton>();
					_btn.SetChangeTo(info.mode);
					_btn.Init(this);

					btn.transform.parent = m_BtnField;
					btn.transform.localPosition = Vector3.zero;
					TransformWrapper.SetLocalPositionX(btn.transform, 0);
					TransformWrapper.SetLocalPositionY(btn.transform, height);

					SlideListItemBaseNonCollider collider = btn.transform.GetChild(0).GetComponent<SlideListItemBaseNonCollider>();
					collider.Init(null, Vector3.zero, lp,false,true, 1f);

					GameObject term = _btn.transform.FindChild("Term").gameObject;
					term.SetActive(false);

                    i++;

				}else if(info.mode == QuestController.State.MULTI_PLAY
				         && Controller.IsMultiImage) {
					GameObject btn = Instantiate(prefabs.m_ModeMultiButton, Vector3.zero, Quaternion.Euler(0,0,0)) as GameObject;
					ModeSelectButton _btn = btn.transform.GetChild(0).GetComponent<ModeSelectButton>();
					_btn.SetChangeTo(info.mode);
					_btn.Init(this);

					btn.transform.parent = m_BtnField;
					btn.transform.localPosition = Vector3.zero;
					TransformWrapper.SetLocalPositionX(btn.transform, 0);
					TransformWrapper.SetLocalPositionY(btn.transform, height);

					SlideListItemBaseNonCollider collider = btn.transform.GetChild(0).GetComponent<SlideListItemBaseNonCollider>();
					collider.Init(null, Vector3.zero, lp,false,true, 1f);
					i++;
				} else {

                    GameObject btn = Instantiate(prefabs.m_ModeButton, Vector3.zero, Quaternion.Euler(0,0,0)) as GameObject;
					ModeSelectButton _btn = btn.transform.GetChild(0).GetComponent<ModeSelectButton>();

					var collider = btn.transform.GetChild(0).GetComponent<SlideListItemBaseNonCollider>();

					_btn.SetChangeTo(info.mode);
					_btn.Init(this);

					btn.transform.parent = m_BtnField;
					btn.transform.localPosition = Vector3.zero;
					TransformWrapper.SetLocalPositionX(btn.transform, 0);
					TransformWrapper.SetLocalPositionY(btn.transform, height);

					// While multiplay is closed, the under-construction button is still placed but
					// its BoxCollider2D is off, so it cannot be tapped.
					if(info.mode == QuestController.State.MULTI_UNDER_CONSTRUCTION
						&& !Controller.IsOpenMulti) {
						BoxCollider2D coll = _btn.GetComponentInChildren<BoxCollider2D>();
						coll.enabled = false;
					}

					GameObject term = _btn.transform.FindChild("Term").gameObject;

					if(info.mode == QuestController.State.EVENT_LIST
					   && Controller.m_IsOpenEvent) {
						string eventTerm = Controller.EventTerm;
						term.GetComponent<TextMesh>().text = eventTerm;
						term.SetActive(true);
					}else {
						term.SetActive(false);
					}

					collider.Init(null, Vector3.zero, lp,false,true, 1f);
					i++;
				}
			}
			// Scrolling is needed only beyond three buttons. Example: 5 buttons with the charm
			// shown give substract 2 and a range of 200 * 2 + 110 = 510. With 3 or fewer,
			// substract is clamped to 0 and the range is 0, or 110 with the charm.
			m_SlideFrame.SetEnable(i>SLIDE_BUTTON_MAX_PER_PAGE);
			int substract = i-(SLIDE_BUTTON_MAX_PER_PAGE);
			if(substract<0) {
				substract = 0;
			}
			float range = DEFAULT_BUTTON_LENGTH * (substract);
			if(Controller.IsOpenCharm && (substract >=0)) {
				range += CHARM_HEIGHT;
			}
			m_SlideFrame.SetSlideRange(range);
			
			// Registers this view for OnMove calls from the UI controller.
			Controller.UiController.AddSlideEventReceiver(this);
		}

		/// <summary>
		/// Each child, the charm button included, is revealed 0.1 s after the previous one. Each
		/// timer first checks that the controller is still on TOP and that the button was not
		/// destroyed in the meantime, for example by GuerrillaBack.
		/// </summary>
		public override void OnShow () {
			int childs = m_BtnField.childCount;
			for(int i = 0; i < childs; i++) {
				Transform btn = m_BtnField.GetChild(i);
				Util.SetTimeout(i*0.1f, () => {
					if (Controller.CurrentState() != QuestController.State.TOP) {
						return;
					}
					if (btn != null) {
						// The charm button is recognized by its instantiated name and gets its
						// animator switched on.
						if(btn.name == "CharmSelectButton(Clone)") {
							btn.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Animator>().enabled = true;
						}
						ModeSelectButton selectbtn = btn.GetComponentInChildren<ModeSelectButton>();
						if (selectbtn != null) {
							selectbtn.UpdateStatus();
						}
						btn.GetComponentInChildren<SlideListItemBaseNonCollider>().Show(true);
					}
				});
			}
			// The charm button is not counted against the three-per-page limit. This only enables
			// scrolling; OnHide is what turns it off.
			if(m_SlideFrame!=null) {
				if(Controller.IsOpenCharm) {
					childs--;
				}
				if(childs > SLIDE_BUTTON_MAX_PER_PAGE) {
					m_SlideFrame.SetEnable(true);
				}
			}
		}

		/// <summary>
		/// Hides every button at once, without the staggered timers of OnShow, stops the charm
		/// animation and clears the lock images.
		/// </summary>
		public override void OnHide () {
			int childs = m_BtnField.childCount;
			for(int i = 0; i < childs; i++) {
				Transform btn = m_BtnField.GetChild(i);
				if(btn != null) {
					if(btn.name == "CharmSelectButton(Clone)") {
						btn.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Animator>().enabled = false;
					}
					btn.GetComponentInChildren<SlideListItemBaseNonCollider>().Hide(false);
					ModeSelectButton selectbtn = btn.GetComponentInChildren<ModeSelectButton>();
					if(selectbtn!=null) { //button prefabが変更になったので対応
						selectbtn.SetLockImage(false);
					}
				}
			}
			if(m_SlideFrame!=null) {
				m_SlideFrame.SetEnable(false);
			}
		}

        public override void OnTouchBackButton() { }

		/// <summary>
		/// Drags arrive even while another view is showing, so they are ignored unless TopView is
		/// the current view; only the vertical part is used.
		/// </summary>
		public void OnMove(Vector2 move) {
			if(Controller.CurrentView != Controller.TopView) {
				return;
			}
			m_SlideFrame.Move(move.y);
		}
		
		public Object GetObject () {
			return this;
		}
	}
}
