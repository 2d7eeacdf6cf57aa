/*
 * Gives each multiplayer sub-screen a shared life cycle: Init stores the parent view and runs
 * OnInit, while Show and Hide forward to OnShow and OnHide for subclasses to override. View casts
 * the stored view to MultiPlayView and throws InvalidCastException for any other view type.
 */
using UnityEngine;

using Tallafen.Common;
using Tallafen.Coop;

namespace Tallafen.Quest
{
	public class MultiPlayViewBase : MonoBehaviour {
		protected ViewBase<QuestController> m_View;
		protected MultiPlayView View { get { return (MultiPlayView)m_View; } }
		
		public void Init(ViewBase<QuestController> view) {
			m_View = view;
			OnInit();
		}
		public void Show() {
			OnShow();
		}
		public void Hide() {
			OnHide();
		}
		protected virtual void OnInit () {}
		protected virtual void OnShow () {}
		protected virtual void OnHide () {}

		public virtual void OnTouchBackButton () {}

		protected void ShowSlideItems(SlideListItemBaseNonCollider[] items, bool isAnim = true) {

			for(int i=0; i<items.Length; i++) {
				SlideListItemBaseNonCollider item = items[i];
				// Items appear in a stagger of 0.1 seconds per index: item 0 at once, item 3 after
				// 0.3 seconds. Each callback captures its own loop-local item.
				Util.SetTimeout(i * 0.1f, () => {
					item.Show(isAnim);
				});
			}
		}

		protected void HideSlideItems(SlideListItemBaseNonCollider[] items, bool isAnim = false, bool isDelay = true) {

			for(int i=0; i<items.Length; i++) {
				SlideListItemBaseNonCollider item = items[i];
				if(isDelay) {
					Util.SetTimeout(i * 0.1f, () => {
						item.Hide(isAnim);
					});
				}
				else
					item.Hide(isAnim);
			}
		}
	}
}
