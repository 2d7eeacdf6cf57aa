/*
 * Runs the pre-battle ready screen for a one-on-one match. Init reads both players' PvP records
 * from the battle data JSON, choosing the host or client entry by which slot is ours, and fills
 * the name, rank, power and streak labels on each side. OnOpen starts a 30-second countdown and
 * registers the leave, disconnect, prepare, cancel and sortie socket handlers, and OnClose removes
 * them. Pressing start, or letting the countdown run out unmatched, posts a golem-use request and,
 * on success, broadcasts our start order. The room owner sends the sortie packet once every active
 * slot is prepared, and the sortie packet plays the sortie on the other side.
 */
using System.Collections.Generic;
using System;
using Tallafen.Coop;
using Tallafen.Common;
using SlotInfo = Tallafen.Common.RoomModel.SlotInfo;
using ex2D;
using System.Collections;
using System.Linq;
using UnityEngine;


namespace Tallafen.Battle
{
	/// <summary>
	/// 対人戦の編成と「みんなの準備ができていません！」が表示されている画面のクラス
	/// </summary>
	public class PvPUiReady : UIReady	
	{
		[SerializeField]
		EventDispatcher				eventDispatcher;
		[SerializeField]
		CoopBattleButton			m_PrepareButton;
		/// <summary>
		/// Once true, the leave and disconnect handlers return early, so a second event cannot open
		/// another dialog or leave the room twice.
		/// </summary>
		bool						m_ForceClose = false;

		// 敵情報
		[SerializeField]
		private ReadyList			enemyReadyList; 
		[SerializeField]
		private TextMesh			enemyWinCount;
		[SerializeField]
		private AutoResizeTextMesh	enemySumPower;
		[SerializeField]
		private TextMesh			enemyName;
		[SerializeField]
		private TextMesh			enemyRank;

		// 自分情報
		[SerializeField]
		private TextMesh			myWinCount;
		[SerializeField]
		private AutoResizeTextMesh	mySumPower;
		[SerializeField]
		private TextMesh			myName;
		[SerializeField]
		private TextMesh			myRank;

		// BATTLE START...
		[SerializeField]
		private GameObject			vsBanner;
		[SerializeField]
		private GameObject			m_BattleStartButton;
		[SerializeField]
		private Sprite				m_StartButtonOn;
		[SerializeField]
		private Sprite				m_StartButtonOff;
		
		int 						m_enemySumPower = 0;					// その他兵力
		public int					m_mySumPower = 0;						// 自兵力	
		private string				m_preCountText;							// 前のカウントのテキスト
		[SerializeField]
		private exSpriteFont		m_Count;								// カウント
		[SerializeField]
		private GameObject			m_Time;
		
		private bool				m_isMatched;							// マッチング済みか
		private readonly float		WAIT_MATCHING_TIME = 30f;				// マッチングまでの時間
		/// <summary>
		/// The countdown and the ready timeout share this value: it counts down from 30 in
		/// _WaitMatchingTime and is then reset to 10 for _WaitReadyTime.
		/// </summary>
		private float				m_WaitMatchingTime = 0;					// マッチングまでの時間
		
		/// <summary>
		/// Init replaces both objects with fresh instances and fills them each time it runs.
		/// </summary>
		public PvPStatus	ownPvPStatus	= new PvPStatus();
		public PvPStatus	enemyPvPStatus	= new PvPStatus();

		/// <summary>
		/// Holds the integer fields copied from a pvp user status JSON object; each is truncated
		/// from the JSON number.
		/// </summary>
		public class PvPStatus
		{
			public int userId;
			public int totalBattleCount;
			public int totalWinCount;
			public int connectionLevel;
			public int consecutiveVictories;
			public int maxConsecutiveVictories;
			public int dayConsecutiveVictories;

			public PvPStatus()
			{
			}
		}
		
		private ReadyList MyReadyList
		{
			get { return m_MyReadyList; }
		}
		
		protected Camera OverviewCamera 
		{
			get {return this.eventDispatcher.camera;}
		}
		
		public int EnemySumPower {
			get { return m_enemySumPower; }
		}

		public int MySumPower {
			get { return m_mySumPower;	}
		}
		
