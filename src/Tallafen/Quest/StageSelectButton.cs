/*
 * A map point for one quest stage. Init picks a sprite set by the stage's level and sets the
 * sprite and badges from the stage type and its clear or lock state. It then leaves the point
 * inactive until Show or Appear activates it, optionally with delayed clear or unlock effects.
 * Selecting the point plays the press animation and turns off the list's point colliders.
 * CallBackAnimation then writes the stage into the quest context and opens the stage list.
 */
using System;
using System.Collections.Generic;
using Tallafen.Common;
using UnityEngine;

namespace Tallafen.Quest
{
	public class StageSelectButton : QuestObjectBase, IQuestButton
	{
		[Serializable]
		public class PointImage
		{
			public Sprite m_PointNormalImage;
			public Sprite m_PointLockImage;
			public Sprite m_PointClearImage;
			public Sprite m_PointStoryImage;
			public Sprite m_PointStoryLockImage;
			public Sprite m_PointStoryClearImage;
		}
		
		[SerializeField] public QuestController.StageInfo m_StageInfo;
		/// <summary>
		/// One sprite set per difficulty level. Init indexes it with level - 1, so level 1 uses
		/// element 0, and the list needs an entry for every level used.
		/// </summary>
		[SerializeField] private List<PointImage> m_PointImages;
		
		[SerializeField] GameObject m_ClearEffectPrefab;
		[SerializeField] GameObject m_UnLockEffectPrefab;
		/// <summary>
		/// The unlock effect instance created by Show. It is parented to this point's parent rather
		/// than the point, and it is removed by OnCompleteUnlockEffect or by a later Show.
		/// </summary>
		private GameObject m_UnLockEffect;

		[SerializeField] private GameObject m_StageClear;
		[SerializeField] private GameObject m_New;
		[SerializeField] private exSpriteFont m_StageNumber;
		
		[SerializeField] private GameObject m_EpisodeAddIconR;
		[SerializeField] private GameObject m_EpisodeAddIconL;

		private SpriteRenderer m_SpriteRenderer;
		private PointImage m_CurrentPointImage;
		
		public void Init(QuestController.StageInfo stageInfo, ViewBase<QuestController> view, int stageNumberForView)
		{
			m_StageInfo = stageInfo;
			Init(view);
			
			this.name = "Point" + stageInfo.storyId;

			m_CurrentPointImage = m_PointImages[stageInfo.level - 1];
			m_EpisodeAddIconR.SetActive(false);
			m_EpisodeAddIconL.SetActive(false);

			m_SpriteRenderer = GetComponent<SpriteRenderer>();
			
			{
				switch (stageInfo.type)
				{
					case QuestController.StageInfo.TYPE.NORMAL:
						// The label is the story number within the chapter (story id mod 100) plus
						// the view number. For example, story 305 with view number 2 gives 5-2.
						m_StageNumber.text = stageInfo.storyId%100 + "-" + stageNumberForView;
						m_StageNumber.gameObject.SetActive(true);

						// Clear takes precedence over lock. Only the open, uncleared state resets
						// the number to scale 1 and moves it to y -75.
						if (stageInfo.isClear)
						{
							m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointClearImage;
							m_StageClear.SetActive(true);
						}
						else if (stageInfo.isLock)
						{
							m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointLockImage;
						}
						else
						{
							m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointNormalImage;
							m_StageNumber.scale = new Vector2(1.0f, 1.0f);
							TransformWrapper.SetLocalPositionY(m_StageNumber.gameObject.transform, -75);
						}
						
						// Looks up the same stage id in the level-1 stage list to see whether that
						// stage has an episode at level 1. The value stays 0 when the stage is not
						// found.
						int completeEpisodeNo = 0;
						QuestContext context = QuestManager.I.GetContext();
						var stages = context.Stages[1];
						for (int i = 0; i < stages.Count; i++)
						{
							if (stageInfo.stageId == stages[i].stageId)
							{
								completeEpisodeNo = stages[i].episodeNo;
								break;
							}
						}
						
						// エピソードがあり、レベル1の同じステージにエピソードがない場合はエピソード追加アイコンを表示
						if (stageInfo.episodeNo > 0 && completeEpisodeNo <= 0)
						{
							// Chooses the icon side from the point's local x: beyond 530 it uses
							// the left icon, otherwise the right one.
							if (this.transform.localPosition.x > 530)
							{
								m_EpisodeAddIconL.SetActive(true);
							}
							else
							{
								m_EpisodeAddIconR.SetActive(true);
							}
						}
						
						break;
					case QuestController.StageInfo.TYPE.STORY:
						if (stageInfo.isClear)
						{
							m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointStoryClearImage;
							m_StageClear.SetActive(true);
						}
						else if (stageInfo.isLock)
						{
							m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointStoryLockImage;
						}
						else
						{
							m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointStoryImage;
						}
						break;
					// Any other type uses the normal sprite, with no number, clear badge or
					// episode icon.
					default:
						m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointNormalImage;
						break;
				}
			}
			if (stageInfo.isNew)
			{
				m_New.SetActive(true);
			}
			// Points start hidden; Show or Appear activates them.
			this.gameObject.SetActive(false);
		}
		
