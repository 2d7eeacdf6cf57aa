/*
 * Runs the win step of the second tutorial. On entry a coroutine polls the battle controller every
 * 0.1 seconds until the win effect has ended, then hides the win effect. It then builds an episode
 * controller through the tutorial controller and plays a fixed section and episode, with a
 * story-scene callback registered before Play. Update pauses battle turns only while an episode
 * player is held and reports Pause.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Episode;
using Tallafen.Common;

namespace Tallafen.Battle
{
	public class State_Tutorial2_Win : State<Tutorial2>
	{
		readonly int SECTION_ID = 99997;
		readonly int EPISODE_NO = 4;
		readonly int EPISODE_NO_NEXT = 4;

		EpisodeSceneSimplePlayer m_EpisodePlayer = null;
		bool m_IsWaitingUserAction = false;

		enum State
		{
			PlayEpisode,
		}
		State m_CurrentState = State.PlayEpisode;
		int waitTurn;

		public State_Tutorial2_Win()
		{

		}

		public override void OnEnter()
		{
			StartCoroutine (PlayEpisode ());
		}

		public override void OnExit()
		{

		}

		IEnumerator PlayEpisode()
		{
			// Polling means the episode starts within about 0.1 s of the state reaching
			// BattleWinEffectEnd; if it never gets there, the coroutine keeps waiting.
			while( Owner.BattleController.state != BattleController.State.BattleWinEffectEnd )
			{
				yield return new WaitForSeconds(0.1f);
			}

			var winEffect = Owner.BattleController.wholeEffectManager.Get(WholeEffectManager.Type.Win);
			// A missing win effect is skipped, and the episode still plays.
			if( winEffect != null )
			{
				winEffect.gameObject.SetActive(false);
			}

			// エピソード開始
			var episodeController = Owner.TutorialController.CreateEpisodeController();
			episodeController.SetEpisodeSceneCallback(EpisodeScene.SCENE_TYPE_STORY, EpisodeSceneCallback);
			// The completion callback tears down battle objects and clears battle data before
			// starting the next tutorial with a null argument (from a fresh player model, which has
			// the completed id); this order keeps the next tutorial from seeing stale battle data.
			episodeController.Play(SECTION_ID, EPISODE_NO, false, false, false, true, () => {
				Owner.BattleController.DestroyBattleObjects();
				UiController.GetInstance().NativeSceneManager.GameData.BattleData.Clear();
				ModelManager<MyModelManager, MyModel>.I.ClearModel();
				UiController.GetInstance().NativeSceneManager.TutorialManager.StartTutorial( null );
			});
		}

		/// <summary>
		/// エピソードシーン用コールバック
		/// </summary>
		void EpisodeSceneCallback(EpisodeScenePlayer episodeScenePlayer)
		{
			var episodeSceneSimplePlayer = episodeScenePlayer as EpisodeSceneSimplePlayer;
			var episodeScene = episodeSceneSimplePlayer.GetCurrentEpisodeScene();
			if( episodeScene == null )
			{
				return;
			}

			if( episodeSceneSimplePlayer.state == EpisodeSceneSimplePlayer.State.WaitingVoice
			    || episodeSceneSimplePlayer.state == EpisodeSceneSimplePlayer.State.Wait )
			{
				var bodyObject = episodeScene.bodyObject as EpisodeSceneSimple;
				int currentIndex = episodeScene.number;
			}

		}

		public void Update()
		{
			if( !CheckEpisodePlayerState() )
			{
				return;
			}

			var battleController = BattleController.I;
			switch(m_CurrentState)
			{
			case State.PlayEpisode:

				// PauseTurn is called on every frame the check passes, not just once.
				BattleController.I.PauseTurn();
				break;
			}

		}

		/// <summary>
		/// True only when an episode player is held and its state is Pause. A null player or any
		/// other state returns false, which makes Update return early.
		/// </summary>
		private bool CheckEpisodePlayerState()
		{
			if( m_EpisodePlayer == null )
			{
				return false;
			}

			if( m_EpisodePlayer.state != EpisodeSceneSimplePlayer.State.Pause )
			{
				return false;
			}

			return true;
		}
	}
}