		protected override int ReadyCharaCount 
		{
			get {return 7;}
		}
		protected override int RegularCount 
		{
			get {return 3;}
		}

		/// <summary>
		/// 7 ready characters minus 3 regulars gives 4.
		/// </summary>
		protected int UnsortieCharaCount 
		{
			get {return this.ReadyCharaCount - this.RegularCount;}
		}

		protected override int PlayerNum 
		{
			get { return CoopManager.I.PlayerNum; }
		}

		/// <summary>人対戦時デッキ情報通信が可能である</summary>
		protected override bool IsCanDeckChange
		{
			// Deck changes are blocked once our own slot status is PREPARE_BATTLE, on top of
			// whatever the base class requires.
			get { return base.IsCanDeckChange && CoopManager.I.GetMySlotInfo ().status != (int)SlotInfo.Status.PREPARE_BATTLE; }
		}
		
		
		/// <summary>インスタンス初期化メソッド</summary>
		public override void Init()
		{	
			base.Init();
			m_ForceClose = false;
			
			// ボタンを使えるように
			this.SetButtonEnable();

			// きれいなデータをslotInfoList内のSlotInfoインスタンスから取得
			var slotInfos = CoopManager.I.GetActiveSlotInfosWithoutMySlot () ;
			// Needs at least one other active slot; First throws on an empty sequence, and only
			// the first other slot is treated as the opponent.
			var enemySlotInfo = slotInfos.First();
			SlotInfo	mySlotInfo = CoopManager.I.GetMySlotInfo ();

			// 戦力取得
			this.ownPvPStatus = new PvPStatus();
			this.enemyPvPStatus = new PvPStatus();
			JSONObject battleData = new JSONObject(CoopManager.I.battleData);
			JSONObject ownData;
			JSONObject enemyData;
			// As host, our record is hostPvpUserStatus and the opponent's is clientPvpUserStatus;
			// as client the two are swapped.
			if (mySlotInfo.IsHost) {
				ownData = battleData.GetField("userBattleCurrent").GetField("hostPvpUserStatus");
				enemyData = battleData.GetField("userBattleCurrent").GetField("clientPvpUserStatus");
			} else {
				ownData = battleData.GetField("userBattleCurrent").GetField("clientPvpUserStatus");
				enemyData = battleData.GetField("userBattleCurrent").GetField("hostPvpUserStatus");
			}
			this.ownPvPStatus.userId = (int)ownData.GetField("userId").n;
			this.ownPvPStatus.totalBattleCount = (int)ownData.GetField("totalBattleCount").n;
			this.ownPvPStatus.totalWinCount = (int)ownData.GetField("totalWinCount").n;
			this.ownPvPStatus.connectionLevel = (int)ownData.GetField("connectionLevel").n;
			this.ownPvPStatus.consecutiveVictories = (int)ownData.GetField("consecutiveVictories").n;
			this.ownPvPStatus.maxConsecutiveVictories = (int)ownData.GetField("maxConsecutiveVictories").n;
			this.ownPvPStatus.dayConsecutiveVictories = (int)ownData.GetField("dayConsecutiveVictories").n;

			this.enemyPvPStatus.userId = (int)enemyData.GetField("userId").n;
			this.enemyPvPStatus.totalBattleCount = (int)enemyData.GetField("totalBattleCount").n;
			this.enemyPvPStatus.totalWinCount = (int)enemyData.GetField("totalWinCount").n;
			this.enemyPvPStatus.connectionLevel = (int)enemyData.GetField("connectionLevel").n;
			this.enemyPvPStatus.consecutiveVictories = (int)enemyData.GetField("consecutiveVictories").n;
			this.enemyPvPStatus.maxConsecutiveVictories = (int)enemyData.GetField("maxConsecutiveVictories").n;
			this.enemyPvPStatus.dayConsecutiveVictories = (int)enemyData.GetField("dayConsecutiveVictories").n;
			
			// Power totals come from battleController by user id and are reused for the labels
			// below and copied back onto battleController at the end.
			this.m_mySumPower = battleController.GetSumPower(mySlotInfo.userInfo.id);
			this.m_enemySumPower = battleController.GetSumPower(enemySlotInfo.userInfo.id);

			// 自分情報設定
			myName.text = mySlotInfo.userInfo.nm;
			myName.GetComponent<AutoResizeTextMesh>().SetText(mySlotInfo.userInfo.nm);
			myRank.text = "Rank. " + mySlotInfo.userInfo.lv.ToString();
			mySumPower.SetText(m_mySumPower.ToString());
			// The win label shows the current consecutive-victory streak, not totalWinCount.
			myWinCount.text = this.ownPvPStatus.consecutiveVictories.ToString();

			// 相手情報設定
			this.enemyName.GetComponent<AutoResizeTextMesh>().SetText(enemySlotInfo.userInfo.nm);
			this.enemyRank.text = "Rank. " + enemySlotInfo.userInfo.lv.ToString();
			this.enemySumPower.SetText(m_enemySumPower.ToString());
			this.enemyWinCount.text = this.enemyPvPStatus.consecutiveVictories.ToString();

			this.m_WinText.text = "クリスタルを1つでも多く奪え！";
			
			// 相手RLの設定
			var ulist = battleController.units.Where ((Unit u) => u.unitFolder.userId == enemySlotInfo.userInfo.id).ToList () ;
			enemyReadyList.Init (ulist, 0, 7, this.PlayerNum, false) ;

			// BattleController 上にも戦力を
			battleController.MySumPower = m_mySumPower;
			battleController.EnemySumPower = m_enemySumPower;
		}
		
		
		/// <summary>ゴーレム使用処理</summary>
		void UseGolem (Action callback)
		{
			// This local takes the singleton and hides the inherited battleController field inside
			// this method.
			BattleController battleController = BattleController.I;
			//つかいます
			battleController.battleStats.state = BattleStats.State.SendResult;
			var ownSideStat = battleController.battleStats.GetBattleSideStats(battleController.battleData.ownSide);
			var ht = new Hashtable();
			ht.Add("stats",battleController.battleStats.Out().ToString());
			ht.Add("key",battleController.battleData.key);
			
			var slist = new List<string>();
			// Builds "number:startNum" for our own non-friend units in number order and joins them
			// with commas. For example, unit 1 starting at 3 and unit 2 starting at 1 give
			// "1:3,2:1".
			foreach(var u in battleController.units.Where(u=>u.battleSide == BattleSide.Own && u.isFriend == 0).OrderBy(u=>u.number)){
				slist.Add(u.number.ToString()+":"+u.startNum.ToString());
			}
			
			ht.Add("startNums",string.Join(",",slist.ToArray()));
			ht.Add("stageId",battleController.battleData.stageId);
			
			var side = battleController.battleData.ownSide;
			var items = battleController.battleData.itemDatas.Where(i=>i.side == (int)side);
			// itemId is sent only when exactly one item belongs to our side; zero or several items
			// send none.
			if(items.Count() == 1) {
				var item = items.First();
				ht.Add("itemId",item.id);
			}

			HTTP.AjaxRequest(
				"pvp/use-golem",
				ht,
				(data) => {
					// An "error" or a "message" field opens an OK dialog that closes the battle
					// and skips the callback. Only a reply with neither field runs the callback.
					if(data.GetField("error")!= null){
						PopupDialog.I.OpenOk(data.GetField("error").str, (bType) => {
							switch(bType) {
							case PopupDialog.ButtonType.Ok:
								battleController.Close(string.Empty, false);
								break;
							}
						});
						return;
					}
					
					if(data.GetField("message") != null) {
						PopupDialog.I.OpenOk(data.GetField("message").str, (bType) => {
							switch(bType) {
							case PopupDialog.ButtonType.Ok:
								battleController.Close(string.Empty, false);
								break;
							}
						});
						return;
					}
					
					if (callback!= null) {
						//消費に成功したらcallback通りに進んでええよ
						callback () ;
					}
				}
			);
		}
		
		
		public void LogSlotInfo(string where)
		{
			foreach (var info in CoopManager.I.SlotInfos)
			{
				if (info.userInfo != null) continue;
			}
		}
		
		
		/// <summary>画面表示時に必要な初期化処理やソケット処理登録・イベント追加を行う</summary>
		protected override void OnOpen()
		{
			base.OnOpen();
			// ボタンを使えるように
			this.SetButtonEnable();
			
			// 残り時間セット
			this.m_WaitMatchingTime = WAIT_MATCHING_TIME;
			
			// カウントスタート
			this.StartCoroutine(_WaitMatchingTime());
			
			// Coopシーンの変更
			CoopManager.I.SetCoopScene(CoopManager.COOP_SCENE.ROOM);

			// ソケットへの待受の登録
			CoopManager.I.AddEvent(PACKET_TYPE.ROOM_LEAVE, Socket_Leaved);
			CoopManager.I.AddEvent(PACKET_TYPE.DISCONNECT, Socket_Disconnected, true);
			CoopManager.I.AddEvent(PACKET_TYPE.BATTLE_SORTIE_PREPARE, Socket_Sortie_Prepared);
			CoopManager.I.AddEvent(PACKET_TYPE.CANCEL_BATTLE_PREPARE, Socket_CancelPrepared);
			CoopManager.I.AddEvent(PACKET_TYPE.BATTLE_SORTIE, Socket_Sortie);
			// Our own connection errors go to MySocket_Disconnected rather than to a packet
			// handler.
			CoopManager.I.OnConnectErrorAction += MySocket_Disconnected;
			this.MyReadyList.OnPositionChanged += OnPositionChanged;
		}
	
