/*
 * A map button for one story within a chapter. Init writes its titles, New badge, base sprite and
 * per-difficulty clear marks from a StoryInfo. It also greys out and disables stories at or beyond
 * the sealed chapter and story. Selecting it while the story list is visible hides that list,
 * passes the title to the stage list and switches the quest list to that story's stages. Clear and
 * unlock effects are spawned on demand and destroyed by timeouts.
 */
using System;
using Tallafen.Common;
using UnityEngine;

namespace Tallafen.Quest
{
	public class StorySelectButton : QuestObjectBase, IQuestButton
	{
		public QuestController.StoryInfo m_StoryInfo;   //章ごとの情報
		
		[SerializeField] private TextMesh		m_Title;
		[SerializeField] private TextMesh		m_ChapterNum;
		[SerializeField] private TextMesh		m_StoryNum;		
		
		[SerializeField] private Sprite m_BaseImage;
		[SerializeField] private Sprite m_BaseImageNew;
		[SerializeField] private GameObject m_New;
		
		[SerializeField] SpriteRenderer m_ClearNormal;
		[SerializeField] SpriteRenderer m_ClearDifficult;
		[SerializeField] SpriteRenderer m_ClearChallenge;
		[SerializeField] SpriteRenderer m_ClearAmazing;
		
		[SerializeField] GameObject m_UnlockEffectPrefab;
		GameObject m_UnlockEffect;
		
		[SerializeField] GameObject m_ClearEffectPrefab;
		GameObject m_ClearEffect;
		
		private Boolean m_IsEffect;
		private Boolean m_IsReload;
		
		[SerializeField] private GameObject m_BeingBuilt;
		
		public Boolean IsEffect
		{
			set { m_IsEffect = value; }
			get { return m_IsEffect; }
		}
		
		public Boolean IsReload
		{
			set { m_IsReload = value; }
			get { return m_IsReload; }
		}
		
		public void Init(QuestController.StoryInfo storyInfo, ViewBase<QuestController> view, Boolean reload = false)
		{
			m_StoryInfo = storyInfo;
			{
				m_Title.text = storyInfo.name;
				// The last chapter, as reported by QuestManager, gets fixed final-chapter and
				// final-story labels instead of the translated numbered templates.
				m_ChapterNum.text = QuestManager.I.GetLastChapterId() != storyInfo.chapterId ? string.Format(Util.Translate("QUEST_TEMPLATE_CHAPTER_TITLE"), storyInfo.chapterId) : "最終章";
				m_StoryNum.text = QuestManager.I.GetLastChapterId() != storyInfo.chapterId ? string.Format(Util.Translate("QUEST_TEMPLATE_STORY_TITLE"), storyInfo.no) : "最終話";
			}
			Init(view);
			
			QuestContext context = QuestManager.I.GetContext();
			m_IsReload = reload;
			// On reload at level 1, an uncleared story always shows New; otherwise the badge
			// follows storyInfo.isNew.
			if (reload && (!storyInfo.isClearNormal && context.SelectedLevel == 1))
			{
				m_New.gameObject.SetActive(true);
			}
			else
			{
				m_New.gameObject.SetActive(storyInfo.isNew);
			}
			
			// リリース以降制作中の話数以降をやれる状態にしない
			if (QuestManager.I.GetSealChapterId() <= 0 || QuestManager.I.GetSealStoryId() <= 0)
			{
				// A seal id of 0 or less on either value turns sealing off. Cleared stories then
				// use m_BaseImage and uncleared ones m_BaseImageNew.
				this.GetComponent<SpriteRenderer>().sprite = storyInfo.isClear ? m_BaseImage : m_BaseImageNew;
			}
			else
			{
				// Every story from the seal story onward is sealed, including all stories in later
				// chapters.
				if (storyInfo.chapterId > QuestManager.I.GetSealChapterId() || (storyInfo.chapterId == QuestManager.I.GetSealChapterId() && storyInfo.no >= QuestManager.I.GetSealStoryId()))
				{
					// For example, a seal at chapter 4 story 3 seals 4-3, 4-5 and 5-1 but not 4-2.
					// A sealed button is tinted grey, has its collider disabled and shows the
					// being-built marker. Its base sprite is left as set in the prefab.
					m_New.gameObject.SetActive(false);
					this.GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f);
					this.GetComponent<BoxCollider2D>().enabled = false;
					m_BeingBuilt.SetActive(true);
				}
				else
				{
					this.GetComponent<SpriteRenderer>().sprite = storyInfo.isClear ? m_BaseImage : m_BaseImageNew;
				}	
			}
			
			// Each difficulty's clear mark is shown independently, so a story can show several at
			// once.
			m_ClearNormal.gameObject.SetActive(storyInfo.isClearNormal);
			m_ClearDifficult.gameObject.SetActive(storyInfo.isClearDifficult);
			m_ClearChallenge.gameObject.SetActive(storyInfo.isClearChallenge);
			m_ClearAmazing.gameObject.SetActive(storyInfo.isClearAmazing);
		}
		
		//newが表示されているかどうか
		public bool IsUnlock()
		{
			return m_New.gameObject.activeSelf;
		}
		
