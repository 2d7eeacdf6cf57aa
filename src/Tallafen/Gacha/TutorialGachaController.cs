/*
 * Drives the tutorial gacha scene from start to finish. Start hides the shared UI, looks up child
 * objects by path and plays the before-episode. Its callback requests a tutorial draw from the
 * server, plays the single-draw animation with the result, then shows the drawn character and an
 * OK button. Tapping OK plays the after-episode, reports the tutorial complete and moves to the
 * Quest menu, while a two-second timer swaps the result for the background. Update routes input to
 * the UI controller first and to the result camera's dispatcher only when the UI didn't handle it.
 */
using System.Collections;
using Tallafen.Gacha.Data;
using Tallafen.Common;
using Tallafen.Episode;

namespace Tallafen.Gacha
{
	public class TutorialGachaController : UnityEngine.MonoBehaviour 
	{
		private readonly int SECTION_ID = 99997;
		private readonly int BEFORE_EPISODE_ID = 6;
		private readonly int AFTER_EPISODE_ID = 7;
		
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject m_SingleGachaPrefab;
		private SingleGacha m_SingleGacha;
		private DrawSingleData m_Data;
		
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject m_ResultCharaPrefab;
		private ResultChara m_ResultChara;
		private UnityEngine.Transform m_TopOrigin;
		
		private UiController m_UiController;
		private EventDispatcher m_EventDispatcher;
		private UnityEngine.GameObject m_OkButton;
		
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject m_EpisodeControllerPrefab;
		
		private EpisodeController m_EpisodeController;
		
		private UnityEngine.GameObject m_Background;
		
		/// <summary>
		/// チュートリアルでガチャ画面で使用するキャライメージID.
		/// </summary>
		public int ImageId
		{
			// m_Data is set only by a successful DrawTutorialGacha and reset to null on an error,
			// so this is readable only after a successful draw; GachaSoundEffectHandler reads it
			// during the tutorial animation.
			get
			{
				return m_Data.Chara.ImageId;
			}
		}
		
		// Use this for initialization
		private void Start () 
		{
			// These child paths must exist under this object, since FindChild returns null
			// otherwise and .gameObject then throws.
			this.m_OkButton = transform.FindChild("ResultView/BottomOrigin/OkButton").gameObject;
			this.m_OkButton.SetActive(false);
			this.m_Background = transform.FindChild("ResultView/Background").gameObject;
			this.m_Background.SetActive(false);
			
			this.m_UiController = UiController.GetInstance();
			this.m_UiController.SetBackButtonVisible( false );
			this.m_UiController.SetHeaderBackgroundVisible( false );
			this.m_UiController.SetHeaderVisible( false );
			this.m_UiController.SetBgVisible ( false );
			this.m_UiController.SetFooterVisible( false );
			this.m_UiController.UiHeader.SetEnableTouch( false );
			this.m_EventDispatcher = transform.FindChild("ResultView/ResultCamera").GetComponent< EventDispatcher >();
			this.m_TopOrigin = transform.FindChild("ResultView/TopOrigin");
			
			// The episode runs first, and the single gacha starts only from its completion
			// callback.
			this.PlayEpisode( this.BEFORE_EPISODE_ID, this.ShowSingleGacha );
			this.m_UiController.NativeSceneManager.OnCompleteLoadScene();
		}
		
		private void PlayEpisode( int episodeId, System.Action callback )
		{
			// Only one episode controller exists at a time; a previous one is destroyed before the
			// next is created.
			if( m_EpisodeController != null ){
				UnityEngine.Object.Destroy( m_EpisodeController.gameObject );
				m_EpisodeController = null;
			}
			
			var obj = UnityEngine.GameObject.Instantiate( this.m_EpisodeControllerPrefab ) as UnityEngine.GameObject;
			obj.transform.parent = transform;
			m_EpisodeController = obj.GetComponent< EpisodeController >();
			this.m_EpisodeController.Play( this.SECTION_ID, episodeId, false, false, true, true, delegate() {
				if( callback != null ){ callback(); }
			} );
		}
		
