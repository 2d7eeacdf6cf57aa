/*
 * Drives the quest menu's four inner screens (chapter list, story list, stage list and party) as a
 * state machine, with one child manager per screen created under this view in OnInit. Each
 * ChangeStateTo method records the requested state, stores the selection in the shared
 * QuestManager context, fetches server data where needed and switches the state manager, whose
 * state classes show and hide the matching manager. A response carrying "error" or "message" opens
 * an OK dialog and ends that callback. Stage data, map sprites and banners arrive asynchronously,
 * so those callbacks compare m_RequestState and drop their work once another screen has been
 * requested. OnInit must run first, since it creates the managers and registers the states.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
	public class QuestListView : ViewBase<QuestController>, IQuestList
	{
		// ==============================================
		//	定数
		// ==============================================

		/**
			状態
		*/
		public enum State
		{
			CHAPTER_LIST,
			STORY_LIST,
			STAGE_LIST,
			PARTY,
		};

		/**
			リソース
		*/
		[System.Serializable]
		class Prefabs
		{
			/// <summary>
			/// Each prefab is instantiated once in OnInit and must carry the matching manager
			/// component, because the GetComponent result is stored and used without a null check.
			/// </summary>
			public GameObject m_ChapterListManager;
			public GameObject m_StoryListManager;
			public GameObject m_StageListManager;
			public GameObject m_PartyManager;
		};

		// ==============================================
		//	変数
		// ==============================================
		/**
			リソース
		*/
		[SerializeField]
		private Prefabs prefabs;

		/**
			ステート管理
		*/
		protected StateManager<QuestListView.State, QuestListView> m_StateManager = new StateManager<QuestListView.State, QuestListView>();

		// 要求ステート
		private State m_RequestState = State.CHAPTER_LIST;

		// CALLBACK
		System.Action m_CallBack = null;

		/// <summary>
		/// Stays null until the first chapter/story response, then is rebuilt on every response
		/// with a dummy chapter (id 0) at index 0, so real chapters start at index 1.
		/// </summary>
		public List<QuestController.ChapterInfo> m_chapterInfos = null;

		public List<QuestController.StoryInfo> m_AreaInfos = null;

		public List<QuestController.StageInfo> m_QuestInfos = null;

		// 各コントローラ
		private ChapterListManager m_ChapterListController;
		private StoryListManager m_StoryListController;
		private StageListManager m_StageListController;
		private PartyManager m_PartyController;
		// ==============================================
		//	関数
		// ==============================================

		/**
		  ステート変更
		*/
		public void ChangeState(State state)
		{
			// Switches the state manager without touching m_RequestState, so pending stage-list
			// callbacks still compare against the earlier request.
			m_StateManager.Change(state);
		}

		public QuestListView.State CurrentState()
		{
			return m_StateManager.CurrentStateNo;
		}

		// ==============================================
		// プロパティ
		// ==============================================
		public State RequestState
		{
			get { return this.m_RequestState; }
			set { this.m_RequestState = value; }
		}

		public System.Action CallBack
		{
			get { return this.m_CallBack; }
			set { this.m_CallBack = value; }
		}




		public void ChangeStateToChapterList()
		{
			// Setting the request first makes pending stage-list and banner callbacks see that the
			// stage list is no longer wanted.
			this.m_RequestState = State.CHAPTER_LIST;
			m_StateManager.Change(State.CHAPTER_LIST);
			// ヘッダとフッター表示
			Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_CHAPTER_SELECT"));
		}

		public void ChangeStateToStoryList( int cId , bool reload )
		{
			Tallafen.Common.UiController.GetInstance().SetBgVisible(true);
			
			this.m_RequestState = State.STORY_LIST;

			var context = QuestManager.I.GetContext();

			context.SelectedChapterId = cId;
			// With reload false the story manager is re-initialised from the StoryInfoAll it
			// already holds. With reload true the chapter/story list is fetched again at level 1
			// and Init/Show run only in the response callback, while the state switch below
			// happens at once, before that data arrives.
			if( reload == false )
			{
				this.m_StoryListController.Init( cId, this ,false );
				// ストーリー一覧
				m_StoryListController.Show( reload );
			}
			else
			{
				// APIからクエストデータを取得
				RequestChapterStoryList(
					1,
					delegate {
						this.m_StoryListController.Init( cId, this,reload );
						// ストーリー一覧
						m_StoryListController.Show( reload );
					}
				);
			}



			m_StateManager.Change(State.STORY_LIST);
		}

		/**
			ステージ一覧状態へ移行
		*/
		public void ChangeStateToStageList( int sId , bool isShowPopup , bool isPointAnim , bool isStoryClear)
		{
			// Set before any request so the asynchronous callbacks below can tell whether this
			// stage-list request is still the current one.
			this.m_RequestState = State.STAGE_LIST;
			this.GetStageListController().ForceScrollMove = isStoryClear;

			var context = QuestManager.I.GetContext();
			context.SelectedStoryId = sId;
			// Emptied so stages from another story cannot be used; SetStages refills it when the
			// stage-list response arrives.
			context.Stages.Clear();
			
			var param = new Hashtable();
			param.Add("storyId", sId);
			param.Add( "isStoryClear", isStoryClear );
			
			// --- ストーリータイトル取得 ---
			if( string.IsNullOrEmpty(this.GetStageListController().TitleName) ){
				// The title is requested only while the stage manager holds none; on error or
				// message the dialog opens and the title stays empty.
				HTTP.AjaxRequest( "quest/get-story-title", param, new WWWJsonResponse(
					delegate(JSONObject data) {
						if( data.GetField( "error" ) != null ){
							PopupBase<PopupDialog>.I.OpenOk( data.GetField( "error" ).str , delegate(PopupDialog.ButtonType bType){
								switch (bType)
								{
								case (PopupDialog.ButtonType.Ok):
									
									break;
								};
							});
							return;
						}
						if (data.GetField("message") != null)
						{
							PopupBase<PopupDialog>.I.OpenOk(data.GetField("message").str, delegate (PopupDialog.ButtonType bType) {
								switch (bType)
								{
									case (PopupDialog.ButtonType.Ok):
										break;
								};
							});
							return;
                        }
						this.GetStageListController().TitleName = data.GetField( "title" ).str;
					}
				), null , null , null);
			}

			// --- ステージリスト取得 ---
			Controller.UiController.NativeSceneManager.ShowCommunicating();
			// The delegate passed as the last argument hides the loading indicator shown just
			// above.
			HTTP.AjaxRequest( "quest/stage-list", param, new WWWJsonResponse(
				delegate(JSONObject data) {
					if( data.GetField( "error" ) != null ){
						PopupBase<PopupDialog>.I.OpenOk( data.GetField( "error" ).str , delegate(PopupDialog.ButtonType bType){
							switch (bType)
							{
							case (PopupDialog.ButtonType.Ok):
								
								break;
							};
						});
						return;
					}
					if (data.GetField("message") != null)
					{
						PopupBase<PopupDialog>.I.OpenOk(data.GetField("message").str, delegate (PopupDialog.ButtonType bType) {
							switch (bType)
							{
								case (PopupDialog.ButtonType.Ok):
									break;
							};
						});
						return;
					}
					// The stages are then read as context.Stages[context.SelectedLevel], so
					// SelectedLevel must be a level present in this response.
					context.SetStages( data.GetField( "stages" ) );
					AstHelper.LoadFromStageMapAsSpriteAsync( Ast.StageMap , context.SelectedStoryId , delegate (Sprite sprite) {
						// 状態が変わっていたら何もしない
						if( m_RequestState != State.STAGE_LIST ){
							return;
						}

						this.GetStageListController().SelectedMap = sprite;
						// Init receives the inverse of isShowPopup; for example a return from the
						// party screen passes isShowPopup true, so false is sent here and the
						// stage popup opens just below.
						this.GetStageListController().Init(context.Stages[context.SelectedLevel], this, !isShowPopup, isPointAnim);
						this.GetStageListController().gameObject.SetActive(true);
						
						if (isShowPopup)
						{
							var stages = context.Stages[context.SelectedLevel];
							// First throws InvalidOperationException when no stage matches, so a
							// caller passing isShowPopup true needs SelectedStageId to be among
							// the current level's stages.
							var stage = stages.Where(s => s.stageId == context.SelectedStageId).First();
							this.GetStageListController().ShowPopup(stage);
						}
						gameObject.GetComponent<FlexibleScreen>().Refresh();

						// ステージリスト表示時にイベントバナー取得
						RequestEventBanner();
					});
					
				}
			), null , null ,delegate () { 
               Controller.UiController.NativeSceneManager.HideLoading(); 
			});

			// The state switch does not wait for the responses: the state is entered and the
			// header title blanked at once, while the manager is activated later in the sprite
			// callback.
			if( m_RequestState == State.STAGE_LIST )
			{
				m_StateManager.Change(State.STAGE_LIST);
				// ヘッダとフッター表示
                Controller.UiController.SetTitle(string.Empty);
			}
		}

		/**
			ステージリスト内での難易度変更
		*/
		public void ChangeLevel(int level)
		{
			// Worked case: ChangeLevel(2) sets SelectedLevel to 2, reloads the same story's map
			// sprite and passes Stages[2] with false and true. Stages are not fetched again, and
			// unlike ChangeStateToStageList there is no m_RequestState check in the callback.
			bool isPointAnim = true;	// ポイント演出ON
			bool isShowPopup = true;	// show popup
			var context = QuestManager.I.GetContext();
			context.SelectedLevel = level;
			AstHelper.LoadFromStageMapAsSpriteAsync( Ast.StageMap , context.SelectedStoryId , delegate (Sprite sprite) {
				this.GetStageListController().SelectedMap = sprite;
				this.GetStageListController().ChangeLevel(context.Stages[context.SelectedLevel], !isShowPopup, isPointAnim);
				gameObject.GetComponent<FlexibleScreen>().Refresh();
			});
		}

		public void ChangeStateToParty()
		{
			// The state change comes before Init and Show, so QuestState_Party.OnEnter activates
			// the party object before it is initialised.
			this.m_RequestState = State.PARTY;
			m_StateManager.Change(State.PARTY);
			
			this.m_PartyController.Init( this );
			this.m_PartyController.Show();
		}

		/**
			チャプター情報リストを取得
			@return チャプター情報リスト
		*/
		public List<QuestController.ChapterInfo> GetChapterInfos(){

			return this.m_chapterInfos;
		}

		/**
			エリア情報リストを取得
			@return エリア情報リスト
		*/
		public List<QuestController.StoryInfo> GetAreaInfos(){

			return this.m_AreaInfos;
		}

		/**
			クエスト情報リストを取得
			@return クエスト情報リスト
		*/
		public List<QuestController.StageInfo> GetQuestInfos(){

			return this.m_QuestInfos;
		}

		/**
			チャプターリストマネージャの取得
		*/
		public ChapterListManager GetChapterListController()
		{
			return m_ChapterListController;
		}

		/**
			ストーリーリストマネージャの取得
		*/
		public StoryListManager GetStoryListController()
		{
			return m_StoryListController;
		}

		/**
			ステージリストマネージャの取得
		*/
		public StageListManager GetStageListController()
		{
			return m_StageListController;
		}
		
		/**
			パーティ編成マネージャの取得
		*/
		public PartyManager GetPartyController()
		{
			return m_PartyController;
		}
		

		/// <summary>
        /// Init
        /// </summary>
        protected override void OnInit()
        {
			// The camera stays off until OnShow turns it on.
			this.m_Camera.gameObject.SetActive(false);

			var context = QuestManager.I.GetContext();
			// The level resets to 1 on every init, and the chapter/story request below is sent
			// with that level.
			context.SelectedLevel = 1;

			// チャプターリスト表示
    		var chapterListPrefab = Instantiate(prefabs.m_ChapterListManager,Vector3.zero,Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;
			chapterListPrefab.transform.parent = base.transform;
			chapterListPrefab.transform.localPosition = Vector3.zero;

			m_ChapterListController = chapterListPrefab.GetComponent<ChapterListManager>();

			// キャラ立ち絵の出現演出をスキップしている場合はリセットする
			m_ChapterListController.InitSlide();
			
			// APIからクエストデータを取得
			// ストーリー取得API
			RequestChapterStoryList( context.SelectedLevel , null);


			// ストーリー一覧表示
    		var storyListPrefab = Instantiate(prefabs.m_StoryListManager,Vector3.zero,Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;
			storyListPrefab.transform.parent = base.transform;
			storyListPrefab.transform.localPosition = Vector3.zero;

			// Created after the chapter/story request has been sent; that response clears and
			// fills StoryInfoAll on this manager, so the manager must exist by the time the
			// response is handled.
			m_StoryListController = storyListPrefab.GetComponent<StoryListManager>();
			m_StoryListController.Init();
			
			// ステージ一覧表示
    		var stageListPrefab = Instantiate(prefabs.m_StageListManager,Vector3.zero,Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;
			stageListPrefab.transform.parent = base.transform;
			stageListPrefab.transform.localPosition = Vector3.zero;

			m_StageListController = stageListPrefab.GetComponent<StageListManager>();

			// パーティ編成一覧表示
    		var partyListPrefab = Instantiate(prefabs.m_PartyManager,Vector3.zero,Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;
			partyListPrefab.transform.parent = base.transform;
			partyListPrefab.transform.localPosition = Vector3.zero;

			m_PartyController = partyListPrefab.GetComponent<PartyManager>();

			// All four states are registered last, after every manager exists, because each
			// state's OnEnter and OnExit reach the managers through the getters.
			m_StateManager.AddState( State.CHAPTER_LIST, typeof(QuestState_ChapterList) , this );
			m_StateManager.AddState( State.STORY_LIST , typeof(QuestState_StoryList) , this );
			m_StateManager.AddState( State.STAGE_LIST , typeof(QuestState_StageList) , this );
			m_StateManager.AddState( State.PARTY , typeof(QuestState_Party) , this );

        }

		/// <summary>
        /// 開始アニメーション
        /// </summary>
		public override void OnShow()
		{
			this.m_Camera.gameObject.SetActive(true);
			// Only CHAPTER_LIST shows its manager here; any other state keeps the display it
			// already had.
			State state = CurrentState();

			switch( state )
			{
				case State.CHAPTER_LIST :
				{
					// チャプター情報をサブメニュー表示
					m_ChapterListController.Show();
				}
				break;
			}
		}

		/// <summary>
        /// 隠しアニメーション
        /// </summary>
		public override void OnHide()
		{
			this.m_Camera.gameObject.SetActive(false);
		}

		/// <summary>
		/// Each case steps back one level: the chapter list returns to the QuestController TOP
		/// state, the story list to the chapter list, the stage list to the story list and the
		/// party screen to the stage list.
		/// </summary>
		public override void OnTouchBackButton(){

			var context = QuestManager.I.GetContext();
			switch (CurrentState()){
				case State.CHAPTER_LIST:
					// フェードインするか
					GetChapterListController().isToNext = false;
					Controller.TopView.isFromPrev = false;
					// チャプターリスト消す
					GetChapterListController().Hide();
					Controller.ChangeState( QuestController.State.TOP );
					break;
				case State.STORY_LIST:
					// フェードインするか
					GetStoryListController().isToNext = false;

					// フェードインするか
					GetChapterListController().isFromPrev = false;
					GetStoryListController().Hide();

					ChangeStateToChapterList();
					break;
				case State.STAGE_LIST:
					// The stage list is left only when the stage manager's own OnTouchBackButton
					// returns true.
					if( GetStageListController().OnTouchBackButton() ){
						GetStoryListController().isFromPrev = false;// フェードインするか
						GetStageListController().Hide();

						ChangeStateToStoryList( context.SelectedChapterId , false );
					}
					break;
				// Back first closes an open item-list popup, then an open clear-time popup; only
				// when neither is open does it return to the stage list with the popup for the
				// selected stage shown.
				case State.PARTY:
					if( GetPartyController() != null && GetPartyController().IsOpenItemListPopuop()  ){
						GetPartyController().ClosePopup();
					}else if( GetPartyController() != null && GetPartyController().IsOpenClearTimePopuop() ){
						GetPartyController().CloseClearTimePopup();
					}else{
						//ステージリストへ
						ChangeStateToStageList( context.SelectedStoryId , true , false , false);
						// クリアかけたタイム表示
						Tallafen.Common.UiController.GetInstance().UiHeader.SetClearTimeButtonVisiBle( false );
					}
					break;
			}
		}

		/// <summary>
		/// Linear search; returns null when no chapter matches, returns the dummy entry for id 0,
		/// and dereferences null if called before the first chapter list has arrived.
		/// </summary>
		public QuestController.ChapterInfo GetChapterInfo( int chapterID ){

			QuestController.ChapterInfo info = null;

			for( int i = 0 ; i < this.m_chapterInfos.Count ;i++){
				QuestController.ChapterInfo temp_info = this.m_chapterInfos[i];

				if( temp_info.chapterId == chapterID ){
					info = temp_info;
					break;
				}
			}

			return info;
		}

		/// <summary>
		/// The banner is shown only if the stage list is still requested when the response arrives
		/// and "stageBannerImage" is present and not JSON null.
		/// </summary>
		public void RequestEventBanner()
		{
			HTTP.AjaxRequest("info/list", null,
				new WWWJsonResponse(
					delegate (JSONObject data)
					{
						if (data.GetField("error") != null)
						{
							PopupBase<PopupDialog>.I.OpenOk(data.GetField("error").str, delegate (PopupDialog.ButtonType bType) {
								switch (bType)
								{
									case (PopupDialog.ButtonType.Ok):

										break;
								};
							});
							return;
						}
						if (data.GetField("message") != null)
						{
							PopupBase<PopupDialog>.I.OpenOk(data.GetField("message").str, delegate (PopupDialog.ButtonType bType) {
								switch (bType)
								{
									case (PopupDialog.ButtonType.Ok):
										break;
								};
							});
							return;
						}
						// 状態が変わっていたら何もしない
						if (m_RequestState != State.STAGE_LIST)
						{
							return;
						}

						if (data.HasField("stageBannerImage")) {
							JSONObject ary = data.GetField("stageBannerImage");
							if (ary.type != JSONObject.Type.NULL){
								GetStageListController().ShowStageEventBanner(ary);
							}
						}

					}
				), null, null, null);
		}


		/// <summary>
		/// Returns to the chapter list with the chapter intro skipped, then hides the chapter
		/// items, the incentive banner and any stage popup.
		/// </summary>
		public void RestartInitSet(){
			// チャプター情報を飛ばす
			this.m_ChapterListController.skipPlayInit = true;

			this.ChangeStateToChapterList();
			this.m_ChapterListController.HideAllSet();
			this.m_StoryListController.SetIncentiveHeader( false );// バナー非表示
			this.GetStageListController().ClosePopup();
		}

		public void RequestChapterStoryList( int selectedLevel , System.Action onComplete )
		{
			var param = new Hashtable();
			param.Add("level", selectedLevel);

			var request = new WWWJsonResponse(
				delegate(JSONObject data) {
					// Runs before the error checks, so the indicator shown by ShowCommunicating is
					// hidden on every response that reaches this callback.
					Controller.UiController.NativeSceneManager.HideLoading();
					if (data.GetField("error") != null)
					{
						PopupBase<PopupDialog>.I.OpenOk(data.GetField("error").str, delegate (PopupDialog.ButtonType bType) {
							switch (bType)
							{
								case (PopupDialog.ButtonType.Ok):

									break;
							};
						});
						return;
					}
					if (data.GetField("message") != null)
					{
						PopupBase<PopupDialog>.I.OpenOk(data.GetField("message").str, delegate (PopupDialog.ButtonType bType) {
							switch (bType)
							{
								case (PopupDialog.ButtonType.Ok):
									break;
							};
						});
						return;
					}
					
					// A new list replaces the old one each time; the dummy chapter added next
					// occupies index 0.
					m_chapterInfos = new List<QuestController.ChapterInfo>();
					
					// ダミーのチャプターを挿入
					var dummyInfo = new QuestController.ChapterInfo();

					dummyInfo.chapterId = 0;
					m_chapterInfos.Add(dummyInfo);
					
					// チャプター情報
					foreach (JSONObject obj in data.GetField("chapters").list){
						QuestController.ChapterInfo info = new QuestController.ChapterInfo();
						
						info.name = obj.GetField("title").str;
						// Convert.ToInt16 rounds the JSON number to the nearest integer and throws
						// OverflowException for values outside the short range.
						info.chapterId = System.Convert.ToInt16( obj.GetField("id").n );
						info.level = System.Convert.ToInt16( obj.GetField("level").n );
						info.isNew = obj.GetField("newFlg").b;
						info.isClear = obj.GetField("clearFlg").b;
						info.incentives = obj.GetField("incentives");
						info.storyClearP = System.Convert.ToInt32( obj.GetField("storyClearP").n );
						info.stageClearP = System.Convert.ToInt32( obj.GetField("stageClearP").n );
						info.isBeingBuilt = obj.HasField("beingBuiltFlg") ? obj.GetField("beingBuiltFlg").b : false;
						
						m_chapterInfos.Add(info);
					}
					
					// チャプターリストクラスへセット
					m_ChapterListController.Init( m_chapterInfos , this );

					// ストーリー情報
					this.GetStoryListController().StoryInfoAll.Clear();
					// StoryInfoAll is cleared just before this loop, so it holds only stories from
					// this response, across every chapter.
					foreach (JSONObject obj in data.GetField("stories").list){
						QuestController.StoryInfo info = new QuestController.StoryInfo();
						
						info.name = obj.GetField("title").str;
						info.chapterId = System.Convert.ToInt16( obj.GetField("chapterId").n );
						info.storyId = System.Convert.ToInt16( obj.GetField("id").n );
						info.no = System.Convert.ToInt16( obj.GetField("no").n );
						info.isNew = obj.GetField("newFlg").b;
						info.isClear = obj.GetField("clearFlg").b;
						info.isClearNormal = obj.GetField("clearNormal").b;
						info.isClearDifficult = obj.GetField("clearDifficult").b;
						info.isClearChallenge = obj.GetField("clearChallenge").b;
						info.isClearAmazing = obj.HasField("clearAmazing") ? obj.GetField("clearAmazing").b : false;
						if (obj.HasField("googlePlayReview")) {
							info.isGooglePlayReview = obj.GetField("googlePlayReview").b;
						}
						this.GetStoryListController().StoryInfoAll.Add(info);
					}
					
					// クエスト最大到達レベルを設定
					if( data.HasField("questMaxLevel") ){
						// Defaults to 3 when the response has no questMaxLevel.
						QuestManager.I.SetQuestMaxLevel( System.Convert.ToInt16( data.GetField("questMaxLevel").n ) );
					}else{
						QuestManager.I.SetQuestMaxLevel( 3 );
					}

					// クエスト最終チャプターを設定
					if( data.HasField("lastChapterId") ){
						QuestManager.I.SetLastChapterId( System.Convert.ToInt16( data.GetField("lastChapterId").n ) );
					}else{
						// Defaults to 99 when the response has no lastChapterId.
						QuestManager.I.SetLastChapterId( 99 );
					}

					// バトロワ解放チャプターの設定
					if (data.HasField("sealChapterId")) {
						// Unlike the two values above, this seal id has no default; when the field
						// is missing, the value QuestManager already holds stays unchanged, and
						// the same applies to sealStoryId.
						QuestManager.I.SetSealChapterId( System.Convert.ToInt16( data.GetField("sealChapterId").n ) );

					}

					// バトロワ解放ストーリーの設定
					if (data.HasField("sealStoryId")) {
						QuestManager.I.SetSealStoryId( System.Convert.ToInt16( data.GetField("sealStoryId").n ) );

					}


					// Called only on the success path; an error or message response ends the
					// callback before this point.
					if( onComplete != null){
						onComplete();
					}
				}
			);

			// Shown just before sending; the response callback hides it.
			Controller.UiController.NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("quest/chapter-story-list", param, request , null, null, null);
		}
	}
}