		public string GetTitle()
		{
			return m_StoryInfo.name;
		}
		
		public int GetChapterID()
		{
			return m_StoryInfo.chapterId;
		}
		
		public int GetStoryID()
		{
			return m_StoryInfo.storyId;
		}
		
		public bool IsClearNormal()
		{
			return m_StoryInfo.isClearNormal;
		}
			
		public bool IsClearDifficult()
		{
			return m_StoryInfo.isClearDifficult;
		}
		
		public bool IsClearChallenge()
		{
			return m_StoryInfo.isClearChallenge;
		}
				
		public bool IsClearAmazing()
		{
			return m_StoryInfo.isClearAmazing;
		}
		
		public bool IsGooglePlayReview()
		{
			return m_StoryInfo.isGooglePlayReview;
		}
		
		/// <summary>
		/// Levels 4, 3 and 2 map to the amazing, challenge and difficult marks; any other value,
		/// including 1 or 0, uses the normal mark. The mark is hidden and an effect is placed at
		/// its position. After 0.5 s the mark returns and the effect is destroyed.
		/// </summary>
		public void ShowClearEffect(int level)
		{
			GameObject clear;
			
			if(level == 4)			{ clear = m_ClearAmazing.gameObject;    }
			else if(level == 3)		{ clear = m_ClearChallenge.gameObject;  }
			else if(level == 2)		{ clear = m_ClearDifficult.gameObject;  }
			else 					{ clear = m_ClearNormal.gameObject;     }
			
			clear.SetActive(false);
			App.PlaySound("QUEST_MAP_BUTTON_CLEAR");
			
			// Destroys any effect left over from an earlier call, so only one exists at a time.
			if (m_ClearEffect != null)
			{
				GameObject.Destroy(m_ClearEffect);
				m_ClearEffect = null;
			}
			m_ClearEffect = (GameObject)GameObject.Instantiate(m_ClearEffectPrefab);
			
			m_ClearEffect.transform.parent = this.gameObject.transform;
			m_ClearEffect.transform.localPosition = clear.transform.localPosition;
			m_ClearEffect.transform.localRotation = Quaternion.Euler(0, 0, 0);
			m_ClearEffect.transform.localScale = Vector3.one;
			
			m_ClearEffect.SetActive(true);
			
			Util.SetTimeout(0.5f, () =>
			{
				clear.SetActive(true);
				m_ClearEffect.SetActive(false);
				GameObject.Destroy(m_ClearEffect);
				m_ClearEffect = null;
			});
		}
		
		public void ShowUnlockEffect()
		{
			if (m_UnlockEffect != null)
			{
				GameObject.Destroy(m_UnlockEffect);
				m_UnlockEffect = null;
			}
			
			m_UnlockEffect = (GameObject)GameObject.Instantiate(m_UnlockEffectPrefab);
			// Parented to this button's parent at a fixed local position, so the effect sits near
			// the parent's origin rather than on the button. It is removed after 1.5 s.
			m_UnlockEffect.transform.parent = this.transform.parent;
			m_UnlockEffect.transform.localPosition = new Vector3(0, 0, -20);
			m_UnlockEffect.transform.localRotation = Quaternion.Euler(270, 0, 0);
			
			m_UnlockEffect.SetActive(true);
			App.PlaySound("QUEST_MAP_BUTTON_UNLOCK");
			
			Util.SetTimeout(1.5f, () =>
			{
				m_UnlockEffect.SetActive(false);
				GameObject.Destroy(m_UnlockEffect);
				m_UnlockEffect = null;
			});
		}
		
		protected override void OnSelect()
		{
			//ボタンアニメーション中はクリック無効
			if(!this.animation.IsPlaying(ButtonAnimationName.Default.ToString()) && dex.Controller.QuestListView.GetStoryListController().isVisible)
			{
				App.PlaySound("SELECT");

				this.dex.Controller.QuestListView.GetStoryListController().Hide();
				this.dex.Controller.QuestListView.GetStageListController().TitleName = m_Title.text;
				
				// Called directly here rather than from an animation event, so the stage list
				// opens right after the sound.
				CallBackAnimation();
			}
		}
		
		//ボタンを押してアニメーションが終わると呼び出される
		public void CallBackAnimation()
		{
			var iQuestList = (IQuestList)dex.gameObject.GetComponent (typeof(IQuestList));
			iQuestList.GetStoryListController().isToNext = true;
			iQuestList.ChangeStateToStageList (m_StoryInfo.storyId, false, true, false);
		}
		
		public void StartAutoNewAnim()
		{
			// new表示中であれば、アニメーションを開始する
			if (m_New.gameObject.activeSelf == true)
			{
				// Animator再生開始
				Animator anim = m_New.transform.GetComponent<Animator>();
				if (anim != null && anim.enabled == false)
					anim.enabled = true;
			}
		}
		
		public void StopAutoNewAnim()
		{
			// new表示中であれば、アニメーションを停止する
			if (m_New.gameObject.activeSelf == true)
			{
				// Animator再生停止
				Animator anim = m_New.transform.GetComponent<Animator>();
				if (anim != null && anim.enabled == true)
					anim.enabled = false;
			}
		}
	}
}
