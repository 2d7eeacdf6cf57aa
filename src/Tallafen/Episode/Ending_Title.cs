/*
 * Fills in an ending's story number and title on text meshes, and every frame copies a serialized
 * alpha onto each child TextMesh so the whole title fades as one.
 */
using UnityEngine;

namespace Tallafen.Episode
{
	public class Ending_Title : MonoBehaviour
	{
		[SerializeField] float m_Alpha;
		[SerializeField] TextMesh m_StoryNumberLabel;
		[SerializeField] TextMesh m_TitleLabel;

		/// <summary>
		/// The template is kept from Awake so that each SetUp call can substitute "{$id}" again
		/// after an earlier call has replaced it.
		/// </summary>
		string m_OriginalStoryNumberText;

		TextMesh[] m_TextMeshList;

		//--------------------------------------------------------------------------

		void Awake()
		{
			m_OriginalStoryNumberText = m_StoryNumberLabel.text;
			m_TextMeshList = GetComponentsInChildren<TextMesh>();
		}

		void Update()
		{
			// Update can run before Awake has filled the list.
			if (m_TextMeshList == null) {
				return;
			}

			foreach (var label in m_TextMeshList) {
				var color = label.color;
				color.a = m_Alpha;
				label.color = color;
			}
		}

		//--------------------------------------------------------------------------

		public void SetUp(EndingMeta endingMeta)
		{
			// For example, "Chapter {$id}" with sectionId 3 becomes "Chapter 3".
			m_StoryNumberLabel.text = m_OriginalStoryNumberText.Replace("{$id}", endingMeta.sectionId.ToString());

			// 最終章
			if (Singleton<EpisodeController>.I.LastChapterId == endingMeta.sectionId) {
				// This overrides the numbered text for the last chapter.
				m_StoryNumberLabel.text = "最終章";
			}

			m_TitleLabel.text = endingMeta.title;
		}
	}
}