		/// <summary>画面を閉じる前に行う初期化処理</summary>
		protected override void OnClose()
		{
			base.OnClose();
			// Undoes each registration made in OnOpen, then calls battleController.ReAddEvent as
			// the last step.
			this.enemyReadyList.EndDisplay();
			
			// 登録した待受イベントの削除
			CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_LEAVE);
			CoopManager.I.RemoveEvent(PACKET_TYPE.DISCONNECT);
			CoopManager.I.RemoveEvent(PACKET_TYPE.BATTLE_SORTIE_PREPARE);
			CoopManager.I.RemoveEvent(PACKET_TYPE.CANCEL_BATTLE_PREPARE);
			CoopManager.I.RemoveEvent(PACKET_TYPE.BATTLE_SORTIE);
			CoopManager.I.OnConnectErrorAction -= MySocket_Disconnected;
			this.MyReadyList.OnPositionChanged -= OnPositionChanged;
			battleController.ReAddEvent();
		}
		
		/// <summary>毎フレーム呼ばれる</summary>
		protected override void Update()
		{
			base.Update();
		}
		
		/// <summary>全員が準備状態に遷移しているかどうか</summary>
		bool IsAllPlayerPrepared()
		{
			// True when no active slot has any status other than PREPARE_BATTLE. With no active
			// slots, Any is false, so the result is true.
			return !CoopManager.I.GetActiveSlotInfos().Any(x => x.status != (int)SlotInfo.Status.PREPARE_BATTLE);
		}
		