		/// <summary>
		/// シングルガチャ表示.
		/// </summary>
		private void ShowSingleGacha()
		{
			App.PlayBgmByTag( "GACHA", 0.7f, false );
			App.SetBgmVolume( 0.5f );

			// Removes any earlier SingleGacha instance before a new draw.
			if( m_SingleGacha != null ){
				UnityEngine.Object.Destroy( m_SingleGacha.gameObject );
				m_SingleGacha = null;
			}

			this.DrawTutorialGacha( () => {
				
				// シングルガチャ出現用のドアエフェクト.
				var obj = UnityEngine.GameObject.Instantiate( this.m_SingleGachaPrefab ) as UnityEngine.GameObject;
				obj.transform.parent = transform;
				m_SingleGacha = obj.GetComponent< SingleGacha >();
				// When the animation finishes, its instance is destroyed before the result
				// character is shown.
				m_SingleGacha.Draw( this.m_Data, delegate{
					UnityEngine.Object.Destroy( m_SingleGacha.gameObject );
					m_SingleGacha = null;
					ShowResultChara();
				}, true );
			} );
		}
		
		/// <summary>
		/// 結果表示キャラ表示.
		/// </summary>
		private void ShowResultChara()
		{
			var obj = UnityEngine.GameObject.Instantiate( this.m_ResultCharaPrefab ) as UnityEngine.GameObject;
			obj.transform.parent = this.m_TopOrigin;
			obj.transform.localPosition = UnityEngine.Vector3.zero;
			this.m_UiController.SetBackButtonVisible( false );
			this.m_UiController.SetHeaderBackgroundVisible( true );
			this.m_UiController.SetHeaderVisible( true );
			this.m_UiController.SetBgVisible ( true );
			this.m_UiController.SetFooterVisible( false );
			m_ResultChara = obj.GetComponent< ResultChara >();
			m_ResultChara.SetUiController( this.m_UiController );
			m_ResultChara.SetCharas( new System.Collections.Generic.List<Tallafen.Gacha.Data.UserChara>(){ this.m_Data.UserChara } );
			this.m_ResultChara.Draw();

			this.m_OkButton.SetActive(true);
		}
		
		public void OnTouchButton()
		{
			// Disabling the collider stops further taps from starting the after-episode again.
			this.m_OkButton.GetComponent<UnityEngine.Collider>().enabled = false;
			this.PlayEpisode( this.AFTER_EPISODE_ID, delegate() {
				this.m_UiController.NativeSceneManager.TutorialManager.SendTutorialComplete( this.m_UiController.NativeSceneManager.TutorialManager.CurrentTutorialId, delegate() {
					this.m_UiController.OnChangeMenu( UiController.MenuType.Quest, false );
				} );
			} );

			// Runs two seconds after the tap, independently of the episode, hiding the OK button
			// and result character and turning header touch back on.
			Util.SetTimeout( () => {
				this.m_Background.SetActive(true);
				this.m_OkButton.SetActive(false);
				m_ResultChara.gameObject.SetActive(false);
				this.m_UiController.UiHeader.SetEnableTouch( true );
			}, 2f ); 
		}
		
		private void Update () 
		{
			// At most one dispatcher handles input per frame, and the UI controller has priority.
			if( this.m_UiController.DispatchEvent() )
				return;

			if( this.m_EventDispatcher.DispatchEvent() )
				return;
		}
		
		/// <summary>
		/// APIを叩いてガチャの結果を取ってくる.
		/// </summary>
		private void DrawTutorialGacha( System.Action callback )
		{
			string url = "tutorial/gacha";
			// The request sends no parameters.
			var parameters = new System.Collections.Hashtable();
			HTTP.AjaxRequest( url, parameters, new WWWJsonResponse( (JSONObject data) =>
			{
				this.m_Data = new Tallafen.Gacha.Data.DrawSingleData( data );
				// On an error message a popup shows it, m_Data is cleared and callback is skipped,
				// so no gacha animation starts.
				if ( !string.IsNullOrEmpty( m_Data.Error ) ){
					PopupBase<PopupDialog>.I.OpenClose( m_Data.Error, (PopupDialog.ButtonType dialogType) => {
					});
					this.m_Data = null;
					return;
				}

				if( callback != null ){ callback(); }
			}));
		}
	}
}
