/*
 * Base for slide lists: Init finds the frame and registers for slide events with the UiController,
 * Show and Hide toggle the frame and forward to every item before calling the subclass hook, and
 * OnDestroy unregisters. Init must run before Show, Hide, ResetSlidePos or OnMove, since they all
 * use m_SlideFrame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// A list of SlideListItemBase in a vertical SlideFrame (child "SlideFrame"); the frame
	/// follows the drags that SlideEventView reports while it is enabled (Show enables it).
	/// </summary>
	public abstract class SlideListViewBase : MonoBehaviour, ISlideEventReceiver
	{
		protected SlideFrame m_SlideFrame;
		/// <summary>
		/// The items that Show and Hide forward to, in dictionary order.
		/// </summary>
		protected Dictionary<int, SlideListItemBase> m_ListItemDict = new Dictionary<int, SlideListItemBase>();

		protected void Init(float origin)
		{
			Transform frameTrans = transform.FindChild("SlideFrame");
			// Falls back to the first SlideFrame among the children when no direct child is named
			// SlideFrame.
			m_SlideFrame = frameTrans != null ? frameTrans.GetComponent<SlideFrame>() : GetComponentInChildren<SlideFrame>();
			m_SlideFrame.Init(origin);
			UiController.GetInstance().AddSlideEventReceiver(this);
		}

		public void Show(bool isAnim)
		{
			gameObject.SetActive(true);
			// The range comes from the subclass before the frame is enabled, so it reflects the
			// current content.
			m_SlideFrame.SetSlideRange(GetSlideRange());
			m_SlideFrame.SetEnable(true);
			foreach (SlideListItemBase item in m_ListItemDict.Values)
			{
				item.Show(isAnim);
			}
			OnShow();
		}

		public void Hide(bool isAnim)
		{
			// Hide leaves the GameObject active.
			m_SlideFrame.SetEnable(false);
			foreach (SlideListItemBase item in m_ListItemDict.Values)
			{
				item.Hide(isAnim);
			}
			OnHide();
		}

		public void ResetSlidePos()
		{
			m_SlideFrame.ResetPosition();
		}

		void OnDestroy()
		{
			// Unregisters only when a controller is returned.
			UiController controller = UiController.GetInstanceIfPossible();
			if (controller != null)
			{
				controller.RemoveSlideEventReceiver(this);
			}
		}

		/// <summary>スライドできる長さ</summary>
		public abstract float GetSlideRange();
		public abstract void OnShow();
		public abstract void OnHide();
		public abstract void OnSelectItem(int itemId);

		/// <summary>
		/// Only the vertical component of the drag is used.
		/// </summary>
		public virtual void OnMove(Vector2 move)
		{
			// 無効なフレームは動かない
			m_SlideFrame.Move(move.y);
		}

		public Object GetObject()
		{
			return this;
		}
	}
}