		/// <summary>準備ボタンを使えるようにする</summary>
		void SetButtonEnable(bool isInitialize = true)
		{
			// True shows the On sprite and enables the collider. False shows the Off sprite and
			// disables the collider, so the raycasts in the mouse handlers no longer hit the
			// button.
			Sprite startButton = isInitialize ? m_StartButtonOn : m_StartButtonOff;	// ボタン切り分け
			m_BattleStartButton.transform.GetComponent<SpriteRenderer>().sprite = startButton;
			m_BattleStartButton.transform.GetComponent<BoxCollider>().enabled = isInitialize;
		}


		/// <summary>並び順が変更された時に呼ばれる</summary>
		void	OnPositionChanged (int sourceNum, int destNum)	
		{
		}


		/// <summary>戻るキーボタンを押した際に呼ばれる</summary>
		public override void	OnBackKey ()		
		{
		}
		
		/// <summary>対人戦ルーム退室処理メソッド</summary>
		void LeaveRoom()
		{	
			// Sets m_ForceClose before leaving so socket events that arrive meanwhile are ignored.
			// The callback calls the base OnClose, not this class's override, and then closes the
			// battle.
			CoopManager.I.Close();
			m_ForceClose = true;
			
			// ルーム退室
			CoopManager.I.LeaveRoom
			(CoopManager.I.IsRoomOwner(), (result)=>
			{	
				base.OnClose();
				battleController.Close(string.Empty, true);
			});
		}
		
