/*
 * Lays out the unit-type, rarity and sort boxes for the given list state. Collection mode hides
 * the sort box and moves the other two, while every other state shows all three at their default x
 * positions. SetSortButtonsCollider turns the named button collider in each box on or off
 * together.
 */
using UnityEngine;

namespace Tallafen.Units{
	public class SortAndFilterField : MonoBehaviour {

		class ButtonPos{
			public float unitTypeX;
			public float rarityX;
			public float sortX;
		}
		[SerializeField]GameObject m_unitTypeBox;
		[SerializeField]GameObject m_rarityBox;
		[SerializeField]GameObject m_sortBox;
		ButtonPos m_defaultPos = new ButtonPos{unitTypeX=-245f,   rarityX=-35f, sortX=180f};
		/// <summary>
		/// sortX is left at 0, so in Collection the hidden sort box is moved to x 0.
		/// </summary>
		ButtonPos m_collectionPos = new ButtonPos{unitTypeX=-140f, rarityX=100f};
		// sortButtons disable in collection 
		public void Init(UnitController.ListState state){
			ButtonPos targetPos;
			switch(state){
			case UnitController.ListState.Collection:
				m_unitTypeBox.SetActive(true);
				m_rarityBox.SetActive(true);
				m_sortBox.SetActive(false);
				targetPos = m_collectionPos;
				break;
			default:
				m_unitTypeBox.SetActive(true);
				m_rarityBox.SetActive(true);
				m_sortBox.SetActive(true);
				targetPos = m_defaultPos;
				break;
			}
			Common.TransformWrapper.SetLocalPositionX(m_unitTypeBox.transform, targetPos.unitTypeX);
			Common.TransformWrapper.SetLocalPositionX(m_rarityBox.transform,   targetPos.rarityX);
			Common.TransformWrapper.SetLocalPositionX(m_sortBox.transform,     targetPos.sortX);
		}
		public void SetSortButtonsCollider(bool bEnable){
			// The sort box's button is toggled too, even while Collection mode keeps that box
			// hidden.
			Transform unitTypeTrs = m_unitTypeBox.transform.FindChild("ButtonWhereUnitType");
			unitTypeTrs.GetComponent<BoxCollider>().enabled = bEnable;

			Transform rarityTrs   = m_rarityBox.transform.FindChild("ButtonWhereRarity");
			rarityTrs.GetComponent<BoxCollider>().enabled = bEnable;

			Transform sortTrs     = m_sortBox.transform.FindChild("ButtonSort");
			sortTrs.GetComponent<BoxCollider>().enabled = bEnable;
		}
	}
}
