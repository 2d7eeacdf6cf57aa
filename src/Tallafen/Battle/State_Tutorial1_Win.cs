/*
 * Plays the story episode shown after the first tutorial battle is won, then hands control to the
 * next tutorial. OnEnter starts a coroutine that waits for the win effect to end, hides it and
 * plays the episode with a story-scene callback. When scene 7 reaches a waiting state, the
 * callback pauses the player and stores it. Update acts only while that stored player is paused: a
 * tap resumes it with the clear message. The episode's completion delegate tears down the battle
 * and restarts the tutorial flow.
 */
using System;
using System.Collections;
using UnityEngine;
using Tallafen.Common;
using Tallafen.Episode;

namespace Tallafen.Battle{
	public class State_Tutorial1_Win : State<Tutorial1>
	{
		EpisodeSceneSimplePlayer		m_EpisodePlayer;
		bool							m_IsWaitingUserAction = false;
		int								waitTurn;

		/// <summary>
		/// SECTION_ID and EPISODE_NO together select the episode that Play runs.
		/// </summary>
		readonly int SECTION_ID = 99997;
		readonly int EPISODE_NO = 3;

		enum State{
			// 戦闘終了後のイベント再生
			PlayEpisode = 0,
			// エピソード終了待ち
			EndEpisodeWaiting,
			// エピソード終了
			EndEpisode,
		}
		/// <summary>
		/// Starts as PlayEpisode, the enum's zero value; only the scene callback and Update move it
		/// forward.
		/// </summary>
		State m_CurrentState;


		public State_Tutorial1_Win(){}

		public override void OnEnter() {
			StartCoroutine(this.PlayEpisode());
		}

		public override void OnExit () {
		}

		IEnumerator PlayEpisode()
		{
			// 画面演出待ち
			while(this.Owner.BattleController.state != BattleController.State.BattleWinEffectEnd) yield return new WaitForSeconds(0.1f);

			// WIN演出を非表示に
			var _WinEffect = this.Owner.BattleController.wholeEffectManager.Get(WholeEffectManager.Type.Win);
			if(_WinEffect != null) _WinEffect.gameObject.SetActive(false);


			// エピソード再生
			var _episodeController = Owner.TutorialController.CreateEpisodeController();
			// エピソードシーンのコールバックを登録
			_episodeController.SetEpisodeSceneCallback(EpisodeScene.SCENE_TYPE_STORY, EpisodeSceneCallback);
			_episodeController.Play(
				SECTION_ID,
				EPISODE_NO,
				false,
				false, 
				false,
				true,
				delegate()
				{
					// チュートリアル用から複製したBattleObjectを削除
					this.Owner.BattleController.DestroyBattleObjects();

					// ゲームデータからバトルデータを削除
					UiController.GetInstance().NativeSceneManager.GameData.BattleData.Clear();

					// 次のチュートリアルを開始 (完了を反映した tuId を読み直す)
					ModelManager<MyModelManager, MyModel>.I.ClearModel();
					// Runs only after the battle objects and battle data have been removed, so the
					// next tutorial starts without them.
					UiController.GetInstance().NativeSceneManager.TutorialManager.StartTutorial(null);
				}
			);
		}
		

		/// <summary>
		/// ストーリーイベント中に一時停止
		/// </summary>
		void EpisodeSceneCallback(EpisodeScenePlayer episodeScenePlayer)
		{
			EpisodeSceneSimplePlayer _player = episodeScenePlayer as EpisodeSceneSimplePlayer;

			EpisodeScene _scene = _player.GetCurrentEpisodeScene();
			if(_scene == null) return;

			
			// 一時停止
			if(_player.state == EpisodeSceneSimplePlayer.State.Wait || _player.state == EpisodeSceneSimplePlayer.State.WaitingVoice)
			{
				EpisodeSceneSimple	_sceneObj = _scene.bodyObject as EpisodeSceneSimple;
			 	switch(_scene.number)
				{
					// 倒したキャラ再登場ダイアログ
					case 7:
						// Pausing here is what lets CheckEpisodePlayerState pass, so Update can
						// react to the tap.
						_player.SetState(EpisodeSceneSimplePlayer.State.Pause);
						m_CurrentState = State.EndEpisodeWaiting;
						m_EpisodePlayer = _player;
						break;
				}
			}
		}


		

		public void Update () {

			if(!CheckEpisodePlayerState()) return;

			BattleController _controller = Singleton<BattleController>.I;

				switch (m_CurrentState) {

					case State.PlayEpisode:
						//エピソード中
						break;
						
					// エピソード終了待ち
					case State.EndEpisodeWaiting:
						// タップでエピソード再開
						if(Input.GetMouseButtonUp(0)){
							UiController.GetInstance().NativeSceneManager.ShowLoadingScreen(false, delegate() 
							{
								Util.SetTimeout(0.5f,delegate() 
								{ 
									m_EpisodePlayer.SetState(EpisodeSceneSimplePlayer.State.StartClearMessage);
								});
							});
							// Set at once rather than inside the timeout, so further taps during
							// the half-second delay do nothing.
							m_CurrentState = State.EndEpisode;
						}
						break;
						
					// エピソード終了
					case State.EndEpisode:
						break;
					
					// 一時停止中
					default:
						Singleton<BattleController>.I.PauseTurn();
						break;
				}
		}



		bool CheckEpisodePlayerState()
		{
			// Stays null until scene 7 is reached, so Update does nothing for the rest of the
			// episode.
			if(m_EpisodePlayer == null) return false;

			if(m_EpisodePlayer.state != EpisodeSceneSimplePlayer.State.Pause) return false;

			return true;
		}
	}
}
