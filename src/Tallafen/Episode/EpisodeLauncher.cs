/*
 * Plays one episode, then opens the farm scene. Start hides the header and footer, registers this
 * object for scene events, clears the loading screen and posts the section and episode numbers to
 * "episode/show". A successful reply builds an EpisodeController from a prefab, adds a
 * simple-scene callback that can pause playback, and starts play. Update resumes a paused player
 * after a one-second countdown. A reply with an "error" or "message" field shows an OK popup.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Episode {
	/// <summary>
	/// エピソード起動シーン.
	/// </summary>
	public class EpisodeLauncher : Singleton<EpisodeLauncher>, ISceneEventReceiver
	{
		/// <summary>
		/// 待機用タイマー（秒).
		/// </summary>
		private float waitTimer = 0.0f;
		/// <summary>
		/// Countdown length in seconds, copied into waitTimer each time the callback pauses the
		/// player.
		/// </summary>
		private static float waitTime = 1.0f;

		/// <summary>
		/// Set in the same step that arms waitTimer, so Update has a player to resume once the
		/// timer runs out.
		/// </summary>
		private EpisodeSceneSimplePlayer m_episodeSceneSimplePlayer;
		
		/// <summary>
		/// Ui制御
		/// </summary>
		private UiController m_UiController;
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start() {
			// 初期化
			m_UiController = UiController.GetInstance();
			m_UiController.SetHeaderVisible(false);
			m_UiController.SetFooterVisible(false);
			// Registering this object routes scene events, such as a restart, to the
			// ISceneEventReceiver methods below.
			m_UiController.NativeSceneManager.SetEventReceiver(this);
			m_UiController.NativeSceneManager.OnCompleteLoadScene();
			m_UiController.NativeSceneManager.HideLoadingScreen(null);

			// エピソードプレイヤーを生成、エピソード再生
			int sectionId = 99998;
			int episodeNo = 1;

			// The keys "sectionId" and "episodeNo" carry the two values posted to "episode/show".
			System.Collections.Hashtable postData = new System.Collections.Hashtable ();
			postData.Add ("sectionId", sectionId);
			postData.Add ("episodeNo", episodeNo);
			
			HTTP.AjaxRequest ("episode/show",   //WWW呼出し
			                  postData, 
			                  new WWWJsonResponse (
				(json) => {
					if (json.GetField("episode") != null) { // 成功時
						JSONObject episode = json.GetField("episode");
						int storyId = (int)episode.GetField("storyId").n;

						if(storyId == 0)
							storyId = 101;
						
						// リソースのプレハブから'EpisodeController'オブジェクトを生成
						GameObject prefab = (GameObject)Resources.Load("prefabs/EpisodeController");
						GameObject instance = (GameObject)Object.Instantiate(prefab);
						EpisodeController m_episodeController = instance.GetComponent<EpisodeController>();

						// The callback checks the scene that is playing now and acts only on
						// section 99999, episode 3, scene number 5.
						m_episodeController.SetEpisodeSceneCallback(EpisodeScene.SCENE_TYPE_SIMPLE, (episodeScenePlayer) =>{
							EpisodeSceneSimplePlayer scenePlayer = episodeScenePlayer as EpisodeSceneSimplePlayer;
							EpisodeScene scene = scenePlayer.GetCurrentEpisodeScene();
							if(scene != null){
								EpisodeSceneSimple obj = scene.bodyObject as EpisodeSceneSimple;
								if(scene.sectionId == 99999 && scene.episodeNo == 3 && scene.number == 5){
									// Only the Wait and WaitingVoice states are paused, so a
									// player in any other state keeps running.
									if (scenePlayer.state == EpisodeSceneSimplePlayer.State.Wait || scenePlayer.state == EpisodeSceneSimplePlayer.State.WaitingVoice) {
										scenePlayer.SetState(EpisodeSceneSimplePlayer.State.Pause);
										m_episodeSceneSimplePlayer = scenePlayer;
										waitTimer = waitTime;
									}
								}
								
							}
						});

						// 再生
						m_episodeController.Play(
						                         sectionId,
						                         episodeNo,
						                         false, 
						                         false,
						                         false,
						                         true, 
						                         // スキップ完了時通知イベント
						                         ()=>{
							// アセット読み込み
							AstBundles.Get ( NativeSceneManager.Scene.TallafenFarm, (astKeyList) => {
								// The asset keys loaded for TallafenFarm are passed in when that
								// scene opens.
								m_UiController.NativeSceneManager.OpenScene(NativeSceneManager.Scene.TallafenFarm.ToString(), astKeyList, true, true, true);
							});
						});
						
					}
					// This check is separate from the success branch, so a reply with both
					// "episode" and "error" starts playback and also shows the error. "message" is
					// read only when "error" is absent.
					if (json.GetField("error") != null) { //エラー表示
						
						PopupDialog.I.OpenOk(json.GetField("error").str, (bType) => {
							switch (bType) {
							case PopupDialog.ButtonType.Ok: // 何もしない
								break;
							}
						});
						
					} else if (json.GetField("message") != null) {
						
						PopupDialog.I.OpenOk(json.GetField("message").str, (bType) => {
							switch (bType) {
							case PopupDialog.ButtonType.Ok: // 何もしない
								break;
							}
						});
						
					}
				}	
			),
			                  null,
			                  null,
			                  null
			);
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		void Update()
		{
			// A timer of zero or less means nothing is paused. From 1.0 at about 0.0167 s per
			// frame, the timer reaches zero after roughly 60 frames. The state is then set once,
			// because the outer test fails from the next frame on.
			if(waitTimer > 0.0f){
				waitTimer -= Time.deltaTime;
				if (waitTimer <= 0.0f) {
					m_episodeSceneSimplePlayer.SetState(EpisodeSceneSimplePlayer.State.StartClearMessage);
				}
			}
		}

		/// <summary>
		/// lua -> cs 値の受け渡し
		/// </summary>
		public void OnReceiveData (JSONObject data)
		{
		}
		
		/// <summary>
		/// シーン再起動を検知します。
		/// </summary>
		public void OnRestartScene()
		{
			// After a restart, the scene manager is told again that loading is complete.
			this.m_UiController.NativeSceneManager.OnCompleteLoadScene();
		}
		
		/// <summary>
		///シーン離脱時通知イベントを捕捉します。
		/// </summary>
		public void OnLeaveScene()
		{
			
		}
		
		/// <summary>
		/// 呼び出し元シーンより戻る、or アプリ終了時のイベントを受け取るメソッドです。
		/// 呼び出し元に戻る際は Application.LoadLevel を呼ばないと戻れません。
		/// Application.LoadLevel を呼び出した場合はシーンが遷移しWebView破棄されます。
		/// </summary>
		public void OnTouchBackButton()
		{
			
		}
		
		/// <summary>
		/// アンドロイドの戻るボタンのイベントを受け取るメソッドです。
		/// </summary>
		/// <returns>true 本来のfalseで取得すべきイベントの代わりにこの値が返ります</returns>
		public bool OnTouchAndroidBackKey()
		{
			// Returns false for the Android back key.
			return false;
		}
		
		/// <summary>
		/// アプリの下部メニューエリアのクリック時のイベントを受け取るメソッドです
		/// </summary>
		/// <param name="type">Type.</param>
		public void OnTouchMenu(UiController.MenuType type)
		{

		}

	}
}
