/*
 * Builds a popup that shows clear-time records for the quest stage currently selected in the quest
 * context. Init counts the stage number to display and hides the popup. It then asks
 * GetClearTimeData to post the selection to the server and fill the texts and layout from the
 * reply. Only after that does the callback set up and show the frame and fade layers. The other
 * request callback only hides the loading indicator, so the popup becomes visible only from the
 * success handler. The ranking button opens a web view keyed by the same selection, and the close
 * button destroys the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Quest
{
	public class ClearTimePopup : MonoBehaviour
	{
		private ViewBase<QuestController> m_View;
		private SlideListItemBaseNonCollider m_FadeItem;
		private SlideListItemBaseNonCollider m_ClearTimePopup;
		
		[SerializeField] private GameObject m_ChapterStagePrefab;
		[SerializeField] private TextMesh m_ChapterAndStory;
		[SerializeField] private GameObject	m_StageMark;
		[SerializeField] private exSpriteFont m_StageNumber;
		[SerializeField] private TextMesh m_StoryTitleArea;
		[SerializeField] private TextMesh m_NationalBestRecord;
		[SerializeField] private TextMesh m_NationalAverageRecord;
		[SerializeField] private TextMesh m_MyBestRecord;
		[SerializeField] private GameObject m_RankingButton;
		
		private string m_ChapterAndStoryText;
		private QuestContext m_Context;
		
		private UiController m_UiController;
		private ClearTimeRecordDatas m_ClearTimeRecordData;
		/// <summary>
		/// Position of the selected stage among NORMAL stages only, counted in Init from zero. It
		/// is shown after the dash in the stage label.
		/// </summary>
		private int m_ViewStageNumber;
		private List<QuestController.StageInfo> m_Qinfos;
		
		public void Init(ViewBase<QuestController> view, QuestContext context)
		{
			m_View = view;
			m_UiController = UiController.GetInstance();
			
			m_Context = context;
			m_Qinfos = m_Context.Stages[m_Context.SelectedLevel];
			// Counts NORMAL stages up to and including the selected one, so story stages are
			// skipped in the numbering. For example, types [NORMAL, STORY, NORMAL] with the
			// selected id at index 2 give 2. If the id is not found, every NORMAL stage in the
			// list is counted.
			for (int i = 0; i < m_Qinfos.Count; i++)
			{
				var stage = m_Qinfos[i];
				if (stage.type == QuestController.StageInfo.TYPE.NORMAL)
				{
					m_ViewStageNumber++;
				}
				if (m_Context.SelectedStageId == stage.stageId)
				{
					break;
				}
			}
			
			// Kept hidden until the server reply has filled the texts, so the popup never appears
			// with template values.
			this.gameObject.SetActive(false);
			
			GetClearTimeData(() => {
				this.gameObject.SetActive(true);
				
				// ポップアップ上のポップアップなので、ポップアップカメラのマージンを入れておく
				Camera popupCamera = m_UiController.PopupViewTrans.FindChild("PopupCamera").GetComponent<Camera>();
				
				m_ClearTimePopup = this.transform.FindChild("Frame").GetComponent<SlideListItemBaseNonCollider>();
				m_ClearTimePopup.Init(null, new Vector3(0f, 0f, 0f), 1, true, true, 1, popupCamera);
				m_ClearTimePopup.Show(true);
				
				m_FadeItem = this.transform.FindChild("Fade").GetComponent<SlideListItemBaseNonCollider>();
				// The fade layer keeps its current local position and passes its border's current
				// alpha, where the frame passes 1.
				if (m_FadeItem)
				{
					var spriteBorder = m_FadeItem.GetComponent<exSpriteBorder>();
					if (spriteBorder)
					{
						var colorBuf = spriteBorder.color;
						m_FadeItem.Init(null, m_FadeItem.transform.localPosition, 1, false, false, colorBuf.a, popupCamera);
					}
				}
				m_FadeItem.Show(true);
			});
		}
		
		private void GetClearTimeData(System.Action callback)
		{
			Hashtable data = new Hashtable()
			{
				{ "categoryId", m_Context.SelectedCategoryId },
				{ "chapterId", m_Context.SelectedChapterId },
				{ "storyId", m_Context.SelectedStoryId },
				{ "stageId", m_Context.SelectedStageId },
				{ "level", m_Context.SelectedLevel },
			};

			m_UiController.NativeSceneManager.ShowCommunicating();

			HTTP.AjaxRequest(
				"quest/clear-time",
				data,
				new WWWJsonResponse((JSONObject result) =>
				{
					var clearTimeRecordData = new ClearTimeRecordDatas(result);
					// Story ids carry the chapter in the hundreds. For example, chapter 3 with
					// story id 305 gives story 5 within the chapter.
					int storyId = (m_Context.SelectedStoryId - (m_Context.SelectedChapterId*100));
					m_ChapterAndStory.text = "第" + m_Context.SelectedChapterId + "章 第" + storyId + "話";
					// The title text set in the scene acts as a template, and its {$storyTitle}
					// token is replaced with the title from the reply.
					m_ChapterAndStoryText = m_StoryTitleArea.text;
					m_StoryTitleArea.text = m_ChapterAndStoryText.Replace("{$storyTitle}", clearTimeRecordData.m_StoryTitle);
					m_StageNumber.text = storyId + "-" + m_ViewStageNumber;
					// The horizontal offset of the chapter/stage block grows with the title: 13
					// units per character beyond two, minus 20. For example, a 12-character title
					// gives 10*13-20 = 110. Any title shorter than 7 characters uses 45 instead.
					float storyTitleAreaLength = (m_StoryTitleArea.text.Length-2) * 13;
					float adjustPos = storyTitleAreaLength - 20;
					if (m_StoryTitleArea.text.Length-2 < 5)
					{
						adjustPos = 45;
					}
					TransformWrapper.SetLocalPositionX(m_ChapterStagePrefab.transform, adjustPos);
					
					// The stage mark moves further right only when both numbers in the story-stage
					// label have two digits. For example, 12-10 uses 60 and 12-9 uses 50.
					if (storyId > 9 && m_ViewStageNumber > 9)
					{
						TransformWrapper.SetLocalPositionX(m_StageMark.transform, 60);
					}
					else
					{
						TransformWrapper.SetLocalPositionX(m_StageMark.transform, 50);
					}
					
					// Times are printed with float.ToString and a seconds suffix. A field missing
					// from the reply shows as 0.
					m_NationalBestRecord.text = clearTimeRecordData.m_NationalBestRecordTime.ToString() + "秒";
					m_NationalAverageRecord.text = clearTimeRecordData.m_NationalAverageRecordTime.ToString() + "秒";
					m_MyBestRecord.text = clearTimeRecordData.m_MyBestRecordTIme.ToString() + "秒";
					m_RankingButton.SetActive(clearTimeRecordData.m_IsShowRankingButton);
					
					// Loading is hidden before the callback runs, so the popup is activated after
					// the indicator is gone.
					m_UiController.NativeSceneManager.HideLoading();
					
					callback();
				}),
				(WWWFailed)null,
				(WWWProgressChanged)null,
				() => {
					m_UiController.NativeSceneManager.HideLoading();
				}
			);
		}
		
		/// <summary>
		/// Opens the ranking page in the web view. The path is built from the same five selection
		/// values that GetClearTimeData posts.
		/// </summary>
		public void OnTouchRankingData()
		{
			m_UiController.WebViewManager.SetTitle(Util.Translate("WEB_TITLE_CLEAR_TIME_RANKING"));
			m_UiController.WebViewManager.Open("/cleartime/ranking/cId/" + m_Context.SelectedCategoryId + "/chId/" + m_Context.SelectedChapterId + "/srId/" + m_Context.SelectedStoryId + "/stId/" + m_Context.SelectedStageId + "/lv/" + m_Context.SelectedLevel + "", null, true, null);
		}
		
		/// <summary>
		/// Destroys the whole popup object, including the Frame and Fade children found in Init.
		/// </summary>
		public void OnTouchCloseButton()
		{
			UnityEngine.Object.Destroy(this.gameObject);
		}
	}
}
