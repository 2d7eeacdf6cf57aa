/*
 * Runs the unit screen's level-up tutorial as a linear state machine, with init, update and exit
 * handlers for each step. _ChangeState runs the old step's exit before the new step's init, and
 * most steps lock colliders, hide the back button or show tap effects on init and undo that on
 * exit. Episode steps play scripted episodes one after another through completion callbacks, while
 * interactive steps are polled on Update for a change in the unit screen's state or an enhancement
 * view flag. Declining the confirmation dialog, or having too little exp, sets m_ResultSkip, so
 * after completion is reported the flow jumps straight to the end step, which hands over to the
 * compo tutorial.
 */
namespace Tallafen.Units {

	using Tallafen.Common;
	using Tallafen.Episode;
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Tutorial state run by a UnitTutorialController owner; it reaches the owner's UnitController
	/// for every UI toggle and screen-state check.
	/// </summary>
	public class State_Tutorial_LevelUp : State<UnitTutorialController>
	{
		
		//===============================================
		// 定数
		//===============================================
		private enum StateLevelUp {
			State_Confirm,						// 確認ダイアログ
			State_Episode1,						// エピソード
			State_TapLevelupTop,				// 強化ボタンをタップするように促す
			State_Episode2,						// エピソード
			State_SelectGetChara,				// 教えてくれたキャラをタップして選択を促す
			State_Episode3,						// エピソード
			State_PushLevelupButton,			// 経験値注入ボタンを促す
			State_LevelupComplete,				// 強化完了
			State_WaitLevelupResult,			// 強化結果画面を待つ
			State_Episode4,						// エピソード
			State_Episode5,						// エピソード
			State_End,							// 終了
        }
		/// <summary>
		/// In the character-select step, only thumbs whose cId equals this value keep their
		/// collider and get the tap mark.
		/// </summary>
		private const int SELECT_CHARA_ID = 310002;
		/// <summary>
		/// Threshold for the exp value parsed from the enhancement view: 80 is below it, so the
		/// injection step is skipped, while 100 lets the step go ahead.
		/// </summary>
		private const int MIN_EXP = 100;

		/// <summary>
		/// Keys into the dictionary passed back by GetTutorialLevelUpEpisodes. Each episode step
		/// reads it with the indexer, so a missing key throws KeyNotFoundException inside that
		/// callback.
		/// </summary>
		private static readonly int EPISODE_NO1			= 1037;
		private static readonly int EPISODE_NO2			= 1038;
		private static readonly int EPISODE_NO3			= 1039;
		private static readonly int EPISODE_NO4			= 1040;
		private static readonly int EPISODE_NO5			= 1041;
		private static readonly int EPISODE_NO6			= 1042;
		private static readonly int EPISODE_NO7			= 1043;
		private static readonly int EPISODE_NO8			= 1044;
		private static readonly int EPISODE_NO9			= 1045;
		private static readonly int EPISODE_NO10		= 1046;

		//===============================================
		// フィールド
		//===============================================
		private StateLevelUp m_State = StateLevelUp.State_TapLevelupTop;
		/// <summary>
		/// Set when the user declines the confirm dialog or lacks MIN_EXP; _NextToState reads it to
		/// go to State_End instead of waiting for the level-up result.
		/// </summary>
		private bool m_ResultSkip;
		private readonly int SECTION_ID = 99997;

		//===============================================
		// パブリック関数
		//===============================================
		public override void OnEnter()
		{
			// m_State starts at State_TapLevelupTop, so this first change runs _ExitTapLevelupTop:
			// it hides the tap effect and turns on the footer and top buttons, and _InitConfirm
			// then turns them off again.
			this._ChangeState(StateLevelUp.State_Confirm);

			// ヘッダーの画像ボタンを押せなくする
			this.Owner.UnitController.UiController.UiHeader.SetLeaderCharaCollider( false );
			this.Owner.UnitController.UiController.UiHeader.SetCookieCollider( false );
		}

		/// <summary>
		/// Reverses OnEnter; the header buttons stay off for the whole tutorial, across every inner
		/// step.
		/// </summary>
		public override void OnExit()
		{
			// ヘッダーの画像ボタンを押せるようにする
			this.Owner.UnitController.UiController.UiHeader.SetLeaderCharaCollider( true );
			this.Owner.UnitController.UiController.UiHeader.SetCookieCollider( true );
		}

