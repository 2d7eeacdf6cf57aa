/*
 * Represents one level in a guerrilla's level list and opens the stage pop-up for it. Init stores
 * the level info and turns on either the clear mark or the new mark; the new mark drives IsUnlock
 * and the auto-new animation toggles. ShowClearEffect and ShowUnlockEffect each spawn a prefab
 * effect, play a sound and remove the effect after a timeout. OnSelect forces the single battle
 * type and then, under a visibility check, calls CallBackAnimation. That method fills the
 * guerrilla quest context and passes a StageInfo to the level list controller.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Quest
{
	public class LevelSelectButton : QuestObjectBase, IQuestButton
	{
		/** LevelInfo */
		public QuestController.LevelInfo	m_LevelInfo;
		
		[SerializeField] private TextMesh						m_Title;
		[SerializeField] private TextMesh						m_ChapterNum;
		[SerializeField] private TextMesh						m_StoryNum;
		[SerializeField] private Sprite							m_BaseImage;
		[SerializeField] private Sprite							m_BaseImageNew;
		[SerializeField] private GameObject						m_New;
		[SerializeField] private GameObject						m_Clear;
		[SerializeField] private SpriteRenderer					m_ClearNormal;
		[SerializeField] private SpriteRenderer					m_ClearDifficult;
		[SerializeField] private SpriteRenderer					m_ClearChallenge;
		[SerializeField] private SpriteRenderer					m_ClearAmazing;
		
		[SerializeField] private GameObject						m_UnlockEffectPrefab;
		/// <summary>
		/// Live instance of the unlock prefab, kept so a repeated call can destroy the previous one
		/// before spawning another; null when none is showing.
		/// </summary>
		private GameObject										m_UnlockEffect;
		
		[SerializeField] private GameObject						m_ClearEffectPrefab;
		private GameObject										m_ClearEffect;
		
		private bool	m_IsEffect;
		private bool	m_IsReload;
	
		public bool IsEffect	{ get{ return m_IsEffect; } set{ m_IsEffect = value; } }
		public bool IsReload	{ get{ return m_IsReload; } set{ m_IsReload = value; } }

		
		public void Init( QuestController.LevelInfo levelInfo, ViewBase<QuestController> view, bool reload = false )
		{	
			m_LevelInfo = levelInfo;
			
			string text = string.Empty;
			
			m_Title.text = string.Empty;
			
			//  クリア済みorunlock表示するか判断して表示する
			if( m_LevelInfo.isClear )
			{
				// Clear takes precedence: a cleared level never gets its new mark turned on here,
				// even when isNew is also set.
				m_Clear.SetActive(true);
			}
			else if( m_LevelInfo.isNew )
			{
				m_New.SetActive(true);
			}
			
			Init( view );
			
			m_IsReload = reload;
		}
		
		/// <summary>
		/// A level counts as unlocked exactly when its new mark is active, which Init turns on only
		/// for uncleared levels with isNew.
		/// </summary>
		public bool IsUnlock()
		{
			//  表示されている＝アンロック記推している。ということにする。
			return m_New.gameObject.activeSelf;
		}
		
		public string GetTitle()
		{
			return m_LevelInfo.name;
		}
		
		public int GetStoryID()
		{
			return m_LevelInfo.storyId;
		}
		
		public bool IsClear()
		{
			return m_LevelInfo.isClear;
		}

		public void ShowClearEffect(int level)
		{
			/*-- クリアアイコン表示 --*/
			GameObject clear = m_Clear;
			// level picks the icon: 4 Amazing, 3 Challenge, 2 Difficult, and any other value, 1
			// and 0 included, Normal. The chosen icon is hidden until the effect finishes.
			if( level == 4 )		clear = m_ClearAmazing.gameObject;
			else if( level == 3 )	clear = m_ClearChallenge.gameObject;
			else if( level == 2 )	clear = m_ClearDifficult.gameObject;
			else 					clear = m_ClearNormal.gameObject;
			
			clear.SetActive(false);
			
			//  SEを鳴らす
			App.PlaySound( "QUEST_MAP_BUTTON_CLEAR" );
			
			//  エフェクトを格納していたら 先に削除しとく
			if( m_ClearEffect != null )
			{
				GameObject.Destroy(m_ClearEffect);
				m_ClearEffect = null;		
			}
			
			//  エフェクト表示
			{
				// The effect becomes a child of this button, placed at the chosen icon's local
				// position with unit scale, so it plays over that icon.
				m_ClearEffect = GameObject.Instantiate(m_ClearEffectPrefab) as GameObject;
				
				m_ClearEffect.transform.parent = this.gameObject.transform;	//  ボタンの子にする
				m_ClearEffect.transform.localPosition = new Vector3( clear.transform.localPosition.x, clear.transform.localPosition.y, clear.transform.localPosition.z );
				m_ClearEffect.transform.localRotation = Quaternion.Euler( 0.0f, 0.0f, 0.0f );
				m_ClearEffect.transform.localScale = Vector3.one;
			}
			
			m_ClearEffect.SetActive( true );

			// 0.5秒後に表示
			Util.SetTimeout(0.5f, () => {
				// After 0.5 s the icon reappears and the effect object is destroyed and the field
				// cleared.
				clear.SetActive( true );
				m_ClearEffect.SetActive( false );
				GameObject.Destroy( m_ClearEffect );
				m_ClearEffect = null;
			});			
		}
		
		public void ShowUnlockEffect()
		{
			//  エフェクトを格納していたら 先に削除しとく
			if( m_UnlockEffect != null )
			{
				GameObject.Destroy(m_UnlockEffect);
				m_UnlockEffect = null;		
			}
			
			//  エフェクト表示
			{
				m_UnlockEffect = GameObject.Instantiate(m_UnlockEffectPrefab) as GameObject;
				
				// Unlike the clear effect, this one is parented to the button's parent at local z
				// -20, turned 270° about x, so its place is set relative to the pager rather than
				// to this button.
				m_UnlockEffect.transform.parent = this.transform.parent;	//  ページャーの子にする				
				m_UnlockEffect.transform.localPosition = new Vector3( 0.0f, 0.0f, -20.0f );
				m_UnlockEffect.transform.localRotation = Quaternion.Euler( 270.0f, 0.0f, 0.0f );
			}
			
			m_UnlockEffect.SetActive( true );
			
			//  SEを鳴らす
			App.PlaySound( "QUEST_MAP_BUTTON_UNLOCK" );

			// 1.5秒後に非表示
			Util.SetTimeout(1.5f, () => {
				// Runs 1.5 s after spawning, hiding and destroying the effect.
				m_UnlockEffect.SetActive( false );
				GameObject.Destroy(m_UnlockEffect);
				m_UnlockEffect = null;		
			});			
		}
		
		protected override void OnSelect()
		{
			// The battle type is set to SINGLE on every tap, even one the following check rejects.
			QuestManager.I.SetCurrentBattyeType(BattleType.SINGLE);
			
			//  アニメ中か、レベルリストが非表示なら何もしない
			if( !animation.IsPlaying( ButtonAnimationName.Default.ToString() ) && dex.Controller.GuerrillaListView.GetLevelListController().isVisible )
			{
				App.PlaySound( "SELECT" );

				CallBackAnimation();
			}
		}
		
		public void CallBackAnimation()
		{
			QuestContext questContext = QuestManager.I.GetGuerrillaContext();
			questContext.SelectedStageId = m_LevelInfo.stageId;
			questContext.IsNextAutoPlay = m_LevelInfo.isNextAutoPlay;
			questContext.IsLastStageInStory = m_LevelInfo.isLastStageInStory;
			// Category 3 and chapterId 0 are the same for every guerrilla level; stage id,
			// autoplay flag and last-stage flag come from the level info.
			questContext.SelectedCategoryId = 3;
			
			IGuerrillaList gv = (IGuerrillaList)this.dex.gameObject.GetComponent(typeof(IGuerrillaList));
			
			QuestController.StageInfo stageInfo = new QuestController.StageInfo();
			stageInfo.chapterId = 0;
			stageInfo.storyId = m_LevelInfo.storyId;
			stageInfo.stageId = m_LevelInfo.stageId;
			stageInfo.level = m_LevelInfo.level;
			
			// The pop-up opens on the level list controller of whichever component on the view's
			// object implements IGuerrillaList.
			gv.GetLevelListController().ShowPopup( stageInfo );
		}

		public void StartAutoNewAnim()
		{
			// Both toggles act only while the new mark is visible and carries an Animator, so
			// cleared levels are left untouched.
			if( m_New.gameObject.activeSelf )
			{
				Animator anim = m_New.transform.GetComponent<Animator>();
				if( anim != null && !anim.enabled )
				{
					anim.enabled = true;
				}
			}
		}

		public void StopAutoNewAnim()
		{
			if( m_New.gameObject.activeSelf )
			{
				Animator anim = m_New.transform.GetComponent<Animator>();
				if( anim != null && anim.enabled )
				{
					anim.enabled = false;
				}
			}
		}		
	}
}