		protected override void OnSelect()
		{
			// The battle type is set to single even when the press is ignored during the
			// animation.
			QuestManager.I.SetCurrentBattyeType(BattleType.SINGLE);
			
			//ボタンアニメーション中はクリック無効
			if(!this.animation.IsPlaying(ButtonAnimationName.Default.ToString()))
			{
				// A press while the unlock effect is pending stops the animation, sets the open
				// sprite directly and finishes the effect. Without this, the point would keep the
				// lock sprite.
				if (m_StageInfo.isEffect && !m_StageInfo.isClear)
				{
					animation.Stop();
					if (m_StageInfo.type == QuestController.StageInfo.TYPE.NORMAL)
					{
						m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointNormalImage;
					}
					else
					{
						m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointStoryImage;
					}
					
					OnCompleteUnlockEffect();
				}

				// アニメーション開始
				App.PlaySound("SELECT", 1.0f);

				this.animation.Play(ButtonAnimationName.Default.ToString ());

				var iQuestList = (IQuestList)dex.gameObject.GetComponent (typeof(IQuestList));
				
				//　アニメーションのため、コライダーを消す。
				iQuestList.GetStageListController ().SetPointColliderOnOff (false);
			}
		}
		
		//ボタンを押してアニメーションが終わると呼び出される
		public void CallBackAnimation()
		{
			// Category 1 is fixed here. SelectedCategoryId and SelectedStageId are among the
			// context values that ClearTimePopup later reads.
			QuestContext context = QuestManager.I.GetContext();
			context.SelectedCategoryId = 1;//通常クエストカテゴリID
			context.SelectedStageId = m_StageInfo.stageId;
			context.IsNextAutoPlay = m_StageInfo.isNextAutoPlay;
			context.IsLastStageInStory = m_StageInfo.isLastStageInStory;
			context.IsShowClearTimePopup = m_StageInfo.isShowClearTimePopup;
			
			var iQuestList = (IQuestList)dex.gameObject.GetComponent (typeof(IQuestList));
			iQuestList.GetStageListController ().Show (m_StageInfo); //クエストのステージリストコンポーネント
		}
		
		public void Show(bool isEffect)
		{
			// Effects run only when the stage flags one and the caller asks for it; otherwise the
			// point is simply activated.
			if (m_StageInfo.isEffect && isEffect)
			{
				// For a cleared stage, the clear badge is hidden. After 0.5 s it is shown again,
				// with a clear effect spawned under it and a sound.
				if (m_StageInfo.isClear)
				{
					m_StageClear.SetActive(false);
					this.gameObject.SetActive(true);
					
					Util.SetTimeout(() =>
					{
						m_StageClear.SetActive(true);
						
						GameObject effect = (GameObject)GameObject.Instantiate(m_ClearEffectPrefab);
						effect.transform.parent = m_StageClear.transform;
						effect.transform.localPosition = Vector3.forward;
						
						App.PlaySound("QUEST_MAP_BUTTON_CLEAR");
					}, 0.5f);
				}
				else
				{
					// For an uncleared stage, the lock sprite is shown first. After 1 s the
					// PointUnLock animation plays, with a new unlock effect placed 450 units along
					// -z from the point.
					if (m_StageInfo.type == QuestController.StageInfo.TYPE.NORMAL)
					{
						m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointLockImage;
					}
					else
					{
						m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointStoryLockImage;
					}
					
					m_New.SetActive(false);
					this.gameObject.SetActive(true);
		
					Util.SetTimeout(() =>
					{
						// Skipped if the press animation is running, because OnSelect has then
						// already set the open sprite and finished the effect.
						if (this.animation.IsPlaying(ButtonAnimationName.Default.ToString())) { return; }
						
						// Any earlier effect is destroyed so that repeated Show calls keep a
						// single instance.
						if (m_UnLockEffect != null)
						{
							GameObject.Destroy(m_UnLockEffect);
						}
						
						m_UnLockEffect = (GameObject)GameObject.Instantiate(m_UnLockEffectPrefab);
						m_UnLockEffect.transform.parent = this.transform.parent;
						m_UnLockEffect.transform.position = this.transform.position + (Vector3.back * 450);
		
						this.animation.Stop();
						this.animation.Play("PointUnLock");
					}, 1.0f);
				}
			}
			else
			{
				this.gameObject.SetActive(true);
			}
		}
		
		public void Appear(float delay, bool isPlaySound)
		{
			Util.SetTimeout(() =>
			{
				// The timeout may fire after the point is destroyed, and Unity's overloaded null
				// check on this skips that case.
				if (this != null)
				{
					this.gameObject.SetActive(true);
					this.animation.Stop();
					this.animation.Play("PointAppear");
					
					if (isPlaySound)
					{
						App.PlaySound("QUEST_MAP_BUTTON_APPEAR");
					}
				}
			}, delay);
		}
		
		public void OnCompleteUnlockEffect()
		{
			// Restores the New badge that Show hid while the unlock was pending.
			if (m_StageInfo.isNew)
			{
				m_New.SetActive(true);
			}
			
			if (m_UnLockEffect != null)
			{
				GameObject.Destroy(m_UnLockEffect);
				m_UnLockEffect = null;
			}
		}
		
		/// <summary>
		/// Switches from the lock sprite to the open sprite for the stage type and plays the unlock
		/// sound.
		/// </summary>
		public void ChangeSprite()
		{
			if (m_StageInfo.type == QuestController.StageInfo.TYPE.NORMAL)
			{
				m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointNormalImage;
			}
			else
			{
				m_SpriteRenderer.sprite = m_CurrentPointImage.m_PointStoryImage;
			}
			
			App.PlaySound("QUEST_MAP_BUTTON_UNLOCK");
		}
	}
}