		/// <summary>
		/// Forwards each update to the current step; only the steps that wait on external flags or
		/// screen state do any work here.
		/// </summary>
		void Update()
		{
			this._UpdateState();
		}

		/// <summary>
		/// Scene callback for the plain episodes; it forces the simple player's background visible
		/// whenever it was hidden.
		/// </summary>
		private void EpisodeSceneCallback(Tallafen.Episode.EpisodeScenePlayer episodeScenePlayer) {
			EpisodeSceneSimplePlayer player = episodeScenePlayer as EpisodeSceneSimplePlayer;
			EpisodeScene scene = player.GetCurrentEpisodeScene();

			if (player != null) {
				if (!player.BgVisible) {
					player.BgVisible = true;
				}
			}
		}

		/// <summary>
		/// Transitions happen only through this method, and the order matters: the exit handler
		/// must see the old m_State to undo its own toggles. An init handler may call this again,
		/// as _InitPushLevelupButton does, and the nested call then runs the exit and init handlers
		/// of the step it names.
		/// </summary>
		private void _ChangeState(StateLevelUp state)
		{
			this._ExitState();
			m_State = state;
			this._InitState();
		}

		private void _InitState()
		{
			switch (m_State) {
			case StateLevelUp.State_Confirm:							this._InitConfirm();					break;
			case StateLevelUp.State_Episode1:							this._InitEpisode1();					break;
			case StateLevelUp.State_TapLevelupTop:						this._InitTapLevelupTop();				break;
			case StateLevelUp.State_Episode2:							this._InitEpisode2();					break;
			case StateLevelUp.State_SelectGetChara:						this._InitSelectGetChara();				break;
			case StateLevelUp.State_Episode3:							this._InitEpisode3();					break;
			case StateLevelUp.State_PushLevelupButton:					this._InitPushLevelupButton();			break;
			case StateLevelUp.State_LevelupComplete:					this._InitLevelupComplete();			break;
			case StateLevelUp.State_WaitLevelupResult:					this._InitWaitLevelupResult();			break;
			case StateLevelUp.State_Episode4:							this._InitEpisode4();					break;
			case StateLevelUp.State_End:								this._InitEnd();						break;
			}
		}

		private void _UpdateState()
		{
			switch (m_State) {
			case StateLevelUp.State_Confirm:							this._UpdateConfirm();					break;
			case StateLevelUp.State_Episode1:							this._UpdateEpisode1();					break;
			case StateLevelUp.State_TapLevelupTop:						this._UpdateTapLevelupTop();			break;
			case StateLevelUp.State_Episode2:							this._UpdateEpisode2();					break;
			case StateLevelUp.State_SelectGetChara:						this._UpdateSelectGetChara();			break;
			case StateLevelUp.State_Episode3:							this._UpdateEpisode3();					break;
			case StateLevelUp.State_PushLevelupButton:					this._UpdatePushLevelupButton();		break;
			case StateLevelUp.State_LevelupComplete:					this._UpdateLevelupComplete();			break;
			case StateLevelUp.State_WaitLevelupResult:					this._UpdateWaitLevelupResult();		break;
			case StateLevelUp.State_Episode4:							this._UpdateEpisode4();					break;
			case StateLevelUp.State_End:								this._UpdateEnd();						break;
			}
		}

		private void _ExitState()
		{
			switch (m_State) {
			case StateLevelUp.State_Confirm:							this._ExitConfirm();					break;
			case StateLevelUp.State_Episode1:							this._ExitEpisode1();					break;
			case StateLevelUp.State_TapLevelupTop:						this._ExitTapLevelupTop();				break;
			case StateLevelUp.State_Episode2:							this._ExitEpisode2();					break;
			case StateLevelUp.State_SelectGetChara:						this._ExitSelectGetChara();				break;
			case StateLevelUp.State_Episode3:							this._ExitEpisode3();					break;
			case StateLevelUp.State_PushLevelupButton:					this._ExitPushLevelupButton();			break;
			case StateLevelUp.State_LevelupComplete:					this._ExitLevelupComplete();			break;
			case StateLevelUp.State_WaitLevelupResult:					this._ExitWaitLevelupResult();			break;
			case StateLevelUp.State_Episode4:							this._ExitEpisode4();					break;
			case StateLevelUp.State_End:								this._ExitEnd();						break;
			}
		}
		
