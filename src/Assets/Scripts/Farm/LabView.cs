/*
 * Runs the farm's lab screen, where a unit type is picked from a list and then upgraded. A state
 * manager switches between a select state and an upgrade state. The select and upgrade subviews,
 * the 3D model manager and the centre frame are found as children and set up in OnInit. Server
 * JSON reaches a per-type UnitData dictionary through SetUnitData, and both subviews read from
 * that dictionary. An upgrade goes from UpgradeUnit through a confirm popup or a tutorial step to
 * SendUpgradeUnit, which stores a snapshot of the data. OnCompleteUpgrade builds a result popup
 * from that snapshot, and dismissing that popup or a failure clears the in-progress flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Farm
{
	public class LabView : ViewBase, Tallafen.Common.ISlideEventReceiver, Tallafen.Common.IUiCookieEventReceiver
	{
		//---------------------------------------------------------------------------
		// ユニットの種類
		//---------------------------------------------------------------------------
		public enum UnitType
		{
			/// <summary>
			/// Fencer to Dragon are 1 to 5 and Stick is 100; SetUnitData casts the server's numeric
			/// "type" to these values, and the select screen reads owned counts from "strGo" under
			/// the same integers as strings, e.g. "100" for Stick. SelectUnitView uses None (-1) to
			/// mean that no board is touched.
			/// </summary>
			Fencer = 1,
			Magician = 2,
			Angel = 3,
			Devil = 4,
			Dragon = 5,
			Stick = 100,
			None = -1
		}

		//---------------------------------------------------------------------------
		// ステート
		//---------------------------------------------------------------------------
		public enum LabState
		{
			SELECT = 0,
			UPGRADE ,
		}

		/// <summary>
		/// OnInit registers the states, mapping SELECT to State_Select and UPGRADE to
		/// State_Upgrade; ChangeState and GetCurrentStateNo pass straight through to this manager.
		/// </summary>
		protected StateManager<LabState, LabView> m_StateManager = new StateManager<LabState,LabView>();
		public void ChangeState( LabState state ) {
			m_StateManager.Change( state );
		}
		public LabState GetCurrentStateNo() {
			return m_StateManager.CurrentStateNo;
		}

		private Camera m_3dCamera = null;
		private Lab3DManager m_Lab3dManager;
		public Lab3DManager Lab3DManager { get { return m_Lab3dManager; } }

		/// <summary>
		/// Holds one UnitData for each of the six real types and none for None, so lookups by a
		/// server "type" or by m_CurrentType hit an existing entry; a type outside these six would
		/// throw KeyNotFoundException on indexing.
		/// </summary>
		private Dictionary<UnitType, UnitData> m_UnitDataDict = new Dictionary<UnitType, UnitData>(){
			{UnitType.Stick, new UnitData()},
			{UnitType.Fencer, new UnitData()},
			{UnitType.Magician, new UnitData()},
			{UnitType.Angel, new UnitData()},
			{UnitType.Devil, new UnitData()},
			{UnitType.Dragon, new UnitData()},
		};
		public Dictionary<UnitType, UnitData> UnitDataDict { get { return m_UnitDataDict; } }

		/// <summary>
		/// Filled through DataCopy when an upgrade request is sent, and read by OnCompleteUpgrade
		/// for the level and stat values shown as the before side of the result popup.
		/// </summary>
		private UnitData m_LevelUpUnitData;

		private UnitType m_CurrentType;
		public UnitType CurrentType { get { return m_CurrentType; } }

		private LevelUpEffect m_LevelUpEffect;
		public LevelUpEffect LevelUpEffect { get { return m_LevelUpEffect; } }

		/// <summary>
		/// Set when an upgrade starts and cleared by a cancelled confirm, by OnFailedUpgrade or by
		/// the OK on the result popup; while it is set, UpgradeUnit and the back button do nothing.
		/// </summary>
		private bool m_IsUpgradeProcess;
		public bool IsUpgradeProcess { get { return m_IsUpgradeProcess; } }


		private SelectUnitView m_SelectView;
		public SelectUnitView SelectView { get { return m_SelectView; } }
		private UpgradeUnitView m_UpgradeView;
		public UpgradeUnitView UpgradeView { get { return m_UpgradeView; } }


		//---------------------------
		// 背景
		//---------------------------
		exSprite m_Bg;
		exAtlas m_BgAtlas;

		//---------------------------
		// 真ん中の枠
		//---------------------------
		private CenterFrame m_CenterFrame;
		public CenterFrame CenterFrame { get { return m_CenterFrame; } }


		//---------------------------
		// ゴーレム強化結果ポップアップ
		//---------------------------
		[SerializeField]
		private GameObject m_GolemUpradeResultPopupPrefab;
		private GolemUpgradeResultPopup m_GolemUpgradeResultPopup;

		[SerializeField]
		private GameObject m_StickUpradeResultPopupPrefab;
		private StickUpgradeResultPopup m_StickUpgradeResultPopup;


		/// <summary>
		/// Registers this view for slide and cookie events, then caches its children. The 3D camera
		/// stays off until OnShow. The view ends hidden, so it first appears through OnShow.
		/// </summary>
		protected override void OnInit()
		{
			m_FarmController.UiController.AddSlideEventReceiver (this);
			m_FarmController.UiController.SetCookieEventReceiver (this);

			// 3D
			m_Bg      = transform.FindChild( "Background/Image" ).GetComponent<exSprite>();
			m_Lab3dManager = transform.FindChild( "3DField" ).GetComponent<Lab3DManager>();
			m_3dCamera = m_Lab3dManager.transform.FindChild( "3DFieldCamera" ).GetComponent<Camera>();
			m_3dCamera.enabled = false;

			m_CenterFrame = transform.FindChild( "CenterFrameOrigin/CenterFrame" ).GetComponent<CenterFrame>();
			// The first argument is the top edge of the orthographic view, e.g. an
			// orthographicSize of 568 gives (0, 568, 0).
			m_CenterFrame.Init( Vector3.up * m_Camera.orthographicSize, Vector3.zero );

			m_SelectView = transform.FindChild( "SelectUnitView" ).GetComponent<SelectUnitView>();
			m_SelectView.Init( this );

			m_UpgradeView = transform.FindChild( "UpgradeUnitView" ).GetComponent<UpgradeUnitView>();
			m_UpgradeView.Init( this );

			// Stick is the default so that m_CurrentType indexes a real entry even before any
			// board is touched, for example when SetUnitData refreshes the upgrade view.
			m_CurrentType = UnitType.Stick;

			m_StateManager.AddState( LabState.SELECT , typeof( State_Select ) , this );
			m_StateManager.AddState( LabState.UPGRADE  , typeof( State_Upgrade ) , this );

			m_LevelUpUnitData = new UnitData();

			Hide();
		}


		void OnDestroy()
		{
			// The UiController may no longer exist during teardown, so unregistering happens only
			// when an instance is returned.
			Tallafen.Common.UiController uiContoller = Tallafen.Common.UiController.GetInstanceIfPossible ();
			if (uiContoller != null) {
				uiContoller.RemoveSlideEventReceiver( this );
				uiContoller.SetCookieEventReceiver( null );
			}

			// Both result popups are parented under the UI popup transform rather than under this
			// view, so they are destroyed here explicitly.
			if (m_GolemUpgradeResultPopup != null)
			{
				GameObject.Destroy(m_GolemUpgradeResultPopup.gameObject);
				m_GolemUpgradeResultPopup = null;
			}

			if (m_StickUpgradeResultPopup != null)
			{
				GameObject.Destroy(m_StickUpgradeResultPopup.gameObject);
				m_StickUpgradeResultPopup = null;
			}

		}


		public override void OnShow()
		{
			// The saved slide position and the frame position are reset before entering SELECT, so
			// each new visit opens the list at its origin and not where the last visit left it.
			m_SelectView.ResetSlidePos();

			m_CenterFrame.ResetPos();

			m_StateManager.Change( LabState.SELECT );
			m_3dCamera.enabled = true;
		}

		public override void OnHide()
		{
			// The view leaves through SELECT so that the upgrade state is exited by the normal
			// state change before the 3D camera and model are turned off.
			if( GetCurrentStateNo() != LabState.SELECT )
			{
				ChangeState( LabState.SELECT );
			}

			m_3dCamera.enabled = false;
			m_Lab3dManager.HideModel();

			m_SelectView.Hide();
		}

		public override void OnTouchBackButton()
		{
			// Leaving is blocked while an upgrade request or its result popup is pending.
			// Otherwise SELECT returns to the farm and UPGRADE returns to SELECT.
			if (m_IsUpgradeProcess == true)
			{
				return;
			}

			if( GetCurrentStateNo() == LabState.SELECT )
			{
				m_FarmController.ChangeState( FarmController.FarmState.FARM );
			}
			// ゴーレム研究中だったら
			else if( m_IsUpgradeProcess == false )
			{
				// 前の画面に戻る
				ChangeState( LabState.SELECT );
			}
		}

		public override void ForceChangeScene (FarmController.FarmState state)
		{
			// Only the upgrade state has the upgrade view open, so only that case hides it before
			// the farm switches state.
			if (GetCurrentStateNo () == LabState.UPGRADE) {
				m_UpgradeView.Hide ();
			}
			m_CenterFrame.Hide (null);
			m_FarmController.ChangeState (state);
		}
	
		//---------------------------------------------------------------------------
		// 選択画面でタッチ
		//---------------------------------------------------------------------------
		public void OnTouchUnitBoard( UnitType type )
		{
			// チュートリアルも兼ねる
			if (GetCurrentStateNo () != LabState.SELECT) {
				// Touches that arrive outside SELECT are dropped; the select view forwards a tap
				// after a 0.1-second timeout, and the state can change in that time.
				return;
			}

			m_CurrentType = type;

			// Passing false as the last argument opens the upgrade view for a plain selection, as
			// opposed to the refresh after an upgrade in SetUnitData.
			m_UpgradeView.SetData( m_UnitDataDict[ m_CurrentType ] , false );

			ChangeState( LabState.UPGRADE );
		}



		#region サーバー通信
		//---------------------------------------------------------------------------
		// ゴーレムデータ取得
		//---------------------------------------------------------------------------
		public void SetUnitData( JSONObject data , JSONObject my , bool isVerUp )
		{
			// Each server entry's numeric "type" picks the dictionary slot to refresh. Both views
			// are then refreshed, and the upgrade view receives the current type's entry along
			// with the caller's isVerUp flag.
			foreach( JSONObject unitData in data.list )
			{
				UnitType type = (UnitType)unitData.GetField( "type" ).n;
				m_UnitDataDict[ type ].SetUnitData( unitData );
			}

			m_SelectView.SetData( m_UnitDataDict , my );

			m_UpgradeView.SetData( m_UnitDataDict[m_CurrentType] , isVerUp );
		}
	

		//---------------------------------------------------------------------------
		// ゴーレム強化 強化演出完了
		//---------------------------------------------------------------------------
		public void OnCompleteUpgrade()
		{
			// The 3D manager and the upgrade view are told first; the result popup depends only on
			// the snapshot in m_LevelUpUnitData.
			m_Lab3dManager.OnCompleteUpgrade();
			m_UpgradeView.UpgradeData();


			// ゴーレム強化SE
			App.PlayVoice( "GolemUpgrade", 1.0f, false );

			// レベルアッププレゼン
			int newLevel = m_UnitDataDict[m_LevelUpUnitData.UnitType].IsMaxLevel ? m_LevelUpUnitData.Level + 1 : m_LevelUpUnitData.Level + 2;

			// ゴーレム強化結果ポップアップ設定
			if (m_LevelUpUnitData.UnitType == UnitType.Stick)
			{
				// The popup is instantiated on first use at the origin of the UI popup transform
				// and reused after that. Its OK callback hides it and ends the upgrade. Its camera
				// is the "PopupCamera" child of that same parent.
				if (m_StickUpgradeResultPopup == null)
				{
					GameObject uiObject = Instantiate(m_StickUpradeResultPopupPrefab) as GameObject;
					uiObject.transform.parent = m_FarmController.UiController.PopupViewTrans;
					uiObject.transform.localPosition = Vector3.zero;
					
					m_StickUpgradeResultPopup = uiObject.GetComponent<StickUpgradeResultPopup>();
					m_StickUpgradeResultPopup.Init(()=>
					{
						m_StickUpgradeResultPopup.Hide();
						OnTouchLevelupResultOK();
					
					}, uiObject.transform.parent.FindChild("PopupCamera").GetComponent<Camera>());
				}

				// The snapshot level is the pre-upgrade level. The third value, newLevel, is
				// Level+1 when the refreshed dictionary entry is at max level and Level+2
				// otherwise. For example, a snapshot at level 4 gives 4, 5, 6, or 4, 5, 5 once the
				// max is reached.
				m_StickUpgradeResultPopup.SetLevelBeforeAfter(m_LevelUpUnitData.Level , m_LevelUpUnitData.Level + 1, newLevel);
				// The stick popup shows plain values with an empty suffix and adds a recovery row;
				// the golem popup below appends "%" and has no recovery row.
				m_StickUpgradeResultPopup.SetHpBeforeAfter(m_LevelUpUnitData.NowHp, m_LevelUpUnitData.NextHp, string.Empty);
				m_StickUpgradeResultPopup.SetAtkBeforeAfter(m_LevelUpUnitData.NowAtk, m_LevelUpUnitData.NextAtk , string.Empty);
				m_StickUpgradeResultPopup.SetRecBeforeAfter(m_LevelUpUnitData.NowRecovery, m_LevelUpUnitData.NextRecovery, string.Empty);

				// The popup appears 2 seconds after completion, and m_IsUpgradeProcess stays true
				// until its OK is pressed.
				Util.SetTimeout(()=>
				{
					m_StickUpgradeResultPopup.Show();
				}, 2.0f);
			}
			else
			{
				if (m_GolemUpgradeResultPopup == null)
				{
					GameObject uiObject = Instantiate(m_GolemUpradeResultPopupPrefab) as GameObject;
					uiObject.transform.parent = m_FarmController.UiController.PopupViewTrans;
					uiObject.transform.localPosition = Vector3.zero;
					
					m_GolemUpgradeResultPopup = uiObject.GetComponent<GolemUpgradeResultPopup>();
					m_GolemUpgradeResultPopup.Init(()=>
					{
						m_GolemUpgradeResultPopup.Hide();
						OnTouchLevelupResultOK();
						
					}, uiObject.transform.parent.FindChild("PopupCamera").GetComponent<Camera>());
				}
				
				m_GolemUpgradeResultPopup.SetLevelBeforeAfter(m_LevelUpUnitData.Level , m_LevelUpUnitData.Level + 1, newLevel);
				m_GolemUpgradeResultPopup.SetHpBeforeAfter(m_LevelUpUnitData.NowHp, m_LevelUpUnitData.NextHp, "%");
				m_GolemUpgradeResultPopup.SetAtkBeforeAfter(m_LevelUpUnitData.NowAtk, m_LevelUpUnitData.NextAtk, "%");

				Util.SetTimeout(()=>
				{
					m_GolemUpgradeResultPopup.Show();
				}, 2.0f);
			}
		}

		/// <summary>
		/// ゴーレム強化結果ポップアップOKを押下したら
		/// </summary>
		private void OnTouchLevelupResultOK()
		{
			// ゴーレム強化終了
			m_IsUpgradeProcess = false;

			// チュートリアル中は状態を変更する
			if (m_FarmController.IsGolemUpgradeTutorial)
			{
				// During the upgrade tutorial, dismissing the result popup moves the tutorial to
				// its completed-upgrade step.
				m_FarmController.OnChangeGolemUpgradeState(TutorialController.GolemUpgradeState.OnCompleteUpgrade);
			}
		}
		

		//---------------------------------------------------------------------------
		// ゴーレム強化 失敗
		//---------------------------------------------------------------------------
		public void OnFailedUpgrade()
		{
			// A failure only clears the flag, with no popup and no change to any data, so the unit
			// can be upgraded again right away.
			m_IsUpgradeProcess = false;
		}

		//---------------------------------------------------------------------------
		// ユニットをアップグレードする
		//---------------------------------------------------------------------------
		public void UpgradeUnit(UnitType type)
		{
			// Re-entry guard: while a request or a confirm popup is pending, further upgrade taps
			// are ignored.
			if (m_IsUpgradeProcess == true)
			{
				return;
			}

			// ゴーレム強化チュートリアル
			if (m_FarmController.IsGolemUpgradeTutorial)
			{
				// In the tutorial no confirm popup is shown. The request is sent only if the
				// tutorial accepts the OnTouchUpgrade step; otherwise nothing changes and the flag
				// stays false.
				if (m_FarmController.OnChangeGolemUpgradeState(TutorialController.GolemUpgradeState.OnTouchUpgrade))
				{
					m_IsUpgradeProcess = true;
					m_FarmController.SendUpgradeUnit(m_UnitDataDict[type].UserUnitId);
					m_LevelUpUnitData.DataCopy(m_UnitDataDict[m_CurrentType]);
				}
			}

			else
			{
				// ゴーレム強化中
				m_IsUpgradeProcess = true;

				// Fencer's icon and an empty name stay as defaults if m_CurrentType matches none
				// of the cases below, such as None.
				string unitName = string.Empty;
				Tallafen.Common.PopupItem.ItemType iconType = Tallafen.Common.PopupItem.ItemType.StrengthGolemFencer;

				switch (m_CurrentType)
				{
				case UnitType.Fencer: iconType = Tallafen.Common.PopupItem.ItemType.StrengthGolemFencer; unitName = Util.Translate("GOLEM_FENCER"); break;
				case UnitType.Magician: iconType = Tallafen.Common.PopupItem.ItemType.StrengthGolemMagician; unitName = Util.Translate("GOLEM_MAGICIAN"); break;
				case UnitType.Angel: iconType = Tallafen.Common.PopupItem.ItemType.StrengthGolemAngel; unitName = Util.Translate("GOLEM_ANGEL"); break;
				case UnitType.Devil: iconType = Tallafen.Common.PopupItem.ItemType.StrengthGolemDevil; unitName  = Util.Translate("GOLEM_DEVIL"); break;
				case UnitType.Dragon: iconType = Tallafen.Common.PopupItem.ItemType.StrengthGolemDragon; unitName = Util.Translate("GOLEM_DRAGON"); break;
				case UnitType.Stick: iconType = Tallafen.Common.PopupItem.ItemType.StrengthGolemStick; unitName = Util.Translate("STICK"); break;
				}
				// The translated confirm text is used as a format string, and the translated unit
				// name fills its first placeholder.
				string title = string.Format(Util.Translate("FARM_LAB_UPGRADE_CONFIRM"), unitName);

				List<Tallafen.Common.PopupItem> items = new List<Tallafen.Common.PopupItem>(){
					new Tallafen.Common.PopupItem( Tallafen.Common.PopupItem.ItemType.Money ,Tallafen.Common.PopupItem.DisplayType.Consumption , m_UnitDataDict[m_CurrentType].UpgradeMana , Tallafen.Common.PopupItem.InputSizeType.Normal ,true ),
					new Tallafen.Common.PopupItem( iconType ,Tallafen.Common.PopupItem.DisplayType.Consumption , m_UnitDataDict[m_CurrentType].UpgradeGolem , Tallafen.Common.PopupItem.InputSizeType.Normal ,true ),
				};

				// The popup lists the mana cost and the golem cost of the current type. Yes sends
				// the request and stores the snapshot; any other button clears the flag so that
				// upgrading can be tried again.
				Tallafen.Common.PopupBase<Tallafen.Common.PopupDialog>.I.OpenConsumption(title,items,(Tallafen.Common.PopupDialog.ButtonType btnType)=>{
					if (btnType == Tallafen.Common.PopupDialog.ButtonType.Yes){
						m_FarmController.SendUpgradeUnit(m_UnitDataDict[type].UserUnitId);
						m_LevelUpUnitData.DataCopy(m_UnitDataDict[m_CurrentType]);
					}
					else{
						// ゴーレム強化キャンセル
						m_IsUpgradeProcess = false;
					}
				},string.Empty);
			}
		}
		#endregion

		/// <summary>
		/// Slide drags go to whichever subview belongs to the current state: the list in SELECT,
		/// the upgrade view otherwise.
		/// </summary>
		public void OnMove( Vector2 move ) {
			if( GetCurrentStateNo() == LabState.SELECT ){
				m_SelectView.OnMove( move );
			}

			else{
				m_UpgradeView.OnMove( move );
			}
		}

		public UnityEngine.Object GetObject() {
			return this;
		}
		public void ShowModel() {
			// The model is chosen by the current type and by that type's level in the dictionary.
			m_Lab3dManager.ShowModel( m_CurrentType , m_UnitDataDict[m_CurrentType].Level )   ;
		}
		public void HideModel() {
			m_Lab3dManager.HideModel();
		}
		public void UpgradeModel() {
			m_Lab3dManager.VerUpModel( m_CurrentType , m_UnitDataDict[m_CurrentType].Level );
		}


		//=============================================================================
		// Home部屋画像接続
		//=============================================================================
		public void SetHomeImages (JSONObject data)
		{
			// Reads the "houseInterior" object, whose numeric "atlas" and "imageId" fields are
			// cast to int.
			JSONObject homeData = data.GetField("houseInterior");
			SetBg ((int)homeData.GetField("atlas").n, (int)homeData.GetField("imageId").n);
		}
		
		//---------------------------------------------------------------------------
		// 背景画像を設定する
		//---------------------------------------------------------------------------
		private void SetBg( int atlasId , int bgId )
		{
			m_BgAtlas = m_FarmController.GetAtlas (Ast.FarmBgAtlas, atlasId);
			
			// "ROOM_000" is a custom numeric format whose letters are copied as written, e.g. bgId
			// 7 gives "ROOM_007" and 1234 gives "ROOM_1234"; that name is then looked up in the
			// chosen atlas.
			m_Bg.SetSprite( m_BgAtlas , m_BgAtlas.GetIndexByName( bgId.ToString("ROOM_000") ) , false );
		}


		//=============================================================================
		// UIフェーダーが消えている間にコールバック接続
		//=============================================================================

		public void OnOpen() {
			// OnOpen hides the 3D model while a UI overlay is open in the upgrade state, and
			// OnClose shows it again; in SELECT, neither does anything.
			if (GetCurrentStateNo () == LabState.UPGRADE) {
				this.HideModel ();
			}
		}

		public void OnClose() {
			if (GetCurrentStateNo () == LabView.LabState.UPGRADE) {
				this.ShowModel ();
			}
		}
	}
}
