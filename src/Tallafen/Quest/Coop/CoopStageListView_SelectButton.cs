/*
 * Displays one selectable stage row. Show stores the stage, fills the title and the clear and new
 * badges, then activates the row. OnTouch_SelectButton raises OnSelect with that stored stage, and
 * SetEnable toggles the collider so the row can be used for display only.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest.Coop
{
	public class CoopStageListView_SelectButton : MonoBehaviour {
		
		[SerializeField] private TextMesh m_Title;
		[SerializeField] private SpriteRenderer m_ClearImage;
		[SerializeField] private SpriteRenderer m_NewImage;
		[SerializeField] private BoxCollider m_BoxCollider;
		
		private CoopStageModel.CoopStage m_Stage;
		
		/// <summary>
		/// Starting with an empty delegate lets OnSelect be raised with no subscribers without a
		/// NullReferenceException.
		/// </summary>
		public event System.Action<CoopStageModel.CoopStage> OnSelect = delegate {};
		
		public void Init() {
			this.gameObject.SetActive(false);
		}
		
		public void Show(CoopStageModel.CoopStage stage) {
			m_Stage = stage;
			
			m_Title.text = m_Stage.title;
			
			m_ClearImage.gameObject.SetActive(stage.clearFlg);
			m_NewImage.gameObject.SetActive(stage.newFlg);
			
			this.gameObject.SetActive(true);
		}
		
		public void Hide() {
			this.gameObject.SetActive(false);
		}
		
		public void Destory() {
			Destroy(this.gameObject);
		}
		
		private void OnTouch_SelectButton() {
			this.OnSelect(m_Stage);
		}

		public void SetEnable(bool isEnable) {
			// A row with no collider assigned is left as it is.
			if (m_BoxCollider != null)
				m_BoxCollider.enabled = isEnable;
		}
	}
}