		/// <summary>
		/// Deactivates any leftover episode object and locks every footer and top-view button, so
		/// the dialog is the only input. The dialog's OK leads to the first episode, and any other
		/// button marks the result as skipped and goes straight to reporting completion.
		/// </summary>
		private void _InitConfirm()
		{
			if (this.Owner.EpisodeController != null) {
				this.Owner.EpisodeController.gameObject.SetActive(false);
			}

			// フッターとトップ画面のボタンを押せなくする
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Farm  , false );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Quest , false );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Unit  , false );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Status, false );
			this.Owner.UnitController.TopView.SetPartyButtonCollider( false );
			this.Owner.UnitController.TopView.SetExpChangeButtonCollider( false );
			this.Owner.UnitController.TopView.SetLevelUpButtonCollider( false );
			this.Owner.UnitController.TopView.SetCompoButtonCollider( false );
			this.Owner.UnitController.TopView.SetCollectionButtonCollider( false );
			this.Owner.UnitController.TopView.SetCharaCountButtonCollider( false );

			// チュートリアル確認ダイアログを表示
			PopupDialog.I.OpenTutorialConfirm( Util.Translate( "TUTORIAL_TITLE_LEVELUP" ), delegate ( PopupDialog.ButtonType bType ) {
				switch ( bType ) {
				case PopupDialog.ButtonType.Ok:
					this._ChangeState( StateLevelUp.State_Episode1 );
					break;
				default:
					this.m_ResultSkip	= true;
					this._ChangeState( StateLevelUp.State_LevelupComplete );
					break;
				}
			} );
		}

		private void _UpdateConfirm()
		{
		}

		/// <summary>
		/// Re-enables everything _InitConfirm locked; the next step relocks whatever it needs.
		/// </summary>
		private void _ExitConfirm()
		{
			// フッター
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Farm  , true );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Quest , true );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Unit  , true );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Status, true );
			this.Owner.UnitController.TopView.SetPartyButtonCollider( true );
			this.Owner.UnitController.TopView.SetExpChangeButtonCollider( true );
			this.Owner.UnitController.TopView.SetLevelUpButtonCollider( true );
			this.Owner.UnitController.TopView.SetCompoButtonCollider( true );
			this.Owner.UnitController.TopView.SetCollectionButtonCollider( true );
			this.Owner.UnitController.TopView.SetCharaCountButtonCollider( true );
		}

		/// <summary>
		/// The event dispatcher is switched with false here and back with true in _ExitEpisode1.
		/// The two episodes are chained through completion callbacks, so the state change only
		/// happens after the second one finishes.
		/// </summary>
		private void _InitEpisode1()
		{
			Util.HandleEventDispatcher( false, new string[]{ string.Empty } ); // 即回しモード

			EpisodeController episodeController = this.Owner.CreateEpisodeController();
			episodeController.SetEpisodeSceneCallback(EpisodeScene.SCENE_TYPE_SIMPLE, EpisodeSceneCallback);
			// The fetch is asynchronous from this method's view; the collider locks below run
			// before any episode plays.
			this.Owner.UnitController.UnitTutorialController.GetTutorialLevelUpEpisodes(delegate(Dictionary<int, Tallafen.Episode.EpisodeInfo> episodeInfos) {
				episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO1], true, true, false, false, delegate() {
					episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO2], true, true, false, false, delegate() {
						this._ChangeState(StateLevelUp.State_TapLevelupTop);
					});
				});
			});

			// フッターとトップ画面のボタンを押せなくする
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Farm  , false );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Quest , false );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Unit  , false );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Status, false );
			this.Owner.UnitController.TopView.SetPartyButtonCollider( false );
			this.Owner.UnitController.TopView.SetExpChangeButtonCollider( false );
			this.Owner.UnitController.TopView.SetLevelUpButtonCollider( false );
			this.Owner.UnitController.TopView.SetCompoButtonCollider( false );
			this.Owner.UnitController.TopView.SetCollectionButtonCollider( false );
			this.Owner.UnitController.TopView.SetCharaCountButtonCollider( false );
		}

		private void _UpdateEpisode1()
		{
		}

		/// <summary>
		/// Restores the dispatcher and every button; _InitTapLevelupTop then locks all of them
		/// except the level-up button.
		/// </summary>
		private void _ExitEpisode1()
		{
			Util.HandleEventDispatcher( true, new string[]{ string.Empty } );

			// フッター
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Farm  , true );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Quest , true );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Unit  , true );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Status, true );
			this.Owner.UnitController.TopView.SetPartyButtonCollider( true );
			this.Owner.UnitController.TopView.SetExpChangeButtonCollider( true );
			this.Owner.UnitController.TopView.SetLevelUpButtonCollider( true );
			this.Owner.UnitController.TopView.SetCompoButtonCollider( true );
			this.Owner.UnitController.TopView.SetCollectionButtonCollider( true );
			this.Owner.UnitController.TopView.SetCharaCountButtonCollider( true );
		}

		/// <summary>
		/// Leaves only the level-up button live. The tap effect is scheduled 0.6 seconds later at
		/// offset (0, -5) from the button's transform.
		/// </summary>
		private void _InitTapLevelupTop()
		{
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Farm  , false );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Quest , false );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Unit  , false );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Status, false );
			this.Owner.UnitController.TopView.SetPartyButtonCollider( false );
			this.Owner.UnitController.TopView.SetExpChangeButtonCollider( false );
			this.Owner.UnitController.TopView.SetLevelUpButtonCollider( true );
			this.Owner.UnitController.TopView.SetCompoButtonCollider( false );
			this.Owner.UnitController.TopView.SetCollectionButtonCollider( false );
			this.Owner.UnitController.TopView.SetCharaCountButtonCollider( false );

			Util.SetTimeout(delegate(){
				this.Owner.ShowTapEffectNoMark(this.Owner.UnitController.TopView.LevelUpButton.transform, 0, -5);
			}, 0.6f);
		}

		/// <summary>
		/// The collection button is switched off again on every update, so it stays off in this
		/// step even if another caller turns it on. Any unit screen state other than TOP counts as
		/// having tapped level-up and advances the tutorial.
		/// </summary>
		private void _UpdateTapLevelupTop()
		{
			this.Owner.UnitController.TopView.SetCollectionButtonCollider( false );
			if ( this.Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.TOP ) {
				this._ChangeState( StateLevelUp.State_Episode2 );
			}
		}

		/// <summary>
		/// Hides the delayed tap effect and unlocks the footer and top buttons.
		/// </summary>
		private void _ExitTapLevelupTop()
		{
			this.Owner.HideTapEffectNoMark();

			// フッター
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Farm  , true );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Quest , true );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Unit  , true );
			this.Owner.UnitController.UiController.UiFooter.SetCollideEnable( UiController.MenuType.Status, true );
			this.Owner.UnitController.TopView.SetPartyButtonCollider( true );
			this.Owner.UnitController.TopView.SetExpChangeButtonCollider( true );
			this.Owner.UnitController.TopView.SetLevelUpButtonCollider( true );
			this.Owner.UnitController.TopView.SetCompoButtonCollider( true );
			this.Owner.UnitController.TopView.SetCollectionButtonCollider( true );
			this.Owner.UnitController.TopView.SetCharaCountButtonCollider( true );
		}

		/// <summary>
		/// Plays the third episode, then creates a new controller wired to EpisodeSceneCallback2
		/// for the fourth. The fourth episode's completion callback is empty because
		/// EpisodeSceneCallback2 pauses that episode midway and advances the tutorial.
		/// </summary>
		private void _InitEpisode2()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( false );
			Util.HandleEventDispatcher( false, new string[]{ string.Empty } ); // 即回しモード

			EpisodeController episodeController = this.Owner.CreateEpisodeController();
			episodeController.SetEpisodeSceneCallback(EpisodeScene.SCENE_TYPE_SIMPLE, EpisodeSceneCallback);
			this.Owner.UnitController.UnitTutorialController.GetTutorialLevelUpEpisodes(delegate(Dictionary<int, Tallafen.Episode.EpisodeInfo> episodeInfos) {
				episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO3], true, false, false, false, delegate() {
					// The captured local is reassigned, so the fourth episode runs on a new
					// controller with a different scene callback.
					episodeController = this.Owner.CreateEpisodeController();
					episodeController.SetEpisodeSceneCallback(EpisodeScene.SCENE_TYPE_SIMPLE, EpisodeSceneCallback2);
					episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO4], true, false, false, false, delegate() {
						// 次の状態への遷移は EpisodeSceneCallback2 で行う
					});
				});
			});
		}

		private void _UpdateEpisode2()
		{
		}

		/// <summary>
		/// Runs from inside EpisodeSceneCallback2's transition; the back button then comes back
		/// briefly before _InitSelectGetChara hides it again.
		/// </summary>
		private void _ExitEpisode2()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( true );
			Util.HandleEventDispatcher( true, new string[]{ string.Empty } );
		}

		/// <summary>
		/// Besides forcing the background visible, it watches for scene number 1 to reach Wait or
		/// WaitingVoice. At that point it pauses the player and moves to character selection,
		/// leaving the episode paused on screen; other scene numbers are ignored.
		/// </summary>
		private void EpisodeSceneCallback2(Tallafen.Episode.EpisodeScenePlayer episodeScenePlayer) {
			EpisodeSceneSimplePlayer player = episodeScenePlayer as EpisodeSceneSimplePlayer;
			EpisodeScene scene = player.GetCurrentEpisodeScene();

			if (player != null) {
				if (!player.BgVisible) {
					player.BgVisible = true;
				}
			}

			if (scene != null) {
				if (player.state == EpisodeSceneSimplePlayer.State.Wait || player.state == EpisodeSceneSimplePlayer.State.WaitingVoice) {
					EpisodeSceneSimple simple = scene.bodyObject as EpisodeSceneSimple;

					switch (scene.number) {
					case 1: {
							player.SetState(EpisodeSceneSimplePlayer.State.Pause);
							this._ChangeState( StateLevelUp.State_SelectGetChara );
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Hides back, disables sort and filter, and switches off the BoxCollider2D of every listed
		/// thumb whose cId is not SELECT_CHARA_ID. Each matching thumb keeps its collider and gets
		/// the tap mark at offset (-15, -50).
		/// </summary>
		private void _InitSelectGetChara()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( false );

			// キャラ一覧のソート・フィルタボタンを押せなくする
			this.Owner.UnitController.ListView.SortFilter.SetSortButtonsCollider( false );

			// 指定のID以外のキャラを押せなくする
			List<CharaThumbCommon> userChars = this.Owner.UnitController.ListView.m_userCharas;

			for ( int i = 0; i < userChars.Count; ++i ) {
				CharaThumbCommon charaThumb = userChars[ i ];
				if ( charaThumb.charaThumbInfo.cId == SELECT_CHARA_ID ) {
					GameObject unitIconCharaCommon = charaThumb.gameObject;
					this.Owner.ShowTapEffectMark(unitIconCharaCommon.transform, -15, -50);
				} else {
					charaThumb.transform.GetComponent<BoxCollider2D>().enabled = false;
				}
			}
		}

		/// <summary>
		/// Leaving the LIST screen state means the highlighted thumb was tapped. The paused episode
		/// held by the owner is deactivated before the next episodes start.
		/// </summary>
		private void _UpdateSelectGetChara()
		{
			if ( this.Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.LIST ) {
				this.Owner.EpisodeController.gameObject.SetActive( false );
				this._ChangeState( StateLevelUp.State_Episode3 );
			}
		}

		/// <summary>
		/// Re-enables the collider of every thumb in the list as it stands at exit, not only the
		/// ones disabled on entry.
		/// </summary>
		private void _ExitSelectGetChara()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( true );

			// キャラ一覧のソート・フィルタボタンを押せるようにする
			this.Owner.UnitController.ListView.SortFilter.SetSortButtonsCollider( true );

			// キャラ全部押せるようにする
			List<CharaThumbCommon> userChars = this.Owner.UnitController.ListView.m_userCharas;
			for ( int i = 0; i < userChars.Count; ++i ) {
				CharaThumbCommon charaThumb = userChars[ i ];
				charaThumb.transform.GetComponent<BoxCollider2D>().enabled = true;
			}

			this.Owner.HideTapEffectMark();
		}

		/// <summary>
		/// Plays the fifth, sixth and seventh episodes in sequence, setting BGM volume to 0.7 after
		/// each one, then moves to the injection step.
		/// </summary>
		private void _InitEpisode3()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( false );
			Util.HandleEventDispatcher( false, new string[]{ string.Empty } ); // 即回しモード

			EpisodeController episodeController = this.Owner.CreateEpisodeController();
			episodeController.SetEpisodeSceneCallback(EpisodeScene.SCENE_TYPE_SIMPLE, EpisodeSceneCallback);
			this.Owner.UnitController.UnitTutorialController.GetTutorialLevelUpEpisodes(delegate(Dictionary<int, Tallafen.Episode.EpisodeInfo> episodeInfos) {
				episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO5], true, false, false, false, delegate() {
					App.SetBgmVolume(0.7f);
					episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO6], true, false, false, false, delegate() {
						App.SetBgmVolume(0.7f);
						episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO7], true, false, false, false, delegate() {
							App.SetBgmVolume(0.7f);
							this._ChangeState(StateLevelUp.State_PushLevelupButton);
						});
					});
				});
			});
		}

		private void _UpdateEpisode3()
		{
		}

		/// <summary>
		/// Undoes the back-button hide and the dispatcher switch done in _InitEpisode3.
		/// </summary>
		private void _ExitEpisode3()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( true );
			Util.HandleEventDispatcher( true, new string[]{ string.Empty } );
		}

		/// <summary>
		/// Locks the other-unit button and puts the holding effect on the exp inject button before
		/// the exp check. If the skip path is taken, the nested _ChangeState runs
		/// _ExitPushLevelupButton at once, which reverses both of these.
		/// </summary>
		private void _InitPushLevelupButton()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( false );
			
			this.Owner.UnitController.EnhancementView.OtherUnitButton.GetComponent<BoxCollider>().enabled = false;
			GameObject expInjectButton = this.Owner.UnitController.EnhancementView.ExpInjectButton;
			this.Owner.ShowHoldingEffectNoMark(expInjectButton.transform, -15, -50);

			// Exp が足りなかったら飛ばす
			int exp = Convert.ToInt32(this.Owner.UnitController.EnhancementView.myCharaExp.text);
			if (exp < MIN_EXP) {
				// スキップする
				this.m_ResultSkip = true;
				this._ChangeState(StateLevelUp.State_LevelupComplete);
			}
		}
		
		/// <summary>
		/// Polls the enhancement view's tutorial flag. Once it is set, the inject button's
		/// CharaInject component is told to end its injection, and the tutorial moves on to report
		/// completion.
		/// </summary>
		private void _UpdatePushLevelupButton()
		{
			if ( this.Owner.UnitController.EnhancementView.TutorialLevelupFlag ) {
				GameObject expInjectButton = this.Owner.UnitController.EnhancementView.ExpInjectButton;
				CharaInject inject = expInjectButton.GetComponent<CharaInject>();
				inject.InjectEnd();
				this._ChangeState(StateLevelUp.State_LevelupComplete);
			}
		}

		/// <summary>
		/// Restores the back button and the other-unit collider, and removes the holding effect.
		/// </summary>
		private void _ExitPushLevelupButton()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( true );

			this.Owner.UnitController.EnhancementView.OtherUnitButton.GetComponent<BoxCollider>().enabled = true;
			this.Owner.HideHoldingEffectNoMark();
		}

		/// <summary>
		/// Both the normal path and every skip path pass through here. _NextToState is handed to
		/// SendTutorialComplete as its callback, and the inject button is locked until this step
		/// exits.
		/// </summary>
		private void _InitLevelupComplete()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( false );
			this.Owner.UnitController.UiController.NativeSceneManager.TutorialManager.SendTutorialComplete(
				502,
				this._NextToState
			);
			this.Owner.UnitController.EnhancementView.ExpInjectButton.GetComponent<BoxCollider>().enabled = false;
		}
		
		private void _UpdateLevelupComplete()
		{
		}

		/// <summary>
		/// The back button is only brought back when the unit screen is not on TOP.
		/// </summary>
		private void _ExitLevelupComplete()
		{
			if ( this.Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.TOP ) {
				this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( true );
			}
			this.Owner.UnitController.EnhancementView.ExpInjectButton.GetComponent<BoxCollider>().enabled = true;
		}

		/// <summary>
		/// Branches on m_ResultSkip. A declined or low-exp run ends at once, and a real level-up
		/// waits for its result screen and the closing episodes.
		/// </summary>
		private void _NextToState()
		{
			if ( this.m_ResultSkip ) {
				this._ChangeState( StateLevelUp.State_End );
			} else {
				this._ChangeState( StateLevelUp.State_WaitLevelupResult );
			}
		}

		/// <summary>
		/// Keeps the back button hidden until _UpdateWaitLevelupResult sees TutorialLevelupResultOK
		/// and moves to the closing episodes.
		/// </summary>
		private void _InitWaitLevelupResult()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( false );
		}

		private void _UpdateWaitLevelupResult()
		{
			if ( this.Owner.UnitController.EnhancementView.TutorialLevelupResultOK ) {
				this._ChangeState( StateLevelUp.State_Episode4 );
			}
		}

		private void _ExitWaitLevelupResult()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( true );
		}

		/// <summary>
		/// Plays the eighth, ninth and tenth episodes in sequence, setting BGM volume to 0.7 after
		/// each, then ends the tutorial.
		/// </summary>
		private void _InitEpisode4()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( false );
			Util.HandleEventDispatcher( false, new string[]{ string.Empty } ); // 即回しモード


			EpisodeController episodeController = this.Owner.CreateEpisodeController();
			episodeController.SetEpisodeSceneCallback(EpisodeScene.SCENE_TYPE_SIMPLE, EpisodeSceneCallback);
			this.Owner.UnitController.UnitTutorialController.GetTutorialLevelUpEpisodes(delegate(Dictionary<int, Tallafen.Episode.EpisodeInfo> episodeInfos) {
				episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO8], true, false, false, false, delegate() {
					App.SetBgmVolume(0.7f);
					episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO9], true, false, false, false, delegate() {
						App.SetBgmVolume(0.7f);
						episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO10], true, false, false, false, delegate() {
							App.SetBgmVolume(0.7f);
							this._ChangeState(StateLevelUp.State_End);
						});
					});
				});
			});
		}
		
		private void _UpdateEpisode4()
		{
		}

		/// <summary>
		/// Undoes the back-button hide and the dispatcher switch done in _InitEpisode4.
		/// </summary>
		private void _ExitEpisode4()
		{
			this.Owner.UnitController.UiController.UiHeader.SetBackButtonVisible( true );
			Util.HandleEventDispatcher( true, new string[]{ string.Empty } );
		}

		/// <summary>
		/// Hides any remaining episode object and hands control to the compo tutorial; this step
		/// has no update or exit work.
		/// </summary>
		private void _InitEnd()
		{
			if (this.Owner.EpisodeController != null) {
				this.Owner.EpisodeController.gameObject.SetActive(false);
			}

			this.Owner.UnitController.UnitTutorialController.ChangeToCompoTutorial();
		}

		private void _UpdateEnd()
		{
		}

		private void _ExitEnd()
		{
		}

		/// <summary>
		/// Returns the ten episode keys in play order, as a new list on each call, so callers may
		/// change it without affecting the constants.
		/// </summary>
		public static List<int> GetTutorialEpisodeNos() {
			return new List<int> () {
				EPISODE_NO1,
				EPISODE_NO2,
				EPISODE_NO3,
				EPISODE_NO4,
				EPISODE_NO5,
				EPISODE_NO6,
				EPISODE_NO7,
				EPISODE_NO8,
				EPISODE_NO9,
				EPISODE_NO10,
			};
		}
	}
}