		/// <summary>出撃ボタン処理 ゴーレム使用処理　バトル開始</summary>
		void OnPrepareButton()
		{
			App.PlaySound("BATTLE_READY_GO");
			// Hides the timer, which also stops the countdown sound because _WaitMatchingTime
			// checks m_Time.
			m_Time.SetActive(false);
			
			// マッチング完了
			m_isMatched = true;
			// ゴーレム消費
			UseGolem( () =>
			{
				// OK
				this.battleController.UiController.NativeSceneManager.ShowWaiting ();
				var packet = new Coop_Model_Battle_Sortie_Prepare ();
				packet.startNums = m_MyReadyList.GetStartNums ();
				// A result of -1 is treated as a failed send: loading is hidden and the
				// own-disconnect path runs. Otherwise the button is disabled so a second tap
				// cannot send again.
				if (CoopManager.I.SendRoomPacketBroadcast (packet, true, true) == -1) {
					this.battleController.UiController.NativeSceneManager.HideLoading ();
					this.MySocket_Disconnected ();
				} else {
					this.SetButtonEnable (false);
				}

			});
		}

		public override void PlaySortieSE ()
		{
			// Hides the waiting display that OnPrepareButton showed before the base class plays
			// the sortie sound.
			this.battleController.UiController.NativeSceneManager.HideLoading();
			base.PlaySortieSE();
		}
		
		
		/// <summary>戦闘前編成画面からのバトル開始動作指定メソッド</summary>
		protected override void _OnSortieAnimationEnd()
		{
			// ソケットから全コールバックを削除（パケット受信スレッドが別のPVP用のスレッドを起動させることを防ぐ）
			CoopManager.I.UnregisterRoomPacketRecieveAction();
			
			// After starting the battle, the object is deactivated and OnClose removes this
			// screen's socket handlers. In Unity, deactivating the object also stops its
			// coroutines, including the ready timeout.
			battleController.StartPvp(BattleController.State.InBattle);
			gameObject.SetActive(false);
			OnClose();
		}
		
		/// <summary>対人戦用 マウス押下時最優先処理</summary>
		protected override BattleUIButton.Type OnMouseDown ()
		{			
			// The base hit test runs first. The start button arms BattleStart only in CharaSelect,
			// a thumbnail hit is left alone, and any other hit is raycast again with the overview
			// camera to find the back button.
			BattleUIButton.Type tapType = base.OnMouseDown();

			switch (tapType)
			{
			case BattleUIButton.Type.CoopReadyBattleStart:
				if (m_State == State.CharaSelect) m_TapType = TapType.BattleStart;
				break;			
			case BattleUIButton.Type.UIReadyCharaThumb:
				break;
			default:
				BattleUIButton.Type type = BattleUIButton.Raycast(Input.mousePosition, this.OverviewCamera);
				switch(type)
				{
				case BattleUIButton.Type.CoopReadyBattleBack:
					if (m_State == State.CharaSelect) m_TapType = TapType.Back;
					break;
				default:
					// A hit on anything else clears the pending tap.
					m_TapType = TapType.None;
					break;
				}
				break;
			}
			return tapType;
		}
		

		/// <summary>対人戦用 マウスクリック終了時最優先処理</summary>
		protected override void OnMouseUp()
		{
			base.OnMouseUp();
			
			BattleUIButton.Type type;
			
			// The start action fires only if the tap began on the start button and a raycast on
			// release still finds it under the pointer.
			switch (m_TapType)
			{
			case TapType.BattleStart:
				if (m_State == State.CharaSelect)
				{
					type = BattleUIButton.Raycast(UnityEngine.Input.mousePosition);
					switch (type)
					{
						case BattleUIButton.Type.CoopReadyBattleStart: 
							this.OnPrepareButton();
						break;
					}
				}
				break;
			case TapType.ReadyCharaThumb:
				break;
			}
		}


