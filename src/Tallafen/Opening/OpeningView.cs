/*
 * Starts the opening episode: OnShow fades in and plays it at once, or first opens the register
 * dialog when there is no local model data. PlayEpisode loads the asset bundle, starts background
 * downloads, stops the BGM and spawns the episode controller. When the episode ends, it stops
 * downloads, hides loading, reports tutorial step 1 complete and then starts the tutorial.
 */
using UnityEngine;
using Tallafen.Common;
using Tallafen.Episode;

namespace Tallafen.Opening
{
	public class OpeningView : ViewBase {

		[SerializeField]
		private RegisterDialog m_RegisterDialog;
		[SerializeField]
		private Camera m_OpeningCamera;

		private UiController m_UiController;
        [SerializeField]
        GameObject m_EpisodeControllerPrefab;

		public RegisterDialog RegisterDialog
		{
			get { return m_RegisterDialog; }
		}
        
		protected override void OnInit()
		{
			m_RegisterDialog.Init (this,m_OpeningCamera);

			// m_UiController is set only here and OnShow uses it, so OnShow needs OnInit to have
			// run first.
			m_UiController = UiController.GetInstance ();
		}
        
		public override void OnShow()
		{
			m_UiController.FadeIn (null);

			if (MyModelManager.I.Json == null) {
				// ローカルデータがない場合
				m_RegisterDialog.Open (PlayEpisode);
			} else {
				PlayEpisode ();
			}

		}

		public override void OnHide()
		{
		}

		public void ForceShow()
		{
			// Skips the local-data check: after fading out it hides the title view and plays the
			// episode directly.
			UiController.GetInstance ().FadeOut(() => {
				OpeningController.TitleView.OnHide();
				PlayEpisode ();
			});
		}

		void Update()
		{
        }

		private void PlayEpisode()
		{
			m_UiController.NativeSceneManager.LoadAssetBundle(() => {
				AssetBundleLoader.StartBackgroundDownload(1f);
				App.StopBgm();
				
				var obj = (GameObject)GameObject.Instantiate(m_EpisodeControllerPrefab);
				EpisodeController episodeController = obj.GetComponent<EpisodeController>();
				episodeController.Play(99997, 2, false, false, false, false,() => {
					AssetBundleLoader.StopBackgroundDownload();
					m_UiController.NativeSceneManager.ShowLoadingScreenWithoutFade (false, null);
					m_UiController.NativeSceneManager.TutorialManager.SendTutorialComplete (1, () => {
						m_UiController.NativeSceneManager.TutorialManager.StartTutorial (null);
					});
				});
			});
		}
	}
}
