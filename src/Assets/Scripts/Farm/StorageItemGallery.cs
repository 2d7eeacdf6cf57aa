/*
 * Gallery card: OnInit tags it GALLERY and prepares its CompRate, which fades with the card;
 * selecting it switches the farm to the GALLERY state, and SetCompRate shows the completion rate.
 */
using UnityEngine;


namespace Tallafen.Farm
{
	public class StorageItemGallery : StorageItemBase
	{
		private CompRate m_CompRate;

		protected override void OnInit()
		{
			m_ItemType = StorageView.ItemType.GALLERY;
			m_CompRate = transform.FindChild("CompRate").GetComponent<CompRate>();
			m_CompRate.Init();
		}

		protected override void OnSetAlphaColor(float alpha)
		{
			m_CompRate.SetAlphaColor(alpha);
		}

		public override void OnSelectItem()
		{
			m_View.ChangeState(FarmController.FarmState.GALLERY);
		}

		public void SetCompRate(int rate)
		{
			m_CompRate.SetRate(rate);
		}
	}
}
