/*
 * Drives one mode button on the quest top screen and switches the quest controller to the state
 * held in m_ChangeTo. UpdateStatus picks the image from that target state and, for multi play,
 * from the controller's MyMultiState. It may instead load a remote banner into m_LoadButton
 * through one shared TextureManager. OnSelect blocks multi play in its non-playable states, then
 * runs an update check whose callback hides the top view and calls CallBackAnimation.
 * CallBackAnimation prepares the matching quest context and previous-type values before
 * ChangeState.
 */
using UnityEngine;

namespace Tallafen.Quest
{
	public class ModeSelectButton : QuestObjectBase, IQuestButton
	{
		[SerializeField] private QuestController.State	m_ChangeTo;
		[SerializeField] private Sprite					m_SinglePlayImage;
		[SerializeField] private Sprite					m_EventPlayImage;
		[SerializeField] private Sprite					m_MultiPlayImage;
		[SerializeField] private Sprite					m_MultiUnderConstructionImage;
		[SerializeField] private Sprite					m_GuerrillaPlayImage;
		[SerializeField] private GameObject				m_LockImage;
		[SerializeField] private GameObject				m_LoadButton;
		
		private SpriteRenderer							m_ButtonImage;
		private ViewBase<QuestController>				m_View;
		
		private TextureManager 							m_TextureManager = new TextureManager();
		
		
		public QuestController.State ChangeTo	{ get { return m_ChangeTo; } }
		
		public void Init( ViewBase < QuestController > view )
		{
			m_View = view;
			base.Init(view);
			// m_ButtonImage is this object's own SpriteRenderer and must be set before
			// UpdateStatus, which writes to it.
			m_ButtonImage = GetComponent<SpriteRenderer>();
			Update();
		}
		
		public void UpdateStatus()
		{
			switch(m_ChangeTo)
			{
			case QuestController.State.QUEST_LIST:
				m_ButtonImage.sprite = m_SinglePlayImage;
				break;
				
			case QuestController.State.MULTI_PLAY:
				// States 0 and 4 disable the collider so the button stops receiving taps; OnSelect
				// also returns early for them.
				switch(m_View.Controller.MyMultiState)
				{
				case 0:	//  何も設定されていない
				case 4:	//  企画中の画像表示
					gameObject.GetComponent<BoxCollider2D>().enabled = false;
					break;
				}
				
				// A server banner, when enabled, replaces every MyMultiState image choice below;
				// only the collider rule above still applies.
				if( m_View.Controller.IsMultiImage )
				{
					m_TextureManager.Load( m_LoadButton, m_View.Controller.MultiBannerPath, () =>
					{
						m_LoadButton.SetActive( true );
						return 1;
					});
					
				}
				else
				{
					switch( m_View.Controller.MyMultiState )
					{
					case 0:
						m_ButtonImage.sprite = m_MultiUnderConstructionImage;
						break;
					
					case 1:	//  解放条件を満たしている
					case 5:	//  登場時刻中
						m_ButtonImage.sprite = m_MultiPlayImage;
						break;
						
					// State 2 keeps the normal multi image but greys it to 60% and shows the lock
					// overlay.
					case 2:	//  解禁条件を満たしていない
						m_LockImage.SetActive(true);
						m_ButtonImage.sprite = m_MultiPlayImage;
						
						//  グレーにしとく
						m_ButtonImage.GetComponent<SpriteRenderer>().color = new Color( 0.6f, 0.6f, 0.6f, 1.0f );
						break;
						
					case 3:	//  開催期間外
						m_ButtonImage.sprite = m_MultiPlayImage;
						break;
						
					case 4:	//  企画中の画像表示
						m_ButtonImage.sprite = m_MultiPlayImage;
						break;
						
					default:
						break;
					}
				}
				break;
				
			case QuestController.State.EVENT_LIST:
				if( !m_View.Controller.m_IsUseServerEventImage )
				{
					m_ButtonImage.sprite = m_EventPlayImage;
				}
				else 
				{
						// ユーザーごとで10分ごと表示を変えるにあたって、値を足す
					System.DateTime dt = System.DateTime.Now;
					// The query appended to the banner path is built from the current hour and the
					// minute rounded down to tens, so it changes every ten minutes: at minute 37,
					// 37/10 = 3.7 floors to 3, times 10 gives "30", added after the yyyyMMddHH
					// text.
					double num = System.Math.Floor( (float)dt.Minute / 10 ) * 10;
					string addNum = num.ToString();
					
					string fileName = System.DateTime.Now.ToString("yyyyMMddHH");
					
					m_TextureManager.Load( m_LoadButton, m_View.Controller.m_EventBannerPath + "?" + fileName + addNum, () =>
					{
						m_LoadButton.SetActive( true );
						return 1;
					});
				}
				break;
				
			case QuestController.State.MULTI_UNDER_CONSTRUCTION:
				m_ButtonImage.sprite = m_MultiUnderConstructionImage;
				break;
				
			case QuestController.State.GUERRILLA_LIST:
				
				//  バナーパスがなければデフォルトを使う
				if( !m_View.Controller.m_IsUseServerGuerrillaImage || m_View.Controller.m_GuerrillaBannerPath == string.Empty )
				{
					//  バナーが未設定
					m_View.Controller.m_GuerrillaBannerPath = "guerrilla/banner/default.png";
				}
				
				//  サーバーからゲリラバナー画像を持ってくる
				m_TextureManager.Load( m_LoadButton, m_View.Controller.m_GuerrillaBannerPath, () =>
				{
					m_LoadButton.SetActive( true );
					return 1;
				});
				
				break;
				
			default:
				break;
			}
		}
		
		
		protected override void OnSelect()
		{
			// For multi play only states 1 and 5 go on; 0, 2, 3 and 4 return at once, and any
			// other value also goes on because it matches no case.
			if( m_ChangeTo == QuestController.State.MULTI_PLAY )
			{
				switch( m_View.Controller.MyMultiState )
				{
				case 0:	//  何も設定されていない
				case 2:	//  解禁条件を満たしていない
				case 3:	//  開催期間外
				case 4:	//  企画中の画像表示
					return;
					
				case 1:	//  解禁条件を満たしている
				case 5:	//  登場時刻中
					break;
				}
			}
			
			
			//  アニメ中でないなら 画面遷移する
			string selected = "ModeSelected";
			// The update check is given "MultiSelected" for multi play and "ModeSelected" for
			// every other target.
			if( m_ChangeTo == QuestController.State.MULTI_PLAY )
			{
				selected = "MultiSelected";
			}
			
			// The sound, hiding the top view and the state switch all run inside the callback
			// passed to CheckNeedUpdate, and only if the press animation isn't playing when it
			// fires.
			m_View.Controller.UiController.NativeSceneManager.CheckNeedUpdate( selected, () =>
			{
				// リスト切り替え時に一緒にメインメニューを引っ込める
				if( !animation.IsPlaying( ButtonAnimationName.Default.ToString() ) )
				{
					App.PlaySound( "SELECT" );
					m_View.Controller.TopView.Hide();

					CallBackAnimation();
				}
			});
		}
		
