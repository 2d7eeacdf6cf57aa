/*
 * Runs the party-screen tutorial as a chain of states. Each step either plays tutorial episodes
 * with the rest of the screen blocked, or highlights one control and waits until the unit screen
 * leaves its current view. _ChangeState always runs the old state's exit handler before the new
 * state's init handler. Init handlers lock headers, footers, buttons and colliders, and the
 * matching exit handlers unlock them. Some steps move on from episode completion callbacks, some
 * from scene callbacks, some from the server-completion callback, and the tap steps move on by
 * polling UnitController's current state in _UpdateState. The last state switches the owner to the
 * level-up tutorial.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Episode;
using Tallafen.Common;

namespace Tallafen.Units
{
	public class State_Tutorial_Party : State<UnitTutorialController>
	{
		public State_Tutorial_Party ()
		{
		}

		/// <summary>
		/// Keys into the table handed back by GetTutorialPartyEpisodes. The order of play is 1; 2
		/// then 3; 4; 5; 6 then 7. GetTutorialEpisodeNos exposes the same set.
		/// </summary>
		private static readonly int EPISODE_NO1 = 1030;
		private static readonly int EPISODE_NO2 = 1031;
		private static readonly int EPISODE_NO3 = 1032;
		private static readonly int EPISODE_NO4 = 1033;
		private static readonly int EPISODE_NO5 = 1034;
		private static readonly int EPISODE_NO6 = 1035;
		private static readonly int EPISODE_NO7 = 1036;

		/// <summary>
		/// Declared in the order the states are visited: each one moves only to the next entry.
		/// State_Episode1 is the zero value, so it is also the default value of m_State.
		/// </summary>
		private enum StateParty {
			State_Episode1,
			State_TapPartyTop,
			State_Episode2,
			State_TapAddParty,
			State_Episode3,
			State_SelectGetChara,
			State_Episode4,
			State_DefineButton,
			State_EndServerRequest,
			State_Episode5,
			State_End,
		}
		/// <summary>
		/// Selects which init, update and exit handler the dispatch switches call.
		/// </summary>
		private StateParty m_State;

		private readonly int SECTION_ID = 99997;
		/// <summary>
		/// Matched against charaThumbInfo.cId in the unit list to place the tap effect in
		/// _InitSelectGetChara.
		/// </summary>
		private const int SELECT_CHARA_ID = 230004;	//チュートリアルで選択するチェーンキャラクターID

		/// <summary>
		/// The first _ChangeState exits whatever m_State holds. On a fresh instance that is
		/// State_Episode1, so _ExitEpisode1 runs and unlocks everything just before _InitEpisode1
		/// locks it again. The two header colliders stay off for the whole tutorial, until OnExit.
		/// </summary>
		public override void OnEnter ()
		{
			_ChangeState (StateParty.State_Episode1);

			Owner.UnitController.UiController.UiHeader.SetLeaderCharaCollider (false);
			Owner.UnitController.UiController.UiHeader.SetCookieCollider (false);
		}

		/// <summary>
		/// Restores only the two header colliders turned off in OnEnter. Locks owned by the current
		/// inner state are released by that state's exit handler, not here.
		/// </summary>
		public override void OnExit ()
		{
			Owner.UnitController.UiController.UiHeader.SetLeaderCharaCollider (true);
			Owner.UnitController.UiController.UiHeader.SetCookieCollider (true);
		}

		/// <summary>
		/// Forwards to _UpdateState. The four tap-waiting states depend on this polling to notice
		/// that the unit screen has moved on.
		/// </summary>
		private void Update ()
		{
			_UpdateState ();
		}

		#region State

		/// <summary>
		/// Exit runs before the field changes and init runs after it, so each handler sees the
		/// state it belongs to. A transition triggered from inside a callback or update handler
		/// runs both handlers at once, within that call.
		/// </summary>
		private void _ChangeState (StateParty state)
		{
			_ExitState ();

			m_State = state;

			_InitState ();
		}

		/// <summary>
		/// States with no case do nothing, so adding an enum value needs a matching case in all
		/// three switches.
		/// </summary>
		private void _InitState ()
		{
			switch (m_State) {
			case StateParty.State_Episode1:
				_InitEpisode1 ();
				break;
			case StateParty.State_TapPartyTop:
				_InitTapPartyTop ();
				break;
			case StateParty.State_Episode2:
				_InitEpisode2 ();
				break;
			case StateParty.State_TapAddParty:
				_InitTapAddParty ();
				break;
			case StateParty.State_Episode3:
				_InitEpisode3 ();
				break;
			case StateParty.State_SelectGetChara:
				_InitSelectGetChara ();
				break;
			case StateParty.State_Episode4:
				_InitEpisode4 ();
				break;
			case StateParty.State_DefineButton:
				_InitDefineButton ();
				break;
			case StateParty.State_EndServerRequest:
				_InitEndServerRequest ();
				break;
			case StateParty.State_Episode5:
				_InitEpisode5 ();
				break;
			case StateParty.State_End:
				_InitEnd ();
				break;
			}
		}

		private void _UpdateState ()
		{
			switch (m_State) {
			case StateParty.State_Episode1:
				_UpdateEpisode1 ();
				break;
			case StateParty.State_TapPartyTop:
				_UpdateTapPartyTop ();
				break;
			case StateParty.State_Episode2:
				_UpdateEpisode2 ();
				break;
			case StateParty.State_TapAddParty:
				_UpdateTapAddParty ();
				break;
			case StateParty.State_Episode3:
				_UpdateEpisode3 ();
				break;
			case StateParty.State_SelectGetChara:
				_UpdateSelectGetChara ();
				break;
			case StateParty.State_Episode4:
				_UpdateEpisode4 ();
				break;
			case StateParty.State_DefineButton:
				_UpdateDefineButton ();
				break;
			case StateParty.State_EndServerRequest:
				_UpdateEndServerRequest ();
				break;
			case StateParty.State_Episode5:
				_UpdateEpisode5 ();
				break;
			case StateParty.State_End:
				_UpdateEnd ();
				break;
			}
		}

		/// <summary>
		/// Undoes the locks of the state being left. An init handler that hides or disables
		/// something relies on its exit handler to restore it.
		/// </summary>
		private void _ExitState ()
		{
			switch (m_State) {
			case StateParty.State_Episode1:
				_ExitEpisode1 ();
				break;
			case StateParty.State_TapPartyTop:
				_ExitTapPartyTop ();
				break;
			case StateParty.State_Episode2:
				_ExitEpisode2 ();
				break;
			case StateParty.State_TapAddParty:
				_ExitTapAddParty ();
				break;
			case StateParty.State_Episode3:
				_ExitEpisode3 ();
				break;
			case StateParty.State_SelectGetChara:
				_ExitSelectGetChara ();
				break;
			case StateParty.State_Episode4:
				_ExitEpisode4 ();
				break;
			case StateParty.State_DefineButton:
				_ExitDefineButton ();
				break;
			case StateParty.State_EndServerRequest:
				_ExitEndServerRequest ();
				break;
			case StateParty.State_Episode5:
				_ExitEpisode5 ();
				break;
			case StateParty.State_End:
				_ExitEnd ();
				break;
			}
		}

		#endregion

		#region State_Episode1

		/// <summary>
		/// Turns off the event dispatcher and locks the footer and the unit-top buttons while the
		/// first episode plays. The third argument to PlayNotResetEventDispatcher is true only for
		/// this first episode.
		/// </summary>
		private void _InitEpisode1 ()
		{
			Util.HandleEventDispatcher (false, string.Empty);

			// 演出プレイヤー取得
			EpisodeController controller = Owner.CreateEpisodeController ();

			// シーン用再生コールバック設定
			controller.SetEpisodeSceneCallback (EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback1);

			// Playback starts only when GetTutorialPartyEpisodes hands back the table. The move to
			// State_TapPartyTop happens in the completion callback of EPISODE_NO1.
			Owner.UnitController.UnitTutorialController.GetTutorialPartyEpisodes (episodeInfos => {
				controller.PlayNotResetEventDispatcher (episodeInfos [EPISODE_NO1], true , true , false, false, () => {
					_ChangeState (StateParty.State_TapPartyTop);
				});
			});

			//フッターボタンに当たり判定を付けない
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Farm, false);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Quest, false);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Unit, false);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Status, false);

			//ユニット画面の上部ボタンの当たり判定を付けない
			Owner.UnitController.TopView.SetPartyButtonCollider (false);
			Owner.UnitController.TopView.SetExpChangeButtonCollider (false);
			Owner.UnitController.TopView.SetLevelUpButtonCollider (false);
			Owner.UnitController.TopView.SetCompoButtonCollider (false);
			Owner.UnitController.TopView.SetCollectionButtonCollider (false);
			Owner.UnitController.TopView.SetCharaCountButtonCollider (false);
		}

		/// <summary>
		/// Empty: this state advances only through the playback completion callback.
		/// </summary>
		private void _UpdateEpisode1 ()
		{}

		//状態を抜けるときの処理
		private void _ExitEpisode1 ()
		{
			// Mirrors _InitEpisode1 setting for setting. _InitTapPartyTop runs right after this
			// and locks most of the same controls again.
			Util.HandleEventDispatcher (true, string.Empty);

			//フッターボタンに当たり判定を付ける
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Farm, true);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Quest, true);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Unit, true);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Status, true);

			//ユニット画面の上部ボタンの当たり判定を付ける
			Owner.UnitController.TopView.SetPartyButtonCollider (true);
			Owner.UnitController.TopView.SetExpChangeButtonCollider (true);
			Owner.UnitController.TopView.SetLevelUpButtonCollider (true);
			Owner.UnitController.TopView.SetCompoButtonCollider (true);
			Owner.UnitController.TopView.SetCollectionButtonCollider (true);
			Owner.UnitController.TopView.SetCharaCountButtonCollider (true);
		}

		/// <summary>
		/// Used by episodes 1, 2, 3, 6 and 7. It only makes the background visible on a simple
		/// scene player, and does not drive any state change.
		/// </summary>
		void EpisodeSceneCallback1 (EpisodeScenePlayer episodeScenePlayer)
		{
			EpisodeSceneSimplePlayer player = episodeScenePlayer as EpisodeSceneSimplePlayer;
			EpisodeScene cur = player.GetCurrentEpisodeScene();

			if (player != null && !player.BgVisible)
			{
				// BG表示
				player.BgVisible = true;
			}
		}

		#endregion

		#region State_TapPartyTop

		//最初の状態
		private void _InitTapPartyTop ()
		{
			//フッターボタンに当たり判定を付けない
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Farm, false);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Quest, false);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Unit, false);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Status, false);

			//ユニット画面の上部ボタンはパーティボタンだけ当たり判定を付ける
			Owner.UnitController.TopView.SetPartyButtonCollider (true);
			Owner.UnitController.TopView.SetExpChangeButtonCollider (false);
			Owner.UnitController.TopView.SetLevelUpButtonCollider (false);
			Owner.UnitController.TopView.SetCompoButtonCollider (false);
			Owner.UnitController.TopView.SetCollectionButtonCollider (false);
			Owner.UnitController.TopView.SetCharaCountButtonCollider (false);

			//ユニット画面の上部"パーティボタン"をタップするように促す
			Owner.ShowTapEffectNoMark (Owner.UnitController.TopView.PartyButton.transform, 0f, -5f);
		}

		/// <summary>
		/// The collection button is set off again on every update, in case something else turns it
		/// on while this state waits. Any move of the unit screen away from TOP counts as the party
		/// button tap.
		/// </summary>
		private void _UpdateTapPartyTop ()
		{
			//チェーン受け取った枚数を押せないように当たり判定を付けない
			Owner.UnitController.TopView.SetCollectionButtonCollider (false);

			//ユニット画面の上部"パーティボタン"がタップされたら、次の状態へ
			if (Owner.UnitController.GetCurrentStateNo () != UnitController.UnitState.TOP)
				_ChangeState (StateParty.State_Episode2);
		}

		/// <summary>
		/// Removes the no-mark effect shown in _InitTapPartyTop, then unlocks every footer and top
		/// button.
		/// </summary>
		private void _ExitTapPartyTop ()
		{
			//ユニット画面の上部"パーティボタン"をタップするように促すエフェクトを消す
			Owner.HideTapEffectNoMark ();

			//フッターボタンに当たり判定を付ける
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Farm, true);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Quest, true);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Unit, true);
			Owner.UnitController.UiController.UiFooter.SetCollideEnable (UiController.MenuType.Status, true);

			//ユニット画面の上部ボタンの当たり判定を付ける
			Owner.UnitController.TopView.SetPartyButtonCollider (true);
			Owner.UnitController.TopView.SetExpChangeButtonCollider (true);
			Owner.UnitController.TopView.SetLevelUpButtonCollider (true);
			Owner.UnitController.TopView.SetCompoButtonCollider (true);
			Owner.UnitController.TopView.SetCollectionButtonCollider (true);
			Owner.UnitController.TopView.SetCharaCountButtonCollider (true);
		}

		#endregion

		#region State_Episode2

		/// <summary>
		/// Hides the back button for the whole step, then plays two episodes back to back.
		/// </summary>
		private void _InitEpisode2 ()
		{
			//戻るボタンをチュートリアル中は非表示にする
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (false);

			Util.HandleEventDispatcher (false, string.Empty);

			// 演出プレイヤー取得
			EpisodeController controller = Owner.CreateEpisodeController ();

			// シーン用再生コールバック設定
			controller.SetEpisodeSceneCallback (EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback1);

			Owner.UnitController.UnitTutorialController.GetTutorialPartyEpisodes (episodeInfos => {
				// EPISODE_NO3 starts only inside EPISODE_NO2's completion callback. The state
				// changes only after the second episode finishes.
				controller.PlayNotResetEventDispatcher (episodeInfos [EPISODE_NO2], true , false , false, false, () => {
					controller.PlayNotResetEventDispatcher (episodeInfos [EPISODE_NO3], true , false , false, false, () => {
						_ChangeState (StateParty.State_TapAddParty);
					});
				});
			});
		}

		private void _UpdateEpisode2 ()
		{}

		/// <summary>
		/// Reverses the back-button and dispatcher changes made in _InitEpisode2.
		/// </summary>
		private void _ExitEpisode2 ()
		{
			//戻るボタンを表示する
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (true);

			Util.HandleEventDispatcher (true, string.Empty);
		}


		#endregion

		#region State_TapAddParty

		/// <summary>
		/// Freezes the party view and cuts touch on everything except the "+" slots, so the only
		/// useful tap is the highlighted plus icon.
		/// </summary>
		private void _InitTapAddParty ()
		{
			//戻るボタンをチュートリアル中は非表示にする
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (false);

			//キャラクターが動かないよう止める
			Owner.UnitController.PartyView.TutorialPartyStop = true;

			//"＋"以外のキャラクターが移動しないようにタッチできなくする
			Owner.UnitController.PartyView.CharaBodyManager.SetNoTouchWithoutPlus(true);

			//"＋"以外のキャラクターがタッチできないようにNGUIのTouchColliderを切る
			Owner.UnitController.PartyView.InfoC.SetColliderEnableWithoutPlus (false);
				
			//"＋"アイコンを強調して、タップを促す
			GameObject plusObj = Owner.UnitController.PartyView.InfoC.GetFirstPlusObject();
			// If no plus object is found, no effect is shown, but the state still advances once
			// the unit screen leaves PARTY.
			if(plusObj != null)
				Owner.ShowTapEffectMark(plusObj.transform, 0f, -5f);
		}

		/// <summary>
		/// Leaving PARTY for any reason is taken as the "+" tap.
		/// </summary>
		private void _UpdateTapAddParty ()
		{
			//ユニット画面の"キャラ追加(＋)"がタップされたら、次の状態へ
			if(Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.PARTY)
				_ChangeState(StateParty.State_Episode3);
		}

		/// <summary>
		/// Undoes each of the four changes from _InitTapAddParty in the same order.
		/// </summary>
		private void _ExitTapAddParty ()
		{
			//戻るボタンを表示する
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (true);

			//キャラクターが動かないよう止める解除する
			Owner.UnitController.PartyView.TutorialPartyStop = false;

			//"＋"以外のキャラクターをタッチできなくするのを解除する
			Owner.UnitController.PartyView.CharaBodyManager.SetNoTouchWithoutPlus(false);

			//"＋"以外のキャラクターがタッチできないようにNGUIのTouchColliderを切るのを解除する
			Owner.UnitController.PartyView.InfoC.SetColliderEnableWithoutPlus (true);
				
			//"＋"アイコンを強調して、タップを促すを消す
			Owner.HideTapEffectMark();
		}

		#endregion

		#region State_Episode3

		/// <summary>
		/// Episode 4 uses EpisodeSceneCallback4, which ends this state partway through the episode
		/// instead of at its end.
		/// </summary>
		private void _InitEpisode3 ()
		{
			//戻るボタンをチュートリアル中は非表示にする
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (false);

			Util.HandleEventDispatcher (false, string.Empty);

			// 演出プレイヤー取得
			EpisodeController controller = Owner.CreateEpisodeController ();

			// シーン用再生コールバック設定
			controller.SetEpisodeSceneCallback (EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback4);

			Owner.UnitController.UnitTutorialController.GetTutorialPartyEpisodes (episodeInfos => {
				// The completion callback is empty: the move to State_SelectGetChara comes from
				// EpisodeSceneCallback4.
				controller.PlayNotResetEventDispatcher (episodeInfos [EPISODE_NO4], true , false , false, false, () => {
				});
			});
		}

		private void _UpdateEpisode3 ()
		{}

		private void _ExitEpisode3 ()
		{
			//戻るボタンを表示する
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (true);

			Util.HandleEventDispatcher (true, string.Empty);
		}

		/// <summary>
		/// Shows the background, then checks the current scene. When the scene reports number 1
		/// while the player is in Wait or WaitingVoice, it pauses the player and moves to
		/// State_SelectGetChara.
		/// </summary>
		void EpisodeSceneCallback4 (EpisodeScenePlayer episodeScenePlayer)
		{
			EpisodeSceneSimplePlayer player = episodeScenePlayer as EpisodeSceneSimplePlayer;
			EpisodeScene cur = player.GetCurrentEpisodeScene();

			if (player != null && !player.BgVisible)
			{
				// BG表示
				player.BgVisible = true;
			}

			if (cur == null) {
				return;
			}

			// Only reacts while the player is idle between steps, so the jump does not happen in
			// the middle of a scene's playback.
			if (player.state == EpisodeSceneSimplePlayer.State.Wait || player.state == EpisodeSceneSimplePlayer.State.WaitingVoice)
			{
				// ステップ変化
				EpisodeSceneSimple sceneBody = cur.bodyObject as EpisodeSceneSimple;
				int index = cur.number;
				switch (index)
				{
				// Pausing keeps the episode on screen. _ChangeState then runs _ExitEpisode3, which
				// turns the event dispatcher back on for the list step.
				case 1:
					{
						player.SetState (EpisodeSceneSimplePlayer.State.Pause);
						_ChangeState (StateParty.State_SelectGetChara);
						break;
					}
				}
			}
		}

		#endregion

		#region State_SelectGetChara
		
		/// <summary>
		/// Disables the sort buttons, then looks for the thumbnail of SELECT_CHARA_ID to highlight.
		/// </summary>
		private void _InitSelectGetChara ()
		{
			//戻るボタンをチュートリアル中は非表示にする
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (false);

			//チェンジボタンや、ユニットリストのソートが隠れてしまい、タップできてしまうので、タッチできないようにする
			Owner.UnitController.ListView.SortFilter.SetSortButtonsCollider (false);

			//指定したキャラクターをタップするように、タップエフェクトを表示
			List<CharaThumbCommon> charalist = Owner.UnitController.ListView.m_userCharas;
			// Stops at the first thumbnail with a matching cId. If there is no match, no effect is
			// shown.
			for (int i = 0; i < charalist.Count; i++) {
				CharaThumbCommon chara = charalist [i];
				if (chara.charaThumbInfo.cId == SELECT_CHARA_ID) {
					//指定したキャラクターを取得
					GameObject charaObj = chara.gameObject;

					//指定したキャラクターを囲むように、タップを促すエフェクト
					Owner.ShowTapEffectMark (charaObj.transform, -15, -50);
					break;
				}
			}
		}
		
		/// <summary>
		/// Leaving LIST for any reason advances the state, whichever character was picked.
		/// </summary>
		private void _UpdateSelectGetChara ()
		{
			//指定したキャラクターが選ばれたら、次の状態へ
			if(Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.LIST){
				// Hides the owner's episode controller object, which still holds the paused
				// episode 4, before the next episode starts.
				Owner.EpisodeController.gameObject.SetActive (false);
				_ChangeState(StateParty.State_Episode4);
			}
		}
		
		private void _ExitSelectGetChara ()
		{
			//戻るボタンを表示する
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (true);

			//チェンジボタンや、ユニットリストのソートが隠れてしまい、タップできてしまうので、タッチできないようにする解除
			Owner.UnitController.ListView.SortFilter.SetSortButtonsCollider (true);

			//タップを促すエフェクトを消す
			Owner.HideTapEffectMark();
		}
		
		#endregion

		#region State_Episode4
		
		/// <summary>
		/// Same pattern as _InitEpisode3: it plays EPISODE_NO5, and EpisodeSceneCallback5 ends the
		/// state instead of the completion callback.
		/// </summary>
		private void _InitEpisode4 ()
		{			
			//戻るボタンをチュートリアル中は非表示にする
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (false);

			Util.HandleEventDispatcher (false, string.Empty);

			// 演出プレイヤー取得
			EpisodeController controller = Owner.CreateEpisodeController ();

			// シーン用再生コールバック設定
			controller.SetEpisodeSceneCallback (EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback5);

			Owner.UnitController.UnitTutorialController.GetTutorialPartyEpisodes (episodeInfos => {
				controller.PlayNotResetEventDispatcher (episodeInfos [EPISODE_NO5], true , false , false, false, () => {
				});
			});
		}
		
		private void _UpdateEpisode4 ()
		{}
		
		private void _ExitEpisode4 ()
		{
			//戻るボタンを表示する
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (true);

			Util.HandleEventDispatcher (true, string.Empty);
		}
		
		/// <summary>
		/// Same logic as EpisodeSceneCallback4. Scene number 1, reached while waiting, pauses the
		/// player and moves to State_DefineButton.
		/// </summary>
		void EpisodeSceneCallback5 (EpisodeScenePlayer episodeScenePlayer)
		{
			EpisodeSceneSimplePlayer player = episodeScenePlayer as EpisodeSceneSimplePlayer;
			EpisodeScene cur = player.GetCurrentEpisodeScene();
			
			if (player != null && !player.BgVisible)
			{
				// BG表示
				player.BgVisible = true;
			}
			
			if (cur == null) {
				return;
			}
			
			if (player.state == EpisodeSceneSimplePlayer.State.Wait || player.state == EpisodeSceneSimplePlayer.State.WaitingVoice)
			{
				// ステップ変化
				EpisodeSceneSimple sceneBody	= cur.bodyObject as EpisodeSceneSimple;
				int index = cur.number;
				
				switch (index)
				{
				case 1:
					{
						player.SetState (EpisodeSceneSimplePlayer.State.Pause);
						_ChangeState (StateParty.State_DefineButton);
						break;
					}
				}
			}
		}
		
		#endregion

		#region State_DefineButton
		
		/// <summary>
		/// Highlights the detail view's DecideButton with the no-mark tap effect. Other controls
		/// are not locked here.
		/// </summary>
		private void _InitDefineButton ()
		{			
			//戻るボタンをチュートリアル中は非表示にする
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (false);

			//"決定"ボタンを強調して、タップを促す。
			GameObject obj = Owner.UnitController.DetailView.DecideButton;
			Owner.ShowTapEffectNoMark (obj.transform, 0f, -10f);
		}
		
		/// <summary>
		/// Leaving DETAIL is taken as the decide tap. The owner's episode controller object is then
		/// hidden again, as in _UpdateSelectGetChara.
		/// </summary>
		private void _UpdateDefineButton ()
		{
			//決めるボタンがタップされたら、次の状態へ
			if(Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.DETAIL){
				Owner.EpisodeController.gameObject.SetActive (false);
				_ChangeState(StateParty.State_EndServerRequest);
			}
		}
		
		private void _ExitDefineButton ()
		{			
			//戻るボタンを表示する
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (true);

			//ボタン強調を解除
			Owner.HideTapEffectNoMark();
		}
		
		#endregion

		#region State_EndServerRequest
		
		/// <summary>
		/// Keeps the back button hidden while the completion request is pending.
		/// </summary>
		private void _InitEndServerRequest ()
		{			
			//戻るボタンをチュートリアル中は非表示にする
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (false);
			// Progress depends on _NextToFinalMessage being called back. If it never is, the
			// tutorial stays in this state, because the update handler does nothing.
			Owner.UnitController.UiController.NativeSceneManager.TutorialManager.SendTutorialComplete (501, _NextToFinalMessage);
		}
		private void _UpdateEndServerRequest ()
		{}
		private void _ExitEndServerRequest ()
		{
			//戻るボタンを表示する
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (true);
		}

		/// <summary>
		/// Completion callback for SendTutorialComplete. Entering State_Episode5 runs
		/// _ExitEndServerRequest first.
		/// </summary>
		private void _NextToFinalMessage( ){
			_ChangeState(StateParty.State_Episode5);
		}
		#endregion

		#region State_Episode5
		
		/// <summary>
		/// Cuts all party character colliders for the final episodes. _InitEnd restores them, not
		/// _ExitEpisode5.
		/// </summary>
		private void _InitEpisode5 ()
		{			
			//戻るボタンをチュートリアル中は非表示にする
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (false);

			//キャラクターを押せないようにコライダーを切る
			Owner.UnitController.PartyView.CharaBodyManager.SetAllColliderEnable (false);

			Util.HandleEventDispatcher (false, string.Empty);

			// 演出プレイヤー取得
			EpisodeController controller = Owner.CreateEpisodeController ();

			// シーン用再生コールバック設定
			controller.SetEpisodeSceneCallback (EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback1);

			Owner.UnitController.UnitTutorialController.GetTutorialPartyEpisodes (episodeInfos => {
				// EPISODE_NO7 starts from EPISODE_NO6's completion, and State_End is entered from
				// EPISODE_NO7's completion.
				controller.PlayNotResetEventDispatcher (episodeInfos [EPISODE_NO6], true , false , false, false, () => {
					controller.PlayNotResetEventDispatcher (episodeInfos [EPISODE_NO7], true , false , false, false, () => {
						_ChangeState (StateParty.State_End);
					});
				});
			});
		}
		
		private void _UpdateEpisode5 ()
		{}
		
		/// <summary>
		/// Restores the dispatcher and the back button. The character colliders stay off until
		/// _InitEnd.
		/// </summary>
		private void _ExitEpisode5 ()
		{
			Util.HandleEventDispatcher (true, string.Empty);

			//戻るボタンを表示する
			Owner.UnitController.UiController.UiHeader.SetBackButtonVisible (true);
		}
		
		#endregion

		#region State_End

		/// <summary>
		/// Final state with no outgoing transition. It restores the character colliders and hands
		/// control to ChangeToLevelUpTutorial.
		/// </summary>
		private void _InitEnd ()
		{
			//キャラクターが押せるようにコライダーを付ける
			Owner.UnitController.PartyView.CharaBodyManager.SetAllColliderEnable (true);

			//レベルアップ遷移/進化素材遷移のチュートリアルフラグを立てる
			Owner.UnitController.UnitTutorialController.ChangeToLevelUpTutorial ();
		}

		/// <summary>
		/// State_End has no update or exit work; nothing here leaves it.
		/// </summary>
		private void _UpdateEnd ()
		{}

		private void _ExitEnd ()
		{}

		#endregion

		/// <summary>
		/// Returns a new list on every call, holding the seven episode numbers in the order they
		/// are played.
		/// </summary>
		public static List<int> GetTutorialEpisodeNos ()
		{
			return new List<int>(){ EPISODE_NO1 , EPISODE_NO2 , EPISODE_NO3 , EPISODE_NO4 , EPISODE_NO5 , EPISODE_NO6 , EPISODE_NO7 };
		}
	}
}
