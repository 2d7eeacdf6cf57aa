/*
 * A quest view that moves between three screens: a guerrilla list, a level list for one guerrilla,
 * and a party screen. Each screen is run by a manager made from a prefab in OnInit and tied to a
 * state registered with the StateManager. The ChangeStateTo methods record the requested state,
 * switch the state and set up that manager. The guerrilla list is fetched from the server each
 * time it is entered. The back button walks the chain in reverse (party, level list, guerrilla
 * list), then hands control to the QuestController TOP state. RequestGuerrillaList parses the
 * server reply into the info lists that the managers read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Quest
{
  public class GuerrillaListView : ViewBase<QuestController>, IGuerrillaList
  {
    [Serializable]
    private class Prefabs
    {
      public GameObject m_GuerrillaListManager;
      public GameObject m_LevelListManager;
      public GameObject m_PartyManager;
    }
    /// <summary>
    /// Prefab references set in the inspector; OnInit instantiates each of them once under this
    /// view.
    /// </summary>
    [SerializeField] private Prefabs prefabs;

    public enum State
    {
      NONE, // まだどの状態にも入っていない
      GUERRILLA_LIST,
      LEVEL_LIST,
      PARTY,
    }

    /// <summary>
    /// These keep the arguments of the last level list, so that backing out of the party screen can
    /// rebuild the same list.
    /// </summary>
    int m_gId;
    private string m_title = string.Empty;
    private string m_header = string.Empty;
    /// <summary>
    /// Each ChangeStateTo method sets this before switching, and RequestEventBanner reads it to
    /// ignore replies unless the level list was requested.
    /// </summary>
    private State m_RequestState;
    private Action m_CallBack;
    private bool   m_resultBack = false;

    public List<QuestController.StoryInfo> m_AreaInfos;
    public List<QuestController.GuerrillaInfo> m_GuerrillaInfos;
    public List<QuestController.LevelInfo> m_LevelInfos;

    protected StateManager<State, GuerrillaListView> m_StateManager = new StateManager<State, GuerrillaListView>();

    private GuerrillaListManager		m_GuerrillaListController;
    private LevelListManager			m_LevelListController;
    private PartyManager				m_PartyController;

    public string header
    {
      set { m_header = value; }
    }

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
      set { m_RequestState = value; }
      get { return m_RequestState; }
    }

    public Action CallBack
    {
      get { return m_CallBack; }
      set { m_CallBack = value; }
    }

    public bool resultBack
    {
      set { m_resultBack = value; }
      get { return m_resultBack; }
    }

    /// <summary>
    /// The state changes at once, but the list is shown and the header set only after the server
    /// request succeeds; on an error reply onComplete never runs.
    /// </summary>
    public void ChangeStateToGuerrillaList()
    {
      m_RequestState = State.GUERRILLA_LIST;
      m_StateManager.Change(State.GUERRILLA_LIST);
      RequestGuerrillaList(() =>
      {
        GetGuerrillaListController().Show();
        Controller.UiController.SetTitle( m_header );
      });
    }

    /// <summary>
    /// Here the state switch comes last, after the title, Init and Show, whereas ChangeStateToParty
    /// switches state before setting up its manager.
    /// </summary>
    public void ChangeStateToLevelList(int gId, string title)
    {
      Tallafen.Common.UiController.GetInstance().SetBgVisible(true);
      m_RequestState = State.LEVEL_LIST;
      QuestContext context = QuestManager.I.GetGuerrillaContext();
      m_gId = gId;
      m_title = title;
      Controller.UiController.SetTitle ( Util.Translate("QUEST_HEADER_GUERRILLA_LEVEL_SELECT", title) );
      m_LevelListController.Init(gId, title, this, false);
      m_LevelListController.Show(false);
      m_StateManager.Change(State.LEVEL_LIST);
    }

    /// <summary>
    /// Switching first lets GuerrillaState_Party.OnEnter activate the party object before Init and
    /// Show run on it.
    /// </summary>
    public void ChangeStateToParty()
    {
      m_RequestState = State.PARTY;
      m_StateManager.Change(State.PARTY);
      m_PartyController.Init(this);
      m_PartyController.Show();
    }
	
    public List<QuestController.StoryInfo> GetAreaInfos()
    {
      return m_AreaInfos;
    }

    public List<QuestController.GuerrillaInfo> GetGuerrillaInfos()
    {
      return m_GuerrillaInfos;
    }

    public List<QuestController.LevelInfo> GetLevelInfos()
    {
      return m_LevelInfos;
    }

    public GuerrillaListManager	GetGuerrillaListController()
    {
      return m_GuerrillaListController;
    }

    public LevelListManager GetLevelListController()
    {
      return m_LevelListController;
    }

    public PartyManager GetPartyController()
    {
      return m_PartyController;
    }

    /// <summary>
    /// The camera stays off until OnShow, and the guerrilla context's SelectedLevel is reset to 1
    /// each time this view initializes.
    /// </summary>
    protected override void OnInit()
    {
      m_Camera.gameObject.SetActive(false);

      QuestContext context = QuestManager.I.GetGuerrillaContext();
      context.SelectedLevel = 1;
      {
        GameObject obj = Instantiate(prefabs.m_GuerrillaListManager, Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject;
        // Only the guerrilla list object is explicitly activated here; the level list and party
        // objects are activated later by their states' OnEnter.
        obj.gameObject.SetActive(true);
        obj.transform.parent = this.transform;
        obj.transform.localPosition = Vector3.zero;
        m_GuerrillaListController = obj.GetComponent<GuerrillaListManager>();
      }
      {
        GameObject obj = Instantiate(prefabs.m_LevelListManager, Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject;
        obj.transform.parent = this.transform;
        obj.transform.localPosition = Vector3.zero;
        m_LevelListController = obj.GetComponent<LevelListManager>();
        // This Init takes no arguments; ChangeStateToLevelList calls the overload with the
        // guerrilla id and title each time the list is entered.
        m_LevelListController.Init();
      }
      {
        GameObject obj = Instantiate(prefabs.m_PartyManager, Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject;
        obj.transform.parent = this.transform;
        obj.transform.localPosition = Vector3.zero;
        m_PartyController = obj.GetComponent<PartyManager>();
      }

      // Each state class receives this view as its owner, which is how they reach the managers
      // through the getters.
      m_StateManager.AddState(State.GUERRILLA_LIST, typeof(GuerrillaState_GuerrillaList), this);
      m_StateManager.AddState(State.LEVEL_LIST, typeof(GuerrillaState_LevelList), this);
      m_StateManager.AddState(State.PARTY, typeof(GuerrillaState_Party), this);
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
      QuestContext context = QuestManager.I.GetGuerrillaContext();
      switch (CurrentState())
      {
      case GuerrillaListView.State.GUERRILLA_LIST:
        {
          // Clearing both flags before hiding marks this as a backward move, then control returns
          // to the quest top screen.
          m_GuerrillaListController.isToNext = false;
          Controller.TopView.isFromPrev      = false;
          m_GuerrillaListController.Hide();
          Controller.ChangeState(QuestController.State.TOP);
        }
        break;
      case GuerrillaListView.State.LEVEL_LIST:
        {
          // The level list manager decides whether to leave; when it returns true,
          // ChangeStateToGuerrillaList fetches the guerrilla list from the server again.
          if(m_LevelListController.OnTouchBackButton())
          {
            m_GuerrillaListController.isFromPrev = false;
            m_LevelListController.Hide();
            ChangeStateToGuerrillaList();
          }
        }
        break;
      case GuerrillaListView.State.PARTY:
        {
          // An open item list popup is closed first, so a second press is needed to leave the
          // party screen.
          if(GetPartyController() != null && GetPartyController().IsOpenItemListPopuop())
          {
            GetPartyController().ClosePopup();
          }
          else
          {
            ChangeStateToLevelList(m_gId, m_title);
          }
        }
        break;
      }
    }

    /// <summary>
    /// An error or message field shows its text in an OK popup and stops; otherwise the reply is
    /// used only while the requested state is LEVEL_LIST.
    /// </summary>
    public void RequestEventBanner()
    {
      HTTP.AjaxRequest("info/list", null,
        new WWWJsonResponse((data) => {
          if(data.GetField("error") != null)
          {
            Tallafen.Common.PopupBase<Tallafen.Common.PopupDialog>.I.OpenOk(data.GetField("error").str, (bType) =>
            {
              switch (bType)
              {
              case Tallafen.Common.PopupDialog.ButtonType.Ok:
                break;
              }
            });
            return;
          }

          if(data.GetField("message") != null)
          {
            Tallafen.Common.PopupBase<Tallafen.Common.PopupDialog>.I.OpenOk(data.GetField("message").str, (bType) =>
            {
              switch (bType)
              {
              case Tallafen.Common.PopupDialog.ButtonType.Ok:
                break;
              }
            });
            return;
          }

          if(m_RequestState != State.LEVEL_LIST) return;
          if(data.HasField("levelBannerImage")) {
            JSONObject bannerImage = data.GetField("levelBannerImage");
            if(bannerImage.type == JSONObject.Type.NULL)                        // NULL
            {
            }
          }
        })
        );
    }
    
    public void RestartInitSet()
    {
      // Only closes the level list manager's popup.
      GetLevelListController().ClosePopup();
    }

    public void RequestGuerrillaList(Action onComplete)
    {
      // The communicating indicator is closed first thing in the reply callback, so it goes away
      // whether the reply succeeds or fails.
      Controller.UiController.NativeSceneManager.ShowCommunicating();
      HTTP.AjaxRequest("guerrilla/guerrillas-list", null,
        new WWWJsonResponse((data) => {
          Controller.UiController.NativeSceneManager.CloseCommunicating();
          // Both error branches show the error text, and pressing OK returns the top view and runs
          // the back-button logic for the current state. A message without an error opens the
          // maintenance popup, whose close resets the app.
          if (data.GetField("error") != null && data.GetField("message") != null)
          {
            Tallafen.Common.PopupBase<Tallafen.Common.PopupDialog>.I.OpenOk(data.GetField("error").str, (bType) =>
              {
                switch (bType)
                {
                case Tallafen.Common.PopupDialog.ButtonType.Ok:
                  Controller.TopView.GuerrillaBack();
                  OnTouchBackButton();
                  break;
                }
              });
            return;
          }
          else if (data.GetField("error") != null)
          {
            Tallafen.Common.PopupBase<Tallafen.Common.PopupDialog>.I.OpenOk(data.GetField("error").str, (bType) =>
              {
                switch (bType)
                {
                case Tallafen.Common.PopupDialog.ButtonType.Ok:
                  Controller.TopView.GuerrillaBack();
                  OnTouchBackButton();
                  break;
                }
              });
            return;
          }
          else if (data.GetField("message") != null)
          {
            MaintenancePopup.instance.Init(bType => Controller.UiController.ResetApp());
            return;
          }

          List<JSONObject> list;

          // guerrillaList may arrive as an array or as a keyed object; for an object, each key's
          // value is collected in the order of keys, so {"a":{…},"b":{…}} becomes a two-entry
          // list.
          if ( data.GetField("guerrillaList").IsArray )
          {
            list = data.GetField("guerrillaList").list;
          }
          else
          {
            list = new List<JSONObject>();
            foreach ( string key in data.GetField("guerrillaList").keys )
            {
              list.Add ( data.GetField("guerrillaList").GetField( key ) );
            }
          }

          // The area and guerrilla lists are both built from each entry's guerrillaInfo, one item
          // per entry.
          m_AreaInfos = new List<QuestController.StoryInfo>(from v in list select new QuestController.StoryInfo(v.GetField("guerrillaInfo")));
          // The list buttons read them as GuerrillaInfos, the level list the stages that come with each guerrilla.
          m_GuerrillaInfos = new List<QuestController.GuerrillaInfo>(from v in list select new QuestController.GuerrillaInfo(v.GetField("guerrillaInfo")));
          // The stages are flattened across all entries, so two guerrillas with 3 and 2 stages
          // yield 5 LevelInfos in that order.
          m_LevelInfos = new List<QuestController.LevelInfo>(from v in list from JSONObject s in v.GetField("stages").list select new QuestController.LevelInfo(s));
          // The level list manager receives the full flattened list, and the guerrilla list
          // manager receives the guerrilla infos along with this view.
          GetLevelListController().LevelInfoAll = m_LevelInfos;
          GetGuerrillaListController().Init(m_GuerrillaInfos, this);

          // onComplete is optional; a null value skips the final step.
          if(onComplete != null)
            onComplete();
        })
        );
    }
  }

  /// <summary>
  /// Entering activates the guerrilla list object, but exiting calls SetSlideNonActive rather than
  /// deactivating the object directly.
  /// </summary>
  public class GuerrillaState_GuerrillaList : State<GuerrillaListView>
  {
    public override void OnEnter()
    {
      Owner.GetGuerrillaListController().gameObject.SetActive(true);
    }
    public override void OnExit()
    {
      Owner.GetGuerrillaListController().SetSlideNonActive();
    }
  }

  /// <summary>
  /// Entering the level list also turns on the header background and back button; exiting forces
  /// the list hidden before calling SetSlideNonActive.
  /// </summary>
  public class GuerrillaState_LevelList : State<GuerrillaListView>
  {
    public override void OnEnter()
    {
      Owner.GetLevelListController().gameObject.SetActive(true);
      Owner.Controller.UiController.SetHeaderBackgroundVisible( true );
      Owner.Controller.UiController.SetBackButtonVisible( true );
    }
    public override void OnExit()
    {
      Owner.GetLevelListController().HideForce();
      Owner.GetLevelListController().SetSlideNonActive();
    }
  }

  /// <summary>
  /// Entering sets the deck-select title, replacing the level-select title set by
  /// ChangeStateToLevelList; exiting deactivates the party object.
  /// </summary>
  public class GuerrillaState_Party : State<GuerrillaListView>
  {
    public override void OnEnter()
    {
      Owner.GetPartyController().gameObject.SetActive(true);
      Owner.Controller.UiController.SetTitle( Util.Translate("QUEST_HEADER_DECK_SELECT") );
    }
    public override void OnExit()
    {
      Owner.GetPartyController().gameObject.SetActive(false);
    }
  }
}