		/// <summary>
		/// Returns this so further calls can be chained after changing the target.
		/// </summary>
		public ModeSelectButton SetChangeTo( QuestController.State changeTo )
		{
			m_ChangeTo = changeTo;
			return this;
		}
		
		public void SetLockImage( bool bVisible )
		{
			// Does nothing when no lock image is assigned.
			if ( m_LockImage != null )
			{
				m_LockImage.SetActive( bVisible );
			}
		}
		
		public void CallBackAnimation()
		{
			// Each case picks a quest context (the shared, event or guerrilla one), sets its
			// battle type and records PrevBattleType 0, 3, 2 or 0 with the target as
			// PrevQuestType. A target with no case, such as MULTI_UNDER_CONSTRUCTION, skips this
			// and only changes state.
			switch(m_ChangeTo)
			{
			case QuestController.State.QUEST_LIST:
				
				//　一人用のサブステートクエストへの切り替え
				QuestContext questContext = QuestManager.I.GetContext();
				questContext.SelectedBattleType = BattleType.SINGLE;
				
				//  一旦一覧を好転させておく
				QuestListView qv = m_View.Controller.QuestListView;
				// isFromPrev is raised on the chapter list before the state change below.
				qv.GetChapterListController().isFromPrev = true;

				//  前回表示の時に使う
				m_View.Controller.UiController.PrevBattleType = 0;
				m_View.Controller.UiController.PrevQuestType = (int)m_ChangeTo;
				
				break;
				
			case QuestController.State.EVENT_LIST:
				
				// イベントに切り替え
				questContext = QuestManager.I.GetEventContext();
				questContext.SelectedBattleType = BattleType.EVENT;
				// Event quests use category 2 in the event context, while LevelSelectButton sets 3
				// for guerrilla stages.
				questContext.SelectedCategoryId = 2;
				
				//  イベントリスト表示へ切り替える
				m_View.Controller.ChangeStateEventList();
				
				//　前回表示の時に使う
				m_View.Controller.UiController.PrevBattleType = 3;
				m_View.Controller.UiController.PrevQuestType = (int)m_ChangeTo;

				break;
				
			case QuestController.State.MULTI_PLAY:
				
				//		協力クエストに切り替え
				questContext = QuestManager.I.GetContext();
				questContext.SelectedBattleType = BattleType.COOPERATION;
				
				//  前回表示の時に使う
				m_View.Controller.UiController.PrevBattleType = 2;
				m_View.Controller.UiController.PrevQuestType = (int)m_ChangeTo;

				break;
				
			case QuestController.State.GUERRILLA_LIST:
				
				//　ゲリラクエストに切り替え
				questContext = QuestManager.I.GetGuerrillaContext();
				questContext.SelectedBattleType = BattleType.SINGLE;
				
				//  ゲリラリスト表示に切り替える
				GuerrillaListView gv = m_View.Controller.GuerrillaListView;
				gv.ChangeStateToGuerrillaList();
				
				//  前回表示の時に使う
				m_View.Controller.UiController.PrevBattleType = 0;
				m_View.Controller.UiController.PrevQuestType = (int)m_ChangeTo;
				
				break;
			}

			// Runs after the switch for every target, including ones without a case.
			m_View.Controller.ChangeState( m_ChangeTo );
		}

	}
}
