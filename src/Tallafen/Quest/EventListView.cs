/*
 * Hosts the event screen as a view with two states, event top and party selection, built from two
 * prefabs in OnInit and switched through a state manager whose state classes toggle each child's
 * GameObject. RequestEventData fetches event/top, builds TopData and hands it with one stage of
 * the event context to the event top manager, then runs the caller's callback after a delay. The
 * back button returns from party selection to the event top, or leaves for the quest top when the
 * event top manager allows it.
 */
using UnityEngine;
using Common = Tallafen.Common;
using SC = Tallafen;

namespace Tallafen.Quest
{
    public class EventListView : ViewBase<QuestController>
    {
        public enum State
        {
            EVENT_TOP,
            PARTY
        }
        [SerializeField] Prefabs prefabs;
        private State m_RequestState;
        protected StateManager<State, EventListView> m_StateManager = new StateManager<State, EventListView>();
        private System.Action m_CallBack;
        EventTopManager m_EventController;
        PartyManager m_PartyController;
        Common.SlideListItemBaseNonCollider m_EventTopSlideList;
        EventData.TopData m_TopData;

        public void ChangeState(State state)
        {
            m_StateManager.Change(state);
        }

        public State CurrentState()
        {
            return m_StateManager.CurrentStateNo;
        }

        public State RequestState
        {
            get { return m_RequestState; }
            set { m_RequestState = value; }
        }

        public System.Action CallBack
        {
            get { return m_CallBack; }
            set { m_CallBack = value; }
        }

        public EventTopManager GetEventController()
        {
            return m_EventController;
        }

        public PartyManager GetPartyController()
        {
            return m_PartyController;
        }

        //パーティ選択へ
        public void ChangeStateToParty()
        {
            // RequestState is set alongside the state change, and the party manager is initialised
            // with this view before it is shown.
            m_RequestState = State.PARTY;
            m_StateManager.Change(State.PARTY);
            m_PartyController.Init(this);
            m_PartyController.Show();
        }

        protected override void OnInit()
        {
            // カメラを非表示に変更
            m_Camera.gameObject.SetActive(false);

            // Both children are parented under this view and placed at its local origin so they
            // move with it; OnInit runs from ViewBase.Init, after the controller and camera are
            // assigned.
            var eventObj = (Instantiate(prefabs.m_EventTopManager, new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0)) as GameObject);

            eventObj.transform.parent = this.transform;
            eventObj.transform.localPosition = Vector3.zero;
            m_EventController = eventObj.GetComponent<EventTopManager>();

            m_EventTopSlideList = eventObj.GetComponent<Tallafen.Common.SlideListItemBaseNonCollider>();
            // Only initialised when the event top prefab carries a slide-list component.
            if (m_EventTopSlideList != null)
            {
                m_EventTopSlideList.Init(null, eventObj.transform.localPosition, 0, false, true, 1.0f);
            }

            var partyObj = (Instantiate(prefabs.m_PartyManager, new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0)) as GameObject);
            partyObj.transform.parent = this.transform;
            partyObj.transform.localPosition = Vector3.zero;

            m_PartyController = partyObj.GetComponent<PartyManager>();

            // States must be registered before the first Change; entering EVENT_TOP here activates
            // the event top object and sets the header title.
            m_StateManager.AddState(State.EVENT_TOP, typeof(EventState_Top), this);
            m_StateManager.AddState(State.PARTY, typeof(EventState_Party), this);

            m_StateManager.Change(State.EVENT_TOP);     //初期状態変更
        }

        public override void OnShow()
        {
            m_Camera.gameObject.SetActive(true);
        }

        public override void OnHide()
        {
            m_Camera.gameObject.SetActive(false);
        }

        public override void OnTouchBackButton()
        {
            var qc = QuestManager.I.GetEventContext();
            switch (CurrentState())
            {
                case State.EVENT_TOP:
                    //メインメニュー
                    if (GetEventController().OnTouchBackButton())
                    {
                        // Leaving for the quest top also hides the event slide list and restarts
                        // the quest BGM at volume 0.7.
                        Controller.ChangeState(QuestController.State.TOP);
                        m_EventTopSlideList.Hide(false);
                        App.PlayBgm(Controller.QuestBgm, 0.7f, false);
                    }
                    break;
                case State.PARTY:
                    ChangeState(State.EVENT_TOP);
                    break;
            }
        }

        public void RequestEventData(System.Action onComplete)
        {
            // The communicating indicator is shown first, and the final callback passed to
            // AjaxRequest calls HideLoading.
            Controller.UiController.NativeSceneManager.ShowCommunicating();

            var context = QuestManager.I.GetEventContext();

            HTTP.AjaxRequest("event/top", null,
                response =>
                {
                    m_TopData = new Tallafen.Quest.EventData.TopData(response);
                    // イベントのステージ: the event top shows the first open one
                    context.SetStages(response.GetField("stages"));
                    // The stages must be stored in the context before context.Stages is indexed;
                    // the manager receives the parsed TopData and this view.
                    m_EventController.Init(m_TopData, context.Stages[1], this);
                    // onComplete runs 0.3 seconds after the manager is initialised, not
                    // immediately.
                    Util.SetTimeout(0.3f, () =>
                    {
                        onComplete();
                    });
                },
                error =>
                {
                },
                null,
                () =>
                {
                    Controller.UiController.NativeSceneManager.HideLoading();
                });
        }


        /// <summary>
        /// Prefab references assigned in the inspector; each is instantiated once per OnInit.
        /// </summary>
        [System.Serializable]
        class Prefabs
        {
            public GameObject m_EventTopManager;
            public GameObject m_PartyManager;
        }
    }
}
