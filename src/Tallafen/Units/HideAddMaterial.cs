/*
 * Forwards a parameterless private Hide call to the linked EnhancementView's HideAddMaterial.
 */
using UnityEngine;

namespace Tallafen.Units
{
	public class HideAddMaterial : MonoBehaviour
	{
		[SerializeField]private EnhancementView		m_view;

		private void Hide()
		{
			m_view.HideAddMaterial();
		}
	}
}