		/// <summary>自ユーザーのソケット接続断時処理メソッド</summary>
		protected void MySocket_Disconnected() {
			// Only the first own-disconnect opens the dialog; the guard also stops it after any
			// other path has set m_ForceClose.
			if (m_ForceClose) return;
			m_ForceClose = true;
			
			PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_MY_SOCKET_DISCONNECT"), (PopupDialog.ButtonType type) =>
				{
					LeaveRoom();
				}
			);

		}
		
		/// <summary>ソケット接続断時処理メソッド</summary>
        protected void Socket_Disconnected(SlotInfo slotInfo, Coop_Model_Base coopModel) {	
			if (slotInfo == null) return;
			if (m_ForceClose) return;
			
			// The player is removed before the branch, so the PlayerNum check below sees the count
			// after removal.
			CoopManager.I.DeletePlayer(slotInfo);
			
			// ルームのホストユーザーが切断
			if (slotInfo.IsHost)
			{
				m_ForceClose = true;
				
				PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_HOST_USER"), (PopupDialog.ButtonType type) =>
					{
						CoopManager.I.LeaveReady
						(CoopManager.I.IsRoomOwner(), (result)=>
						{
							LeaveRoom();
						});
					}
				);
			}
			// 他のユーザー
			else
			{
				// For a non-host drop, the room is left only if at most one player remains.
				// Otherwise the dialog just informs, and m_ForceClose stays false so later events
				// are still handled.
				m_ForceClose = CoopManager.I.PlayerNum <= 1;		

				var desc = string.Format(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_USER"), slotInfo.userInfo.nm);
				PopupDialog.I.OpenOk(desc, (PopupDialog.ButtonType type) =>
					{
						if(m_ForceClose) CoopManager.I.LeaveReady 
						(CoopManager.I.IsRoomOwner(), (result)=>
						{
							LeaveRoom();
						});
					}
				);
			}
		}
		
		
		/// <summary>ユーザー退室時処理メソッド</summary>
		protected void Socket_Leaved(SlotInfo slotInfo, Coop_Model_Base coopModel) {	
			if (slotInfo == null) return;
			if (m_ForceClose) return;
			CoopManager.I.DeletePlayer(slotInfo);
			
			// ルームのホストユーザーが退室
			if (slotInfo.IsHost)
			{
				// A leaving host always ends the room for us.
				m_ForceClose = true;
				
				PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_LEAVE_HOST_USER"), (PopupDialog.ButtonType type) =>
					{
						CoopManager.I.LeaveReady
						(CoopManager.I.IsRoomOwner(), (result)=>
						{
							LeaveRoom();
						});
					}
				);
			}
			// 他のユーザー
			else
			{
				// Unlike a disconnect, any non-host leave also ends the room, whatever the player
				// count.
				m_ForceClose = true;
				var desc = string.Format(Util.Translate("QUEST_POPUP_DESC_LEAVE_USER"), slotInfo.userInfo.nm);

				PopupDialog.I.OpenOk(desc, (PopupDialog.ButtonType type) =>
					{
						CoopManager.I.LeaveReady
						(CoopManager.I.IsRoomOwner(), (result)=>
						{
							LeaveRoom();
						});
					}
				);
			}		
		}
		
		
		/// <summary>敵位置情報受信処理</summary>
		protected void Socket_UpdatePosition(SlotInfo slotInfo, Coop_Model_Base coopModel) {
			var updatePositionModel = (Coop_Model_Update_Position)coopModel;
		}
		
        /// <summary>The socket sortie readyed.</summary>
        protected void Socket_Sortie_Prepared(SlotInfo slotInfo, Coop_Model_Base coopModel = null) {	
			// Every client marks the sender as prepared, but only the room owner acts beyond that.
			slotInfo.status = (int)SlotInfo.Status.PREPARE_BATTLE;
			CoopManager.I.RegistPlayer(slotInfo);
			var userId = slotInfo.userInfo.id;
			if (CoopManager.I.IsRoomOwner()) {
				// Our own broadcast is skipped here, so only the opponent's order is applied to
				// enemyReadyList.
				if (coopModel.from_user_token != CoopManager.I.GetMyToken()) {
					var preModel = (Coop_Model_Battle_Sortie_Prepare)coopModel;
					// 相手の startNums を反映、並び替えて表示
					enemyReadyList.ChangeUnitDataAll(preModel.startNums);
				}
				// 全員揃ったら
				if (IsAllPlayerPrepared()) {
					// The owner broadcasts the sortie with our start order and then plays the
					// sortie itself. Sortie runs after the send whether or not the send returned
					// -1.
					var model = new Coop_Model_Battle_Sortie();
					model.startNums = m_MyReadyList.GetStartNums ();
					if (CoopManager.I.SendRoomPacketBroadcast (model) == -1) {
						this.MySocket_Disconnected ();
					}
					Sortie ();
				}
			}
		}
		
		/// <summary>The socket cancel readyed.</summary>
		protected void Socket_CancelPrepared(SlotInfo slotInfo, Coop_Model_Base coopModel) {	
			// Puts the sender back to WAITING, so IsAllPlayerPrepared stays false until that
			// player prepares again.
			slotInfo.status = (int)SlotInfo.Status.WAITING;
			CoopManager.I.RegistPlayer(slotInfo);
			var userId = slotInfo.userInfo.id;
		}
		
        /// <summary>ソケット出撃時処理</summary>
        protected void Socket_Sortie(SlotInfo slotInfo, Coop_Model_Base coopModel) {	
			// This is how the side that is not the room owner starts. It applies the sender's
			// order unless the packet came from us, then plays the sortie.
			if (coopModel.from_user_token != CoopManager.I.GetMyToken()) 
			{
				var model = (Coop_Model_Battle_Sortie)coopModel;
				// 相手の startNums を反映、並び替えて表示
				enemyReadyList.ChangeUnitDataAll(model.startNums);
			}
			Sortie ();
		}

		void Sortie() {
			this.PlaySortie ();
		}



		/// <summary>マッチングまでの残り時間</summary>
		private IEnumerator _WaitMatchingTime()
		{
			// Each frame subtracts deltaTime and shows the floor of the remaining time. For
			// example, 9.7 shows "9". The sound plays when the shown digit changes below 10
			// seconds while the timer is visible. A negative value such as -0.3 floors to -1 and
			// shows "0".
			while(m_WaitMatchingTime > 0)
			{
				m_WaitMatchingTime -= Time.deltaTime;
				
				// カウントダウンが終了したら0を表示
				if (Mathf.Floor(m_WaitMatchingTime) < 0)
				{
					m_Count.text = "0";
					
				}
				// 残り10秒を切ったらカウントごとに効果音
				else
				{
					m_preCountText = m_Count.text;
					m_Count.text = Mathf.Floor(m_WaitMatchingTime).ToString();
					if (m_Time.GetActive())
					{
						if (m_preCountText != m_Count.text)
						{
							if (m_WaitMatchingTime < 10f)
							{
								App.PlaySound("BATTLE_LIMIT_10SECOND");
							}
						}
					}
				}
				
				// ループ処理飛ばし
				yield return null;
			}
			
			// マッチング処理
			if (!m_isMatched && gameObject != null)
			{
				// If the player never pressed start, the expired countdown presses it for them.
				OnPrepareButton();
			}
			
			// 再びカウント
			m_WaitMatchingTime = 10.0f; 
			this.StartCoroutine(_WaitReadyTime());
		}
		
		// 準備ボタンが押されenemyReadyList描画開始から10秒以内に敵の準備完了情報がサーバから届かなかった場合
		private IEnumerator _WaitReadyTime()
		{
			// カウント終了
			while(m_WaitMatchingTime > 0)
			{
				m_WaitMatchingTime -= Time.deltaTime;
				
				// ループ処理飛ばし
				yield return null;
			}
			// If the object is still active when the 10 seconds run out, no sortie has started, so
			// the player is told the connection dropped and the room is left.
			m_ForceClose = true;
			PopupDialog.I.OpenOk("相手との通信が途切れました", (PopupDialog.ButtonType type) =>
			                     {
				LeaveRoom();
			});
		}

		public UnityEngine.Object GetObject ()
		{
			return this;
		}
	}
}
