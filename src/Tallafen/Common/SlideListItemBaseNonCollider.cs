using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// A slide item that is shown and hidden but never touched (it has no collider): a popup
	/// frame, its dark fade, a button row. index orders the start of the animation, isBound adds
	/// the overshoot, isSlide the sideways move (a fade only fades), alpha is the shown alpha.
	/// </summary>
	public class SlideListItemBaseNonCollider : SlideListItemBase
	{
		public void Init(SlideListViewBase listView, Vector3 origin, int index, bool isBound, bool isSlide = true, float alpha = 1f, Camera renderCamera = null)
		{
			Init(listView, origin, index);
			m_Index = index;
			m_IsBound = isBound;
			m_IsSlide = isSlide;
			m_Alpha = alpha;
			if (renderCamera != null)
			{
				foreach (exSpriteBase sprite in GetComponentsInChildren<exSpriteBase>(true))
				{
					sprite.renderCamera = renderCamera;
				}
			}
		}

		/// <summary>
		/// Setting true puts the item in its hidden state without animation.
		/// </summary>
		public bool ForceHideSet
		{
			set
			{
				if (value)
				{
					HideForce();
				}
			}
		}
	}
}
