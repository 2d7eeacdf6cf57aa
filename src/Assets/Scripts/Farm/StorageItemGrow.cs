/*
 * Grow card tagged GROW whose ManaCost widget fades with it. SetCost displays the cost and keeps
 * it in CostCount for StorageView's balance check; selecting the card calls
 * StorageView.OnTouchItemGrow.
 */
using UnityEngine;


namespace Tallafen.Farm
{
	public class StorageItemGrow : StorageItemBase
	{
		private ManaCost m_Cost;
        public int CostCount {get {return m_CostCount;}}
        private int m_CostCount;

		protected override void OnInit()
		{
			m_ItemType = StorageView.ItemType.GROW;
			m_Cost = transform.FindChild("Cost").GetComponent<ManaCost>();
			m_Cost.Init(m_View.Camera);
		}

		protected override void OnSetAlphaColor(float alpha)
		{
			m_Cost.SetAlphaColor(alpha);
		}

		public override void OnSelectItem()
		{
			m_View.OnTouchItemGrow();
		}

		public void SetCost(int cost)
		{
            m_CostCount = cost;
			m_Cost.SetCost(m_CostCount);
		}
	}
}
